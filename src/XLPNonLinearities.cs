/*
 * Holds a native nonlinearity handle together with a managed copy of its first constant.
 */
using System;
using System.Runtime.InteropServices;

namespace Belnelia.SupplyChain.PIMS.ManagedXLP
{
	public class XLPNonlinearity
	{
		private	IntPtr xlpNonlinearityPtr;
		private double dCoeff;

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern void GetFirstNLConstant(IntPtr pNL, 
			out double dCoeff);
		public XLPNonlinearity(IntPtr pNlr)
		{
			xlpNonlinearityPtr = pNlr;
		}

		public IntPtr Ptr
		{
			get
			{ 
				return xlpNonlinearityPtr;
			}
		}

		/// <summary>
		/// This value lives only in managed memory: setting it does not change the native term, and
		/// GetFirstConstant overwrites it from the native side.
		/// </summary>
		public double Coefficient
		{
			get
			{ 
				return dCoeff;
			}
			set
			{  
				dCoeff = value;
			}
		}

		public void GetFirstConstant()
		{
			double dC;
			GetFirstNLConstant(xlpNonlinearityPtr, out dC);
			this.Coefficient = dC;
		}
	


	}
}
