/*
 * Wraps a native equation collection handle and its name, and reads the collection's size and
 * equation names through xlpxmps.dll. Names come one at a time from a first/next cursor kept on
 * the native side. Each name lands in a reused byte buffer and is decoded up to its first NUL
 * byte. The caller sizes the name array, normally from NumberOfEquations, before calling
 * EquationNames.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
namespace Belnelia.SupplyChain.PIMS.ManagedXLP
{
	public class XLPEqnCollection
	{
		private IntPtr xlpEqnCollectionPtr;
		private string ecname;
		public const int MaxConfigStrLength = 128;		
		
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int NumberOfEquations(IntPtr pEqnCol1, out int nEqns);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EquationNames(IntPtr pEqnCol1, Byte[] sEqn);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int FrstEquationName(IntPtr pEqnCol1, Byte[] name);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int NextEquationName(IntPtr pEqnCol1, Byte[] name);
		
		
		public XLPEqnCollection(IntPtr pPort, string eqnCollName)
		{
			xlpEqnCollectionPtr = pPort;
			ecname = eqnCollName;
		}

		public IntPtr Ptr
		{
			get
			{ 
				return xlpEqnCollectionPtr;
			}
		}

		public string Name
		{
			get
			{ 
				return ecname;
			}
		}

		/// <summary>
		/// Returns the count written by the native call; the call's status code is not passed on.
		/// </summary>
		public int NumberOfEquations()
		{
			int nEqns = 0;
			NumberOfEquations(xlpEqnCollectionPtr, out nEqns);
			return nEqns;
		}

		/// <summary>
		/// nEqns sets the output array length, and the loop runs while the native cursor returns 0,
		/// so nEqns must cover every name the cursor yields. The 128-byte buffer and the builder
		/// are shared across all names.
		/// </summary>
		public void EquationNames(int nEqns, out string[] eqnNames)
		{
			System.Byte[] sEqn = new Byte [MaxConfigStrLength];
			eqnNames = new string[nEqns];
			
			int retVal = FrstEquationName(xlpEqnCollectionPtr,sEqn);
			int j = 0;
			StringBuilder sbName = new StringBuilder (sEqn.Length);

			while (retVal == 0)
			{
				this.convert2String(sEqn,sbName, out eqnNames[j]); 
				retVal = NextEquationName(xlpEqnCollectionPtr,sEqn);
				j++;
			}
		}

		/// <summary>
		/// Splits one block of back-to-back NUL-terminated names into stringItems, with k holding
		/// where the next name starts. For bytes "AB\0C\0" and numItems 2, the first pass stops at
		/// index 2 and sets k to 3; the second reads "C" and stops at 4.
		/// </summary>
		public void convert2StringArrays(int numItems, byte[] byteItems, string[] stringItems)
		{
			//convert it to string
			//set it to the stringarry
			//byteItems - array of bytes which has to be combined.
			StringBuilder sb = new StringBuilder(MaxConfigStrLength);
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
		/// Clears strname first so one builder can be reused, then turns each byte into the char
		/// with the same code until a NUL byte or the end of byteItem.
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
