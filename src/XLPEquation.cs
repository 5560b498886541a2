/*
 * Wraps one native equation handle and exposes its right-hand side, range, scale, type, nonlinear
 * flag, name and index through xlpxmps.dll. Numeric properties go to the native object on every
 * get and set, with nothing cached. The name and index are read at construction and kept in
 * fields. Names are sent as code page 1252 bytes ending in NUL and read back from a fixed 200-byte
 * buffer cut at the first NUL.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Belnelia.SupplyChain.PIMS.ManagedXLP
{
	public class XLPEquation
	{
		private IntPtr xlpEquationPtr;
		/// <summary>
		/// Managed copy of the name, filled by a constructor, EqnNameGet or the Name setter; Name
		/// returns it without asking the native side.
		/// </summary>
		private string eqnName;
		private int eqnIndex;

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EqnRHSSet(
			IntPtr pEqn,
			double rhs);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EqnRHSGet(
			IntPtr pEqn,
			out double rhs);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EqnRangeSet(
			IntPtr pEqn,
			double range);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EqnRangeGet(
			IntPtr pEqn,
			out double range);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EqnNameSet(
			IntPtr pEqn, 
			Byte[] name);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EqnNameGet(
			IntPtr pEqn, 
			Byte[] name);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EqnIndexGet(
			IntPtr pEqn,
			out int index);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EqnNonlinGet(
			IntPtr pEqn,
			out int value);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EqnTypeSet(
			IntPtr pEqn,
			int type);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EqnTypeGet(
			IntPtr pEqn,
			out int type);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EqnScaleSet(
			IntPtr pEqn,
			double scale);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EqnScaleGet(
			IntPtr pEqn,
			out double scale);
		/// <summary>
		/// Keeps the caller's name instead of reading the native one, so the cached name is
		/// whatever was passed; only the index is fetched.
		/// </summary>
		public XLPEquation(IntPtr pEqn, string ename)
		{
			xlpEquationPtr = pEqn;
			eqnName = ename;
			this.EqnIndexGet();
		}

		/// <summary>
		/// Reads both name and index from the native object; this is the constructor XLPNonZero
		/// uses when it only has a handle.
		/// </summary>
		public XLPEquation(IntPtr pEqn)
		{
			xlpEquationPtr = pEqn;
			this.EqnNameGet();
			this.EqnIndexGet();
		}

		public IntPtr Ptr
		{
			get
			{ 
				return xlpEquationPtr;
			}
		}


		public double Scale
		{
			get 
			{
				double value;
				EqnScaleGet(xlpEquationPtr, out value);
				return value;
			}
			set 
			{
				EqnScaleSet(xlpEquationPtr,value);
			}
		}

		public double RHS
		{
			get 
			{
				double value;
				EqnRHSGet(xlpEquationPtr, out value);
				return value;
			}
			set 
			{
				EqnRHSSet(xlpEquationPtr, value);
			}
		}

		public double Range
		{
			get 
			{
				double value;
				EqnRangeGet(xlpEquationPtr, out value);
				return value;
			}
			set 
			{
				EqnRangeSet(xlpEquationPtr, value);
			}
		}

		/// <summary>
		/// Copies bytes up to the first NUL, or all 200 if there is none, into the name cache and
		/// returns it, so calling it refreshes Name.
		/// </summary>
		public string EqnNameGet()
		{
			Byte[] name = new Byte[200];
			EqnNameGet(xlpEquationPtr,name);
			StringBuilder sbName = new StringBuilder (64);
			for (int i=0; i< 200; i++)
			{
				char c = System.Convert.ToChar(name[i]);
				if (c == '\0')
				{
					break;
				}
				sbName.Append(c);

			}
			eqnName = sbName.ToString();
			return eqnName;
		}

		/// <summary>
		/// Stores the index in eqnIndex as well as returning it.
		/// </summary>
		public int EqnIndexGet()
		{
			int value = 0;
			EqnIndexGet(xlpEquationPtr, out value);
			eqnIndex = value;
			return value;
		}

		public string Name
		{
			get 
			{
				return eqnName;
			}
			// The cache changes before the native call, and a NUL is appended before encoding, so
			// "R1" is sent as the three bytes 'R', '1', 0.
			set 
			{
				eqnName = value;
				EqnNameSet(xlpEquationPtr, Encoding.GetEncoding(1252).GetBytes(value + "\0"));
			}
		}

		public int Type
		{
			get 
			{
				int value;
				EqnTypeGet(xlpEquationPtr, out value);
				return value;
			}
			set 
			{
				EqnTypeSet(xlpEquationPtr, value);
			}
		}

		/// <summary>
		/// Read-only, because only a native getter is declared for this value.
		/// </summary>
		public int Nonlinear
		{
			get 
			{
				int value;
				EqnNonlinGet(xlpEquationPtr, out value);
				return value;
			}
		}
    }
}
