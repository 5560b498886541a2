/*
 * Wraps a native case collection that is bound to one base XLPManager. The constructor stores that
 * manager and at once asks the native library to create the collection from the manager's pointer,
 * keeping the returned handle in a private field. Cases are built on the base manager with
 * CreateAddNewXLPCase and registered by their own native pointers. Each public method passes the
 * collection handle and its arguments to the native entry point of the same name and returns that
 * call's int status unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace Belnelia.SupplyChain.PIMS.ManagedXLP

{
	public class XLPCaseCollection
	{
		/// <summary>
		/// Filled only through the out parameter in CreateCaseCollection, and passed first to every
		/// native call in this class.
		/// </summary>
		private IntPtr xlpCaseCollectionPtr;

		private XLPManager baseXLPMgr;  // Base linear XLP... reference pointer to the case info etc

		/// <summary>
		/// Assigned only through the LinearXLP setter. It stays null until a caller sets it, and
		/// nothing in this class reads it.
		/// </summary>
		private XLPManager linearXLPMgr;   // Same variables... but incorporating XLP case editing

		
		public string uniqueXLPid;     // a unique ID assigned to benchmark, NLP or MIP based on this CasCollection
		//============================== C-Runtime externals ========================

		[DllImport("xlpxmps.dll", EntryPoint="DestroyXLPCaseCollection",CallingConvention=CallingConvention.Cdecl)]
		static extern int DestroyXLPCaseCollection(IntPtr pColl);

		[DllImport("xlpxmps.dll", EntryPoint="DisplayCaseCollectionToFile",CallingConvention=CallingConvention.Cdecl)]
		static extern int DisplayCaseCollectionToFile(IntPtr pColl,string caselogname);

		[DllImport("xlpxmps.dll", EntryPoint="CreateXLPCaseCollection",CallingConvention=CallingConvention.Cdecl)]
		static extern int CreateXLPCaseCollection(IntPtr xlpBaseMgr, out IntPtr pColl);

		[DllImport("xlpxmps.dll", EntryPoint="AddXLPCaseToCollection",CallingConvention=CallingConvention.Cdecl)]
		static extern int AddXLPCaseToCollection(IntPtr pColl,IntPtr pCase);

		[DllImport("xlpxmps.dll", EntryPoint="PersistCasesToXLMFile",CallingConvention=CallingConvention.Cdecl)]
		static extern int PersistCasesToXLMFile(IntPtr pColl,string xlmName);

		[DllImport("xlpxmps.dll", EntryPoint="RestoreCasesFromXLMFile",CallingConvention=CallingConvention.Cdecl)]
		static extern int RestoreCasesFromXLMFile(IntPtr pColl,string xlmName);

		[DllImport("xlpxmps.dll", EntryPoint="ApplyCaseNumber",CallingConvention=CallingConvention.Cdecl)]
		static extern int ApplyCaseNumber(IntPtr pColl, int nCase);

		[DllImport("xlpxmps.dll", EntryPoint="UnApplyCaseNumber",CallingConvention=CallingConvention.Cdecl)]
		static extern int UnApplyCaseNumber(IntPtr pColl, int nCase);

		//==========================================================================
		public XLPCaseCollection(XLPManager pBaseXLP)
		{
			// This must come before CreateCaseCollection, which reads this.baseXLPMgr.Ptr; with
			// the order swapped the constructor throws NullReferenceException.
			this.baseXLPMgr = pBaseXLP;

			CreateCaseCollection();
		}

		/// <summary>
		/// The handle field keeps its old value afterwards, so Ptr and the forwarding methods still
		/// pass the released handle if they are called later.
		/// </summary>
		public void DestroyCollection()
		{
			DestroyXLPCaseCollection(this.xlpCaseCollectionPtr);
		}


		//=========================================================================
		public IntPtr Ptr
		{
			get
			{
				return this.xlpCaseCollectionPtr;
			}
		}

		public XLPManager BaseXLP
		{
			get
			{
				return this.baseXLPMgr;
			}
		}

		public XLPManager LinearXLP
		{
			get
			{
				return this.linearXLPMgr;
			}
			set
			{
				this.linearXLPMgr = value;
			}
		}

		//============================================================================
		public int DisplayCaseCollectionToFile(string caselogname)
		{
			// The two-argument call resolves to the extern overload, not back to this one-argument
			// method.
			return (DisplayCaseCollectionToFile(this.Ptr,caselogname));
		}

		private int CreateCaseCollection()
		{
			// The out argument writes the native handle straight into the field that Ptr returns.
			return(CreateXLPCaseCollection(this.baseXLPMgr.Ptr,out xlpCaseCollectionPtr));
		}

		//============================================================================
		public XLPCaseMgr CreateAddNewXLPCase(int caseIDnumber, string caseName,string caseDesc)
		{
		
			// The case is always built on baseXLPMgr, never on LinearXLP.
			XLPCaseMgr pNewCase = new XLPCaseMgr(this.baseXLPMgr,caseIDnumber,caseName,caseDesc);
		
			// The status from registration is dropped, so the caller receives the case object
			// whatever the native add returned.
			this.AddXLPCaseToCollection(pNewCase);

			return pNewCase;
		}			


		public int AddXLPCaseToCollection(XLPCaseMgr pCase)
		{
			// Only the case's native pointer crosses over, so the case's own native block must
			// already exist, as it does once its constructor has run.
			return(AddXLPCaseToCollection(this.Ptr,pCase.Ptr));			
		}

		public int PersistCasesToXLMFile(string xlmFileName)
		{
			return(PersistCasesToXLMFile(this.Ptr,xlmFileName));
		}

		public int RestoreCasesFromXLMFile(string xlmFileName)
		{
			return(RestoreCasesFromXLMFile(this.Ptr,xlmFileName));			
		}

		/// <summary>
		/// This applies a case chosen by number through the collection handle rather than through
		/// an XLPCaseMgr, and nCase is passed on unchanged.
		/// </summary>
		public int ApplyCaseNumber(int nCase)
		{
			return(ApplyCaseNumber(this.Ptr,nCase));
		}

		public int UnApplyCaseNumber(int nCase)
		{
			return(UnApplyCaseNumber(this.Ptr,nCase));
		}


	} // end class

} // end namespace
