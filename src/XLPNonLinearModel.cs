/*
 * Walks the nonlinear terms of a native model row by row, and looks up the first bilinear term for
 * an equation and variable pair. Results are XLPNonlinearity objects whose Coefficient is filled
 * from the native side before they are returned, and a zero handle becomes null.
 * RowNextNonLinearity passes no row, so it continues from the native position set by
 * RowFirstNonLinearity.
 */
using System;
using System.Runtime.InteropServices;

namespace Belnelia.SupplyChain.PIMS.ManagedXLP
{
	public class XLPNonLinearModel
	{
		private IntPtr xlpNLMdlPtr;

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern void RowFrstNonLinearityObject(IntPtr pNLMdl, int rowIndex,
			out IntPtr pNL);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern void RowNextNonLinearityObject(IntPtr pNLMdl,
			out IntPtr pNL);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern void GetFirstBiLinearVarEqn(IntPtr pNLMdl, 
			int eqnIndex, int varIndex,
			out IntPtr pNL);

		public XLPNonLinearModel(IntPtr pPort)
		{
			xlpNLMdlPtr = pPort;
		}

		public IntPtr Ptr
		{
			get
			{ 
				return xlpNLMdlPtr;
			}
		}

		public XLPNonlinearity RowFirstNonLinearity(int rowIndex)
		{
			IntPtr nlPtr;
			RowFrstNonLinearityObject(xlpNLMdlPtr, rowIndex, out nlPtr);
			if (nlPtr == IntPtr.Zero)
			{
				return null;
			}
			XLPNonlinearity nl = new XLPNonlinearity(nlPtr);
			nl.GetFirstConstant();
			return nl;
		}

		public XLPNonlinearity RowNextNonLinearity()
		{
			IntPtr nlPtr;
			RowNextNonLinearityObject(xlpNLMdlPtr, out nlPtr);
			if (nlPtr == IntPtr.Zero)
			{
				return null;
			}
			XLPNonlinearity nl = new XLPNonlinearity(nlPtr);
			nl.GetFirstConstant();
			return nl;
		}

		/// <summary>
		/// Takes the equation and variable indexes as plain ints and returns only the first
		/// matching term, or null.
		/// </summary>
		public XLPNonlinearity GtFirstBiLinearVarEqn(int eqnIndex, int varIndex)
		{
			IntPtr nlPtr;
			GetFirstBiLinearVarEqn(xlpNLMdlPtr, eqnIndex, varIndex, out nlPtr);
			if (nlPtr == IntPtr.Zero)
			{
				return null;
			}
			XLPNonlinearity nl = new XLPNonlinearity(nlPtr);
			nl.GetFirstConstant();
			return nl;
		}

	}
}
