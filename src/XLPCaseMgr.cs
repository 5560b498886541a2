/*
 * Wraps one native case edit block that is tied to a base XLPManager. The constructor copies the
 * manager, ID, name and description and then creates the native case from the manager's pointer,
 * storing the returned handle. Each Add method passes that handle with the native pointer of a
 * variable, equation, nonzero or nonlinearity wrapper and a value. ApplyCase and UnApplyCase
 * forward the handle in the same way. No list of edits is kept on the managed side: all edit state
 * lives behind the handle, and every method returns the native int status as it is.
 */
using System;
using System.Runtime.InteropServices;

namespace Belnelia.SupplyChain.PIMS.ManagedXLP

{
	// XLPCaseMgr manages profile edits for model benchmarking, NLP and MIP models
	// References a given base XLPMgr and applies/unapplies edits to that XLP;
	// Thus, benchmarking input conditions can later be transferred to an MIP model with appropriate edits

	public class XLPCaseMgr
	{
		// Each XLPCaseMgr is associated with:

		private XLPManager xlpMgr;		// a single base XLP	
		
		/// <summary>
		/// Set by the out parameter in CreateXLPCaseMgr and reset to IntPtr.Zero by
		/// ClearReferences. Every edit call passes it as its first argument.
		/// </summary>
		private IntPtr xlpCasePtr;		// a single XLPCase edit block in C DLL

		// Name and ID...
		private string cName;
		private string cDesc;
		/// <summary>
		/// These three fields are copied once in the constructor and handed to native creation.
		/// After that they are readable only through the private properties below.
		/// </summary>
		private int cID;

		//==================== C-Runtime external DLL functions =============================

		[DllImport("xlpxmps.dll", EntryPoint="CreateXLPCaseMgr",CallingConvention=CallingConvention.Cdecl)]
		static extern int CreateXLPCaseMgr(IntPtr xlpMgr, int casenumber, string casename, string casedesc,out IntPtr pCase);

		[DllImport("xlpxmps.dll", EntryPoint="ApplyCase",CallingConvention=CallingConvention.Cdecl)]
		static extern int ApplyCase(IntPtr xlpCasePtr);

		[DllImport("xlpxmps.dll", EntryPoint="UnApplyCase",CallingConvention=CallingConvention.Cdecl)]
		static extern int UnApplyCase(IntPtr xlpCasePtr);

		[DllImport("xlpxmps.dll", EntryPoint="AddVarValueEdit",CallingConvention=CallingConvention.Cdecl)]
		static extern int AddVarValueEdit(IntPtr xlpCasePtr, IntPtr pVar, double dval);		

		[DllImport("xlpxmps.dll", EntryPoint="AddVarBoundEdit",CallingConvention=CallingConvention.Cdecl)]
		static extern int AddVarBoundEdit(IntPtr xlpCasePtr, IntPtr pVar, short bndtype, double dbndval);				

		[DllImport("xlpxmps.dll", EntryPoint="AddVarTypeEdit",CallingConvention=CallingConvention.Cdecl)]
		static extern int AddVarTypeEdit(IntPtr xlpCasePtr, IntPtr pVar, short vartype);				

		[DllImport("xlpxmps.dll", EntryPoint="AddEqnRHSEdit",CallingConvention=CallingConvention.Cdecl)]
		static extern int AddEqnRHSEdit(IntPtr xlpCasePtr, IntPtr pEqn, double drhsval);		

		[DllImport("xlpxmps.dll", EntryPoint="AddEqnRangeEdit",CallingConvention=CallingConvention.Cdecl)]
		static extern int AddEqnRangeEdit(IntPtr xlpCasePtr, IntPtr pEqn, double drngval);		

		[DllImport("xlpxmps.dll", EntryPoint="AddEqnTypeEdit",CallingConvention=CallingConvention.Cdecl)]
		static extern int AddEqnTypeEdit(IntPtr xlpCasePtr, IntPtr pEqn, short eqnType);		


		// NonZero coefficient edits ...takes variable pointers or pointers for recently created variables

		[DllImport("xlpxmps.dll", EntryPoint="AddMatrixCoeffEdit",CallingConvention=CallingConvention.Cdecl)]
		static extern int AddMatrixCoeffEdit(IntPtr xlpCasePtr,IntPtr pEqn, IntPtr pVar, double dcoeffval);				

		[DllImport("xlpxmps.dll", EntryPoint="AddMatrixNonLinearityCoeffEdit",CallingConvention=CallingConvention.Cdecl)]
		static extern int AddMatrixNonLinearityCoeffEdit(IntPtr xlpCasePtr, IntPtr pNL, double dcoeffval);				

		/// <summary>
		/// This entry point edits a coefficient by a nonzero element's handle instead of an
		/// equation and variable pair. The public AddMatrixCoeffEdit(XLPNonZero, double) overload
		/// maps to it under a different native name.
		/// </summary>
		[DllImport("xlpxmps.dll", EntryPoint="AddMatrixCoeffEditNZ",CallingConvention=CallingConvention.Cdecl)]
		static extern int AddMatrixCoeffEditNZ(IntPtr xlpCasePtr,IntPtr pNZ, double dcoeffval);					

		//============================= Other bulk edits... for Benchmarking.....

		// We expect counter-party to maintain proper ordered vector of variable VALUES

