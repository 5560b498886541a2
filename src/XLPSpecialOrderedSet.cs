/*
 * Pairs a native special ordered set handle with its name and makes no native calls.
 */
using System;

namespace Belnelia.SupplyChain.PIMS.ManagedXLP
{
	public class XLPSpOrdSet
	{
		private IntPtr xlpSpOrdSetPtr;
		private string sosName;

		public XLPSpOrdSet(IntPtr pSet, string name)
		{
			xlpSpOrdSetPtr = pSet;
			sosName = name;
		}

		public IntPtr Ptr
		{
			get
			{ 
				return xlpSpOrdSetPtr;
			}
		}

		public string Name
		{
			get
			{ 
				return sosName;
			}
		}
	}
}
