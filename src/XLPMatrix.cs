/*
 * Walks the nonzero entries of a native matrix by row or by column. Each walk starts with a First
 * call for an index and continues with Next calls that take no index, so the position is held by
 * the native matrix object and First must come before Next. Each returned entry is an XLPNonZero
 * with its equation and variable already loaded, and null ends the walk.
 */
using System;
using System.Runtime.InteropServices;

namespace Belnelia.SupplyChain.PIMS.ManagedXLP
{
	public class XLPMatrix
	{
		private IntPtr xlpMatrixPtr;

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern void RowFrstNonZeroObject(IntPtr pMatrix, int rowIndex,
		out IntPtr pNZ);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern void RowNextNonZeroObject(IntPtr pMatrix,
			out IntPtr pNZ);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern void ColFrstNonZeroObject(IntPtr pMatrix, int colIndex,
			out IntPtr pNZ);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern void ColNextNonZeroObject(IntPtr pMatrix,
			out IntPtr pNZ);

		public XLPMatrix(IntPtr pPort)
		{
			xlpMatrixPtr = pPort;
		}

		public IntPtr Ptr
		{
			get
			{ 
				return xlpMatrixPtr;
			}
		}

		/// <summary>
		/// Typical loop: for (nz = m.RowFirstNonZero(r); nz != null; nz = m.RowNextNonZero()).
		/// Because GetNZPtrs runs at once, each entry also costs the native name and index reads
		/// for its equation and variable.
		/// </summary>
		public XLPNonZero RowFirstNonZero(int rowIndex)
		{
			IntPtr nzPtr;
			RowFrstNonZeroObject(xlpMatrixPtr, rowIndex, out nzPtr);
			if (nzPtr == IntPtr.Zero)
			{
				return null;
			}
			XLPNonZero nz = new XLPNonZero(nzPtr);
			nz.GetNZPtrs();
			return nz;
		}

		public XLPNonZero RowNextNonZero()
		{
			IntPtr nzPtr;
			RowNextNonZeroObject(xlpMatrixPtr, out nzPtr);
			if (nzPtr == IntPtr.Zero)
			{
				return null;
			}
			XLPNonZero nz = new XLPNonZero(nzPtr);
			nz.GetNZPtrs();
			return nz;
		}

		public XLPNonZero ColFirstNonZero(int colIndex)
		{
			IntPtr nzPtr;
			ColFrstNonZeroObject(xlpMatrixPtr, colIndex, out nzPtr);
			if (nzPtr == IntPtr.Zero)
			{
				return null;
			}
			XLPNonZero nz = new XLPNonZero(nzPtr);
			nz.GetNZPtrs();
			return nz;
		}

		public XLPNonZero ColNextNonZero()
		{
			IntPtr nzPtr;
			ColNextNonZeroObject(xlpMatrixPtr, out nzPtr);
			if (nzPtr == IntPtr.Zero)
			{
				return null;
			}
			XLPNonZero nz = new XLPNonZero(nzPtr);
			nz.GetNZPtrs();
			return nz;
		}
	}
}