		[DllImport("xlpxmps.dll", EntryPoint="AddInitialVectorEdits",CallingConvention=CallingConvention.Cdecl)]
		static extern int AddInitialVectorEdits(IntPtr xlpCasePtr, double[] iniVarVals);						
		// pass a double[nvar] ... initialVariableValues and we will copy	


		[DllImport("xlpxmps.dll", EntryPoint="AddOptionTableEdit",CharSet=CharSet.Ansi,CallingConvention=CallingConvention.Cdecl)]
		static extern int AddOptionTableEdit(IntPtr xlpCasePtr, string name, string value);					

		//===========================================================================
		public XLPCaseMgr(XLPManager pXLP, int caseIDnumber, string caseName,string caseDesc)
		{
			// All four fields have to be set before CreateXLPCaseMgr runs, because it reads every
			// one of them.
			this.xlpMgr = pXLP;
			this.cName = caseName;
			this.cDesc = caseDesc;
			this.cID = caseIDnumber;

			CreateXLPCaseMgr();
		}

		public IntPtr Ptr
		{
			get
			{
				return this.xlpCasePtr;
			}
		}

		/// <summary>
		/// This does not call any native destroy. Afterwards every forwarding method passes
		/// IntPtr.Zero as the case handle, and later edits on this object would throw a
		/// NullReferenceException only if they touched xlpMgr.
		/// </summary>
		public void ClearReferences()
		{		
			this.xlpMgr = null;
			this.xlpCasePtr = IntPtr.Zero;				
		}

		//=====================================================================
		int CreateXLPCaseMgr()
		{
			// The out argument writes the new native handle directly into xlpCasePtr, and the
			// method returns the native creation status.
			return(CreateXLPCaseMgr(this.xlpMgr.Ptr, this.cID, this.cName, this.cDesc, out this.xlpCasePtr));
		}

		/// <summary>
		/// With no access modifier, this property and the two after it are private, so the name,
		/// description and ID cannot be read from outside the class.
		/// </summary>
		string CaseName
		{
			get
			{
				return this.cName;
			}		
		}

		string CaseDesc
		{
			get
			{
				return this.cDesc;
			}		
		}

		int CaseID
		{
			get
			{
				return this.cID;
			}		
		}

		public int ApplyCase()
		{
			return(ApplyCase(this.xlpCasePtr));
		}

		public int UnApplyCase()			
		{
			return(UnApplyCase(this.xlpCasePtr));
		}

		public int AddVarValueEdit(XLPVariable pVar, double dval)			
		{
			// The wrapper's Ptr is read before the native call, so a null pVar throws here in
			// managed code.
			return(AddVarValueEdit(this.xlpCasePtr,pVar.Ptr, dval));
		}

		public int AddVarBoundEdit(XLPVariable pVar, short bndtype, double dbndval)				
		{
			// bndtype is passed through as a 16-bit value with no range check on this side.
			return(AddVarBoundEdit(this.xlpCasePtr,pVar.Ptr,bndtype,dbndval));
		}
		
		public int AddVarTypeEdit(XLPVariable pVar, short vartype)				
		{
			return(AddVarTypeEdit(this.xlpCasePtr,pVar.Ptr,vartype));
		}

		public int AddEqnRHSEdit(XLPEquation pEqn, double drhsval)		
		{
			return(AddEqnRHSEdit(this.xlpCasePtr,pEqn.Ptr,drhsval));
		}

		public int AddEqnRangeEdit(XLPEquation pEqn, double drngval)		
		{
			return(AddEqnRangeEdit(this.xlpCasePtr,pEqn.Ptr,drngval));
		}

		public int AddEqnTypeEdit(XLPEquation pEqn, short eqnType)				
		{
			return(AddEqnTypeEdit(this.xlpCasePtr,pEqn.Ptr,eqnType));
		}

		public int AddMatrixCoeffEdit(XLPEquation pEqn, XLPVariable pVar, double dcoeffval)
		{
			// This overload takes an equation and variable pair. The other AddMatrixCoeffEdit
			// overload takes a single nonzero handle, and overload resolution picks between them
			// by argument types.
			return(AddMatrixCoeffEdit(this.xlpCasePtr,pEqn.Ptr,pVar.Ptr,dcoeffval));
		}

		public int AddMatrixNonLinearityCoeffEdit(XLPNonlinearity pNL, double dcoeffval)
		{
			// The coefficient applies to the nonlinearity object that pNL wraps, not to an
			// equation and variable pair.
			return(AddMatrixNonLinearityCoeffEdit(this.xlpCasePtr,pNL.Ptr,dcoeffval));
		}

		public int AddMatrixCoeffEdit(XLPNonZero pNZ, double dcoeffval)
		{
			return(AddMatrixCoeffEditNZ(this.xlpCasePtr,pNZ.Ptr,dcoeffval));
		}


		public int AddInitialVectorEdits(double[] iniVarValVec)			
		{
			// Only the array reference is marshalled, not its length, so the caller must make the
			// size and variable order agree as the declaration's comment describes. A null array
			// is passed as a null pointer.
			return(AddInitialVectorEdits(this.xlpCasePtr,iniVarValVec));
		}		
		
		public int AddOptionTableEdit(string name, string value)		
		{
			// The import declares CharSet.Ansi, so name and value reach the native side as ANSI
			// narrow strings.
			return(AddOptionTableEdit(this.xlpCasePtr,name,value));
		}		
		
	} // end class
} // end namespace
