/*
 * Wraps one native variable handle and exposes its value, bounds, temporary lower bound, status,
 * type, nonlinear flag, name and index through xlpxmps.dll. Numeric properties call the native
 * side on every access, with nothing cached. The name and index are read at construction, or the
 * name is taken from the caller, and both are kept in fields. The VarType and Nonlinear setters
 * pass only positive values to the native object. Names are written as code page 1252 bytes with a
 * NUL terminator and read back from a 200-byte buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Belnelia.SupplyChain.PIMS.ManagedXLP
{
	public class XLPVariable
	{
		private IntPtr xlpVariablePtr;
		/// <summary>
		/// Managed name cache returned by Name, filled by a constructor, VarNameGet or the Name
		/// setter.
		/// </summary>
		private string varName;
		private int varIndex;

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarStatusSet(
			IntPtr pVar,
			Int16 status);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarStatusGet(
			IntPtr pVar,
			out Int16 status);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarValueSet(
			IntPtr pVar,
			double value);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarValueGet(
			IntPtr pVar,
			out double value);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarLowerBndSet(
			IntPtr pVar,
			double value);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarLowerBndGet(
			IntPtr pVar,
			out double value);
		
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarUpperBndSet(
			IntPtr pVar,
			double value);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarUpperBndGet(
			IntPtr pVar,
			out double value);
		
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarTypeSet(
			IntPtr pVar,
			int value);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarTypeGet(
			IntPtr pVar,
			out int value);
		
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarNameGet(
			IntPtr pVar, 
			Byte[] name);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarNameSet(
			IntPtr pVar, 
			Byte[] name);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarIndexGet(
			IntPtr pVar,
			out int index);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarTempLowerBndSet(
			IntPtr pVar,
			double value);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarTempLowerBndGet(
			IntPtr pVar,
			out double value);
		
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarNonlinSet(
			IntPtr pVar,
			int value);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VarNonlinGet(
			IntPtr pVar,
			out int value);
		/// <summary>
		/// Keeps the caller's name without reading the native one and fetches only the index, so
		/// Name holds whatever the caller passed.
		/// </summary>
		public XLPVariable(IntPtr pVar, string vname)
		{
			xlpVariablePtr = pVar;
			varName = vname;
			this.VarIndexGet();
		}

		/// <summary>
		/// Reads both name and index from the native object; this is the constructor XLPNonZero
		/// uses.
		/// </summary>
		public XLPVariable(IntPtr pVar)
		{
			xlpVariablePtr = pVar;
			this.VarNameGet();
			this.VarIndexGet();
		}

		public IntPtr Ptr
		{
			get
			{ 
				return xlpVariablePtr;
			}
		}

		/// <summary>
		/// Copies bytes up to the first NUL, or all 200 if there is none, into varName and returns
		/// it, so calling it refreshes the cached Name.
		/// </summary>
		public string VarNameGet()
		{
			Byte[] nameByte = new Byte[200];
			VarNameGet(xlpVariablePtr,nameByte);
			StringBuilder sbName = new StringBuilder (64);
			for (int i=0; i< 200; i++)
			{
				char c = System.Convert.ToChar(nameByte[i]);
				if (c == '\0')
				{
					break;
				}
				sbName.Append(c);

			}
			varName = sbName.ToString();
			return varName;
		}

		/// <summary>
		/// Stores the index in varIndex as well as returning it.
		/// </summary>
		public int VarIndexGet()
		{
			int value = 0;
			VarIndexGet(xlpVariablePtr, out value);
			varIndex = value;
			return value;
		}
	
		public double Value
		{
			get 
			{
				double value;
				VarValueGet(xlpVariablePtr, out value);
				return value;
			}
			set 
			{
				VarValueSet(xlpVariablePtr, value);
			}
		}

		public double LowerBnd
		{
			get 
			{
				double value;
				VarLowerBndGet(xlpVariablePtr, out value);
				return value;
			}
			set 
			{
				VarLowerBndSet(xlpVariablePtr, value);
			}
		}

		public double UpperBnd
		{
			get 
			{
				double value;
				VarUpperBndGet(xlpVariablePtr, out value);
				return value;
			}
			set 
			{
				VarUpperBndSet(xlpVariablePtr, value);
			}
		}

		/// <summary>
		/// A separate native value from LowerBnd, with its own get and set calls.
		/// </summary>
		public double LowerTempBnd
		{
			get 
			{ 
				double value;
				VarTempLowerBndGet(xlpVariablePtr, out value);
				return value;
			}
			set 
			{
				VarTempLowerBndSet(xlpVariablePtr, value);
			}
		}

		/// <summary>
		/// Reads and writes the native status value as a 16-bit integer.
		/// </summary>
		public Int16 Spec
		{
			get 
			{ 
				Int16 value;
				VarStatusGet(xlpVariablePtr, out value);
				return value;
			}
			set 
			{
				VarStatusSet(xlpVariablePtr, value);
			}
		}
	
		public int VarType
		{
			get 
			{ 
				int value;
				VarTypeGet(xlpVariablePtr, out value);
				return value; 
			}
			// Values of 0 or below are ignored without error. Setting VarType = 0 leaves the
			// native type as it was, so a later get returns the old value.
			set 
			{ 
				if (value >0) VarTypeSet(xlpVariablePtr, value);
			}
		}

		public string Name
		{
			get 
			{ 
				return varName;
			}
			// The cache changes before the native call, and "X1" is sent as the bytes 'X', '1', 0.
			set 
			{
				varName = value;
				VarNameSet(xlpVariablePtr, Encoding.GetEncoding(1252).GetBytes(value + "\0"));
			}
		}

		public int Nonlinear
		{
			get 
			{ 
				int value;
				VarNonlinGet( xlpVariablePtr, out value);
				return value; 
			}
			// As with VarType, only values above 0 reach the native object. Setting 0 or a
			// negative value is silently ignored.
			set
			{
				if (value > 0)
				{
					VarNonlinSet( xlpVariablePtr, value);
				}
			}
		}

			
	}
}
