/*
 * Represents one nonzero matrix entry. It resolves the entry's equation and variable into
 * wrappers, loading them on demand if GetNZPtrs has not run, and reads the coefficient from the
 * native side on each call.
 */
using System;
using System.Runtime.InteropServices;
namespace Belnelia.SupplyChain.PIMS.ManagedXLP
{
	public class XLPNonZero
	{
		private IntPtr xlpNonZeroPtr;
		private XLPEquation nzEqn;
		private XLPVariable nzVar;


		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int GetNZVarEqnObjects(IntPtr pNZ, 
			out IntPtr ppEqn, 
			out IntPtr ppVar);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int GetCoefficient(IntPtr pNZ,
			out double dCoeff);


		public XLPNonZero(IntPtr pNZ)
		{
			xlpNonZeroPtr = pNZ;
		}

		public IntPtr Ptr
		{
			get
			{ 
				return xlpNonZeroPtr;
			}
		}

		/// <summary>
		/// Builds new wrappers each time it runs, so a repeat call replaces the cached ones and
		/// repeats their native name and index reads.
		/// </summary>
		public void GetNZPtrs()
		{
			IntPtr eqnPtr, varPtr;
			GetNZVarEqnObjects(xlpNonZeroPtr,out eqnPtr, out varPtr);
			nzEqn = new XLPEquation(eqnPtr);
			nzVar = new XLPVariable(varPtr);
		}

		public XLPEquation EqnPtr
		{
			get
			{ 
				if (nzEqn == null)
				{
					this.GetNZPtrs();
				}
				return nzEqn;
			}
		}

		public XLPVariable VarPtr
		{
			get
			{ 
				if (nzVar == null)
				{
					this.GetNZPtrs();
				}
				return nzVar;
			}
		}

		public double GetCoefficient()
		{
			double value;
			GetCoefficient(xlpNonZeroPtr, out value);
			return value;
		}

	}
}
