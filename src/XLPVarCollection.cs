/*
 * Wraps a native variable collection handle and its name, reads the variable count and names, and
 * gets or sets a direction value through xlpxmps.dll. Names come from a native first/next cursor
 * into one reused 128-byte buffer, and each is decoded up to its first NUL. The caller sizes the
 * name array, normally with NumberOfVariables, before calling VariableNames.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace Belnelia.SupplyChain.PIMS.ManagedXLP
{
	public class XLPVarCollection
	{
		private IntPtr xlpVarCollectionPtr;
		private string vcname;
		public const int MaxConfigStrLength = 128;		
		
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int GetDirection(IntPtr pVarCol1, out Int16 nDir);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int SetDirection(IntPtr pVarCol1, Int16 nDir);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int NumberOfVariables(IntPtr pVarCol1, out int nVars);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int VariableNames(IntPtr pVarCol1, Byte[] sVar);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int FrstVariableName(IntPtr pVarCol1, Byte[] name);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int NextVariableName(IntPtr pVarCol1, Byte[] name);
		
		public XLPVarCollection(IntPtr pPort, string varCollName)
		{
			xlpVarCollectionPtr = pPort;
			vcname = varCollName;
		}

		public IntPtr Ptr
		{
			get
			{ 
				return xlpVarCollectionPtr;
			}
		}

		public string Name
		{
			get
			{ 
				return vcname;
			}
		}

		/// <summary>
		/// Widens the native 16-bit direction to int. Unlike SetDirection, it does not return the
		/// native status code.
		/// </summary>
		public int GetDirection()
		{
			Int16 dir = 0;
			GetDirection(xlpVarCollectionPtr, out dir);
			return dir;
		}

		/// <summary>
		/// Passes the native status code back unchanged.
		/// </summary>
		public int SetDirection(Int16 nDir)
		{
			return SetDirection(xlpVarCollectionPtr, nDir);
		}

		public int NumberOfVariables()
		{
			int nVars = 0;
			NumberOfVariables(xlpVarCollectionPtr, out nVars);
			return nVars;
		}

		/// <summary>
		/// Fills varNames[0], varNames[1] and so on while the native cursor returns 0, so nVars
		/// must be at least the number of names the cursor yields. The buffer is not cleared
		/// between names, so each name depends on its own NUL terminator to end it.
		/// </summary>
		public void VariableNames(int nVars, out string[] varNames)
		{
			System.Byte[] sVar = new Byte [MaxConfigStrLength];
			varNames = new string[nVars];
			
			int retVal = FrstVariableName(xlpVarCollectionPtr,sVar);
			int j = 0;
			StringBuilder sbName = new StringBuilder (sVar.Length);

			while (retVal == 0)
			{
				this.convert2String(sVar,sbName, out varNames[j]); 
				retVal = NextVariableName(xlpVarCollectionPtr,sVar);
				j++;
			}
		}
		
		/// <summary>
		/// Splits a block of back-to-back NUL-terminated names, scanning at most numItems*129
		/// bytes, with k carrying the start of the next name. With numItems 3 and bytes
		/// "X\0YZ\0W\0", the results are "X", "YZ" and "W", and k ends at 7.
		/// </summary>
		public void convert2StringArrays(int numItems, byte[] byteItems, string[] stringItems)
		{
			//convert it to string
			//set it to the stringarry
			//byteItems - array of bytes which has to be combined.
			StringBuilder sb = new StringBuilder(XLPVarCollection.MaxConfigStrLength);
			int i=0;
			int k = 0;
			for( ; i <numItems; i++)
			{
				int len;
				for (int j=k; j < numItems*129; j++)
				{
					char c = System.Convert.ToChar(byteItems[j]);
					if (c == '\0')
					{
						k = j+1;
						break;
					}
					sb.Append(c);
					
				}
				// get the value
				stringItems[i] = sb.ToString();

				//clean up the data from the previous String
				len = sb.Length;
				sb.Remove(0,len);
			}
		}

		/// <summary>
		/// Clears strname, then appends one char per byte until a NUL or the end of byteItem, so a
		/// buffer with no NUL yields all its bytes.
		/// </summary>
		public void convert2String(byte[] byteItem, StringBuilder strname, out string stringItem)
		{
			//convert it to string
			//set it to the stringarry
			//byteItems - array of bytes which has to be combined.
			strname.Length = 0;
			for (int j=0; j < byteItem.Length; j++)
			{
				char c = System.Convert.ToChar(byteItem[j]);
				if (c == '\0')
				{
					break;
				}
				strname.Append(c);
					
			}
			// get the value
			stringItem = strname.ToString();
		}

	}
}
