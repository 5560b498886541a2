/*
 * Wraps a native model-building library in xlpxmps.dll behind one managed class that owns two
 * native handles: a manager handle from CreateXLPObject and a builder handle fetched from that
 * manager. Construction creates the manager, fetches the builder and names the model, in that
 * order. Calls that create, find or remove variables, equations, nonzeros, nonlinearities and
 * ordered sets pass the builder handle, while file, collection, evaluation and comparison calls
 * pass the manager handle. Variable and equation names are sent as zero-terminated byte arrays
 * encoded with the codepage field, other names as .NET strings. Two text readers load solution
 * files, either to set variable values or to tighten bounds around them.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using IO = System.IO;


namespace Belnelia.SupplyChain.PIMS.ManagedXLP
{
	public class XLPManager
	{
        /// <summary>
        /// Code page that Encoding.GetEncoding uses each time a name is turned into bytes for
        /// native code. Changing it later changes the bytes that later lookups send for the same
        /// name.
        /// </summary>
        public int codepage = 1252;

        /// <summary>
        /// Native manager handle filled by CreateXLPObject through its out parameter. Model-level
        /// wrappers pass it, and DestroyXLP zeroes it.
        /// </summary>
        private IntPtr xlpMgrPtr;
        /// <summary>
        /// Builder handle that the manager reports through GetXLPBuilder. It is fetched again after
        /// RestoreFromXLPFile and zeroed together with the manager handle in DestroyXLP.
        /// </summary>
        private IntPtr xlpBldrPtr;

        /// <summary>
        /// The managed wrapper passes a 256-byte buffer as newName and reads the screened name back
        /// from it, up to the first zero byte.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
        static extern void NameScreen(IntPtr xlpPtr, String name, byte[] newName);

        [DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
        static extern int CreateXLPObject (out IntPtr xlpPtr);
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]          
        static extern int ReleaseXLPObject (IntPtr xlpPtr);
        [DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
        static extern int SetXLPModelName(IntPtr pXLPMgr, String modelName); 
        [DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
        static extern int PutOptionTable(IntPtr pXLPMgr, String optionName, String optionValue); 
        [DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)] 
        static extern void SetHybridModel (IntPtr pXLPMgr, bool bHybrid); 
        
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern bool IsHybridModel (IntPtr pXLPMgr);

        [DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
        static extern int GetXLPBuilder (IntPtr xlpPtr, out IntPtr xlpBldrPtr);

		/// <summary>
		/// Name parameters declared as byte[] receive the codepage-encoded name with a zero byte
		/// appended by the wrapper, so native code gets a C-style string.
		/// </summary>
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddVariable(IntPtr xlpBldr, byte[] vname); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddVariableNew(IntPtr xlpBldr, byte[] vname); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddReturnVariable(IntPtr xlpBldr, byte[] vname, out IntPtr xlpVarPtr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddReturnVariableNew(IntPtr xlpBldr, byte[] vname, out IntPtr xlpVarPtr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddVarTypeNew(IntPtr xlpBldr, byte[] vname, double initval, double loBnd, double upBnd, int varType); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddVarNew(IntPtr xlpBldr, byte[] vname, double initval, double loBnd, double upBnd); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddEquation(IntPtr xlpBldr, byte[] ename); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddEquationNew(IntPtr xlpBldr, byte[] ename); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddReturnEquation(IntPtr xlpBldr, byte[] ename, out IntPtr ppEqn); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddReturnEquationNew(IntPtr xlpBldr, byte[] ename, out IntPtr ppEqn); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddEqn(IntPtr xlpBldr, byte[] ename, double rhsMin, double rhsMax); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddEqnNew(IntPtr xlpBldr, byte[] ename, double rhsMin, double rhsMax); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddLinearNonZero(IntPtr xlpBldr, byte[] ename, byte[] vname, double coeff); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddReturnLinearNonZero(IntPtr xlpBldr, byte[] ename, byte[] vname, double coeff,
			out IntPtr ppNZ); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddReturnLinearNonZeroNew(IntPtr xlpBldr, IntPtr pEqn, IntPtr pVar, double coeff, out IntPtr ppNZ); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int SetLinearNonZeroEntry(IntPtr xlpBldr, IntPtr pEqn, IntPtr pVar, double coeff); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int FindNonLinearityCode (IntPtr xlpBldr, string nlrName, out short nlTypeCode); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityByName (IntPtr xlpBldr, String nlrName, byte[] ename, double nlcoeff,
			out IntPtr ppNlr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityByCode (IntPtr xlpBldr, short nlTypeCode, byte[] ename, double nlcoeff,
			out IntPtr ppNlr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityFast (IntPtr xlpBldr, short nlTypeCode, IntPtr pEqn, double nlcoeff, 
			out IntPtr ppNlr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityLog (IntPtr xlpBldr, IntPtr pEqn, double nlcoeff, 
			double naddconstant, double nextthresh, out IntPtr ppNlr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityExp (IntPtr xlpBldr, IntPtr pEqn, double nlcoeff, 
			double naddconstant, out IntPtr ppNlr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityEI (IntPtr xlpBldr, IntPtr pEqn, double nlcoeff, 
			double naddconstant, out IntPtr ppNlr); 
		/// <summary>
		/// evapT and evapNumbers are passed as bare arrays. No length travels with them apart from
		/// the separate int arguments.
		/// </summary>
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityTPercent (IntPtr xlpBldr, IntPtr pEqn, int iunits, 
			int n, double percent, double[] evapT, int[] evapNumbers,
			out IntPtr ppNlr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityFLTQB (IntPtr xlpBldr, IntPtr pEqn, out IntPtr ppNlr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityPow (IntPtr xlpBldr, IntPtr pEqn, double nlcoeff,
			double npowconstant, out IntPtr ppNlr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityXPow (IntPtr xlpBldr, IntPtr pEqn, double nlcoeff, 
			double npowconstant, double naddconstant, out IntPtr ppNlr); 
		/// <summary>
		/// The two counts are passed next to the coefficient arrays. The arrays carry no length of
		/// their own, so the counts are what tell native code how far to read.
		/// </summary>
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityDivision (IntPtr xlpBldr, IntPtr pEqn, int numberOfDenomVariables, 
			int numberOfNumeratorVariables, double leadCoeff, double[] denomCoeffs, double[] numCoeffs,
			out IntPtr ppNlr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityEvapGDOT (IntPtr xlpBldr, IntPtr pEqn, double tSpec, 
			int evapN,out IntPtr ppNlr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityFastSCD(IntPtr xlpBldr, string outputName, 
			short nOutputIndex, IntPtr pEqn, double nlcoeff, out IntPtr ppNlr);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int SetSCDControl(IntPtr xlpBldr, IntPtr scdControlPtr);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityFastBML(IntPtr xlpBldr, string corrName, 
			short nOutPropIndex, IntPtr pEqn, double nlcoeff, out IntPtr ppNlr);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityFastWRAP(IntPtr xlpBldr, string corrName, 
			short nOutPropIndex, IntPtr pEqn, double nlcoeff, out IntPtr ppNlr);
		/// <summary>
		/// equationText is marshaled explicitly as an ANSI string (LPStr).
		/// </summary>
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeNonLinearityFastNLE(IntPtr xlpBldr, string equationName, 
			[MarshalAs(UnmanagedType.LPStr)]string equationText, IntPtr pEqn, double nlCoeff, out IntPtr ppNlr);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int AddNonLinearityVariableByName(IntPtr xlpBldr, IntPtr pNlr, byte[] vname); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int AddNonLinearityVariable(IntPtr xlpBldr, IntPtr pNlr, IntPtr pVar); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int AddNonLinearityValue(IntPtr xlpBldr, IntPtr pNlr, double value); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int AddNonLinearity(IntPtr xlpBldr, IntPtr pNlr); 

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int FindVariableObject(IntPtr xlpBldr, byte[] vname, out IntPtr ppVar); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int FindEquationObject(IntPtr xlpBldr, byte[] ename, out IntPtr ppEqn); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int FindNonZeroObject(IntPtr xlpBldr, IntPtr pEqn, IntPtr pVar, out IntPtr ppNZ); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeSpecialOrderedSet(IntPtr xlpBldr, String spordsetname, short sosType, 
			out IntPtr ppLPSos); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int AddSpecialOrderedSetVariable(IntPtr xlpBldr, IntPtr pSOS, IntPtr pVar); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int AddSpecialOrderedSet(IntPtr xlpBldr, IntPtr pLPSos); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int FindSpecialOrderedSet(IntPtr xlpBldr, String spordsetname, out IntPtr ppLPSos); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EliminateVariableByName(IntPtr xlpBldr, byte[] vname); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EliminateVariable(IntPtr xlpBldr, IntPtr pVar); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EliminateEquationByName(IntPtr xlpBldr, byte[] ename); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EliminateEquation(IntPtr xlpBldr, IntPtr pEqn); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int RemoveNonZeroByNames(IntPtr xlpBldr, byte[] ename, byte[] vname); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int RemoveNonZero(IntPtr xlpBldr, IntPtr pLPNz); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int TrashNonZeroByNames(IntPtr xlpBldr, byte[] ename, byte[] vname); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int TrashNonZero(IntPtr xlpBldr, IntPtr pLPNz); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EmptyNonZeroTrash(IntPtr xlpBldr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int TrashNonLinearity(IntPtr xlpBldr, IntPtr pNlr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int EmptyNonLinearityTrash(IntPtr xlpBldr); 


		/// <summary>
		/// The file and stream entry points take the manager handle and a path or name as a .NET
		/// string.
		/// </summary>
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int WriteXLPSummary(IntPtr pXLPMgr, string rptName); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int WriteXLPFile(IntPtr pXLPMgr, String xlpName); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int WriteXMPSFile(IntPtr pXLPMgr, String xmpsName); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int CreateXLPStream(IntPtr pXLPMgr); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int RestoreFromXLPFile(IntPtr pXLPMgr, String xlpName); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int AppendFromXLPFile(IntPtr pXLPMgr, String xlpName); 
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int AppendFromXLP (IntPtr pXLPMgrTarg, IntPtr pXLPMgrSrc, string strPostTag, string strPreTag);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int CopyFromXLP (IntPtr pXLPMgrTarg, IntPtr pXLPMgrSrc);


		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int LinearizeGeneralNonlinear (IntPtr pXLPMgr);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int ProcessFullCollection (IntPtr pXLPMgr);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int ReIndexConnectionEqn(IntPtr pXLPMgr);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int MakeAddReturnNamedVarCollection(IntPtr pXLPMgr, string collectionName, out IntPtr pVarColl);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int AddVariableToNamedVarCollection(IntPtr pXLPMgr, IntPtr pVarColl, IntPtr pVar);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int AddVarByNameToNamedVarCollection (IntPtr pXLPMgr, string collectionName, byte[] vname);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int RemoveNamedVarCollection (IntPtr pXLPMgr, string collectionName);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int FindNamedVarCollection(IntPtr pXLPMgr, string collectionName, out IntPtr pVarColl);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int GetVariableCollectionIntf(IntPtr pXLPMgr, out IntPtr pVarColl);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int GetEquationCollectionIntf(IntPtr pXLPMgr, out IntPtr pEqnColl);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int GetMatrixIntf (IntPtr pXLPMgr, out IntPtr pMatrix);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int GetNonLinearModelIntf (IntPtr pXLPMgr, out IntPtr pNLMdl);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int CompareXLPtoBasis (IntPtr pXLPPrimary, string fullModelPath, string diffLogName, int nTrace);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int CheckDuplicateNames (IntPtr pXLPPrimary, string strPath, string fileName);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int AddSoftBounds (IntPtr pXLP);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern double EvaluateInitial (IntPtr pXLPMgr, byte []ename, byte []vname);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern bool UpdateEflo (IntPtr pXLPMgr, byte []ename, byte []strMat);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern bool WritePenaltyFile (IntPtr pXLPMgr, string strFileName);

		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern bool InitializeBML (IntPtr pXLPMgr, string szLicense, string szUbmlDll);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern bool CreateBMLIdMap (IntPtr pXLPMgr);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int GetBMLCorrelationCount (IntPtr pXLPMgr);
		/// <summary>
		/// Returns a pointer, but the managed wrapper takes the id from the sCorrId buffer it
		/// supplies.
		/// </summary>
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern IntPtr GetBMLCorrelationId (IntPtr pXLPMgr, int nCorrId, byte[] sCorrId);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern IntPtr GetBMLCorrelationType (IntPtr pXLPMgr, int nCorrId);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern int GetBMLCorrelationIndex (IntPtr pXLPMgr, string szCorrId);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern void MakeAddBMLCorrelationInstance (IntPtr pXLPMgr, int nCorrId, out IntPtr pCorr);
		[DllImport("xlpxmps.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern void UninitializeBML (IntPtr pXLPMgr);

        /// <summary>
        /// Registers the code-pages provider once for the type. Without it,
        /// Encoding.GetEncoding(codepage) cannot resolve Windows code pages such as 1252 on .NET
        /// Core and later, and every name-encoding wrapper would throw.
        /// </summary>
        static XLPManager()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// The order matters: the builder can only be fetched once the manager handle exists, and
        /// the model name is set on that manager. None of the three return codes is checked, so a
        /// failure here is not reported to the caller.
        /// </summary>
        public XLPManager(String modelName)
        {
            XLPcreate();
            this.GetXLPBuilder();
            this.SetXLPModelName(modelName);
        }

        /// <summary>
        /// Exposes the raw manager handle, which AppendFromXLP and CopyFromXLP read from the source
        /// manager. Assigning it replaces only the manager handle and leaves xlpBldrPtr unchanged.
        /// </summary>
        public IntPtr Ptr
        {
            get { return this.xlpMgrPtr; }
            set { this.xlpMgrPtr = value; }
        }

        /// <summary>
        /// Native code screens the name into the buffer. StringGet then turns the buffer into a
        /// string up to its first zero byte, and the result is upper-cased with the current
        /// culture. For example, a buffer holding "ab_1" followed by zeros leaves name as "AB_1".
        /// The buffer contents replace name whatever they are, so the native call has to fill it.
        /// </summary>
        public void NameScreen (ref string name)
        {
            byte[] newNameBA = new byte[256];
            XLPManager.NameScreen (this.xlpMgrPtr, name, newNameBA);
            if (newNameBA != null)
            {
                name = this.StringGet (newNameBA);
            }
            name = name.ToUpper();
        }

		/// <summary>
		/// Walks each variable and then each equation by name. Any item that can be found again
		/// through FindVariableObject or FindEquationObject gets its NameScreen result as its Name.
		/// The name buffers and StringBuilders are reused across iterations. If a collection getter
		/// returns null, the first member call on it throws NullReferenceException.
		/// </summary>
		public void ProcessXLPNames ()
		{
			XLPVarCollection varColl = this.GetVariableCollectionIntf();
			int nVars = varColl.NumberOfVariables();
			byte []namebuf = new byte [XLPVarCollection.MaxConfigStrLength]; 
			StringBuilder sbn = new StringBuilder(namebuf.Length);

			for (int i = 0; i < nVars; i++)
			{
				// The native collection works as a cursor: FrstVariableName starts it and each
				// NextVariableName advances it. The count from NumberOfVariables bounds the loop,
				// and the calls must stay in this order.
				if (i == 0)
					XLPVarCollection.FrstVariableName (varColl.Ptr, namebuf);
				else
					XLPVarCollection.NextVariableName (varColl.Ptr, namebuf);
				String tmpName;
				varColl.convert2String(namebuf, sbn, out tmpName);
				// A null result means the name did not resolve back to a builder object. That
				// entry is skipped rather than renamed, and the cursor still advances.
				XLPVariable xvar = this.FindVariableObject (tmpName);
				if (xvar != null)
				{
					this.NameScreen (ref tmpName);
					// The screened, upper-cased name is written back through the wrapper's Name
					// property, while the loop keeps walking the collection.
					xvar.Name = tmpName;
				}
			}

			XLPEqnCollection eqnColl = this.GetEquationCollectionIntf();
			int nEqns = eqnColl.NumberOfEquations();
			byte []eqnamebuf = new byte [XLPEqnCollection.MaxConfigStrLength]; 
			StringBuilder sben = new StringBuilder(eqnamebuf.Length);

			for (int i = 0; i < nEqns; i++)
			{
				// Same cursor pattern as the variable loop, using its own buffer sized by
				// XLPEqnCollection.MaxConfigStrLength.
				if (i == 0)
					XLPEqnCollection.FrstEquationName (eqnColl.Ptr, eqnamebuf);
				else
					XLPEqnCollection.NextEquationName (eqnColl.Ptr, eqnamebuf);
				String tmpName;
				eqnColl.convert2String(eqnamebuf, sben, out tmpName);
				XLPEquation xeqn = this.FindEquationObject (tmpName);
				if (xeqn != null)
				{
					this.NameScreen (ref tmpName);
					xeqn.Name = tmpName;
				}
			}
		}



        /// <summary>
        /// Fills xlpMgrPtr through the out parameter and returns the native status, which the
        /// constructor does not check.
        /// </summary>
        private int XLPcreate()
        {
            return XLPManager.CreateXLPObject (out this.xlpMgrPtr);
        }

        /// <summary>
        /// Releases the native manager and zeroes both handles. The class has no finalizer or
        /// Dispose, so this is the only release path. After it, every wrapper passes IntPtr.Zero to
        /// native code instead of throwing.
        /// </summary>
        public void DestroyXLP()
        {
            XLPManager.ReleaseXLPObject (this.xlpMgrPtr);
            this.xlpMgrPtr = IntPtr.Zero;
            this.xlpBldrPtr = IntPtr.Zero;
        }

        public void SetXLPModelName(String modelName)
        {
            XLPManager.SetXLPModelName (this.xlpMgrPtr, modelName);
        }
		public void PutOptionTable (string optionName, string optionValue)
		{
			XLPManager.PutOptionTable (this.xlpMgrPtr, optionName, optionValue);
		}
		public void SetHybridModel (bool bHybrid)
        {
            XLPManager.SetHybridModel (this.xlpMgrPtr, bHybrid);
        }
        public bool IsHybridModel ()
        {
            return XLPManager.IsHybridModel (this.xlpMgrPtr);
        }
        /// <summary>
        /// Called from the constructor and again after RestoreFromXLPFile, so xlpBldrPtr always
        /// holds the builder the manager last reported through this method.
        /// </summary>
        private int GetXLPBuilder()
        {
            return XLPManager.GetXLPBuilder (this.xlpMgrPtr, out this.xlpBldrPtr);
        }

		/// <summary>
		/// Uses the native MakeAddReturnVariableNew entry, while GetXLPVariable below uses
		/// MakeAddReturnVariable. Both wrap the returned pointer without checking it.
		/// </summary>
		public XLPVariable NewXLPVariable (string vname)
		{
			return this.MakeAddReturnVariableNew (vname);
		}
		public XLPVariable GetXLPVariable (string vname)
		{
			return this.MakeAddReturnVariable (vname);
		}
		/// <summary>
		/// Creates the variable first, then sets both bounds through the returned wrapper's
		/// properties. A zero pointer from creation therefore reaches the property setters.
		/// </summary>
		public XLPVariable NewXLPVariable(string vname, double lobnd, double upbnd)
		{
			XLPVariable newXVar = this.NewXLPVariable (vname);
			newXVar.LowerBnd = lobnd;
			newXVar.UpperBnd = upbnd;
			return newXVar;
		}
        /// <summary>
        /// Characters that the code page cannot represent are replaced by the encoding's fallback,
        /// so two different names can produce the same bytes.
        /// </summary>
        public int MakeAddVariable(String vname)
        {
            byte []vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
			return XLPManager.MakeAddVariable (this.xlpBldrPtr, vnameBA);
        }

        public int MakeAddVariableNew (String vname)
        {
            byte[] vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
            return XLPManager.MakeAddVariableNew (this.xlpBldrPtr, vnameBA);
        }

        /// <summary>
        /// Wraps whatever pointer native code produced, even IntPtr.Zero, and the status in res is
        /// not checked. FindVariableObject, by contrast, returns null for a zero pointer.
        /// </summary>
        public XLPVariable MakeAddReturnVariable(String vname)
        {
            byte []vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
			IntPtr ptr;
			int res = XLPManager.MakeAddReturnVariable (this.xlpBldrPtr, vnameBA, out ptr);
			return new XLPVariable (ptr, vname);
        }

        public XLPVariable MakeAddReturnVariableNew (String vname)
        {
            byte[] vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
            IntPtr ptr;
            int res = XLPManager.MakeAddReturnVariableNew (this.xlpBldrPtr, vnameBA, out ptr);
            return new XLPVariable (ptr, vname);
        }

        /// <summary>
        /// varType and the three doubles are forwarded unchecked. The int result is the native
        /// status.
        /// </summary>
        public int MakeAddVarTypeNew(String vname, double initval, double loBnd, double upBnd, int varType)
        {
            byte[] vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
            return XLPManager.MakeAddVarTypeNew (this.xlpBldrPtr, vnameBA, initval, loBnd, upBnd, varType);
        }

        public int MakeAddVarNew(String vname, double initval, double loBnd, double upBnd)
        {
            byte[] vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
            return XLPManager.MakeAddVarNew (this.xlpBldrPtr, vnameBA, initval, loBnd, upBnd);
        }

		/// <summary>
		/// Uses the native MakeAddReturnEquationNew entry, while GetXLPEquation uses
		/// MakeAddReturnEquation. Neither checks the returned pointer.
		/// </summary>
		public XLPEquation NewXLPEquation (string ename)
		{
			return this.MakeAddReturnEquationNew (ename);
		}

		public XLPEquation GetXLPEquation (string ename)
		{
			return this.MakeAddReturnEquation (ename);
		}

        public int MakeAddEquation(String ename)
        {
            byte []enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			return XLPManager.MakeAddEquation (this.xlpBldrPtr, enameBA);
        }

        public int MakeAddEquationNew(String ename)
        {
            byte[] enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
            return XLPManager.MakeAddEquationNew (this.xlpBldrPtr, enameBA);
        }

        /// <summary>
        /// The native status is dropped entirely. The returned XLPEquation keeps ename as passed,
        /// not a name read back from native code.
        /// </summary>
        public XLPEquation MakeAddReturnEquation (String ename)
        {
            byte []enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			IntPtr ptr;
			XLPManager.MakeAddReturnEquation (this.xlpBldrPtr, enameBA, out ptr);
			return new XLPEquation (ptr, ename);
        }

        public XLPEquation MakeAddReturnEquationNew (String ename)
        {
            byte[] enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
            IntPtr ptr;
            XLPManager.MakeAddReturnEquationNew (this.xlpBldrPtr, enameBA, out ptr);
            return new XLPEquation (ptr, ename);
        }

        /// <summary>
        /// rhsMin and rhsMax go straight to native code; this method does not check that rhsMin is
        /// at most rhsMax.
        /// </summary>
        public int MakeAddEqn(String ename, double rhsMin, double rhsMax)
        {
            byte []enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			return XLPManager.MakeAddEqn (this.xlpBldrPtr, enameBA, rhsMin, rhsMax);
        }

        public int MakeAddEqnNew(String ename, double rhsMin, double rhsMax)
        {
            byte []enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			return XLPManager.MakeAddEqnNew (this.xlpBldrPtr, enameBA, rhsMin, rhsMax);
        }

		/// <summary>
		/// Name-based overload: both names are encoded and resolved by native code. The overload
		/// below passes the handles of existing wrappers instead, so its pEqn and pVar must not be
		/// null.
		/// </summary>
		public XLPNonZero NewXLPLinearNonZero (string ename, string vname, double coeff)
		{
			byte []vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
			byte []enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			IntPtr ptr;
			XLPManager.MakeAddReturnLinearNonZero (this.xlpBldrPtr, enameBA, vnameBA, coeff, out ptr);
			return new XLPNonZero (ptr);
		}
		public XLPNonZero NewXLPLinearNonZero (XLPEquation pEqn, XLPVariable pVar, double coeff)
		{
			IntPtr retPtr;
			XLPManager.MakeAddReturnLinearNonZeroNew (this.xlpBldrPtr, pEqn.Ptr, pVar.Ptr, coeff, out retPtr);
			return new XLPNonZero (retPtr);
		}

        public int MakeAddLinearNonZero(String ename, String vname, double coeff)
        {
            byte []vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
            byte []enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			return XLPManager.MakeAddLinearNonZero (this.xlpBldrPtr, enameBA, vnameBA, coeff);
        }

        /// <summary>
        /// Same native call as the name-based NewXLPLinearNonZero. The returned wrapper is built
        /// without a null check.
        /// </summary>
        public XLPNonZero MakeAddReturnLinearNonZero (String ename, String vname, double coeff)
        {
            byte []vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
            byte []enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			IntPtr ptr;
			XLPManager.MakeAddReturnLinearNonZero (this.xlpBldrPtr, enameBA, vnameBA, coeff, out ptr);
			return new XLPNonZero (ptr);
        }

		public XLPNonZero MakeAddReturnLinearNonZeroNew (XLPEquation pEqn, XLPVariable pVar, double coeff)
		{
			IntPtr retPtr;
			XLPManager.MakeAddReturnLinearNonZeroNew (this.xlpBldrPtr, pEqn.Ptr, pVar.Ptr, coeff, out retPtr);
			return new XLPNonZero (retPtr);
		}
		/// <summary>
		/// Works on existing handles and returns void, so any native status is lost.
		/// </summary>
		public void SetLinearNonZeroEntry (XLPEquation pEqn, XLPVariable pVar, double coeff)
		{
			XLPManager.SetLinearNonZeroEntry (this.xlpBldrPtr, pEqn.Ptr, pVar.Ptr, coeff);
		}

		/// <summary>
		/// On success, returns 0 and the found code. On any nonzero native status, returns that
		/// status and sets nlTypeCode to -1, so a caller can test either value.
		/// </summary>
		public int FindNonLinearityCode (String nlrName, out short nlTypeCode)
		{
			short nlCode;
			int res = XLPManager.FindNonLinearityCode (this.xlpBldrPtr, nlrName, out nlCode);
			if (res == 0)
			{
				nlTypeCode = nlCode;
				return 0;
			}
			else
			{
				nlTypeCode = -1;
				return res;
			}
		}
		/// <summary>
		/// nlrName goes as a .NET string and ename as encoded bytes. AddBilinearTerm shows the full
		/// sequence for a nonlinearity: create it, attach its variables, then commit it with
		/// AddNonLinearity.
		/// </summary>
		public XLPNonlinearity MakeNonLinearityByName (String nlrName, string ename, double nlcoeff)
		{
			byte []enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			IntPtr ptr;
			XLPManager.MakeNonLinearityByName (this.xlpBldrPtr, nlrName, enameBA, nlcoeff, out ptr);
			return new XLPNonlinearity (ptr);
		}

		public XLPNonlinearity MakeNonLinearityByCode (short nlTypeCode, string ename, double nlcoeff)
		{
			byte []enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			IntPtr ptr;
			XLPManager.MakeNonLinearityByCode (this.xlpBldrPtr, nlTypeCode, enameBA, nlcoeff, out ptr);
			return new XLPNonlinearity (ptr);
		}

		/// <summary>
		/// Takes a type code, for example from FindNonLinearityCode or XLPConstants, plus an
		/// equation handle, so no name is encoded on this path.
		/// </summary>
		public XLPNonlinearity MakeNonLinearityFast (short nlTypeCode, XLPEquation pEqn, double nlcoeff)
		{
			IntPtr ptr;
			XLPManager.MakeNonLinearityFast (this.xlpBldrPtr, nlTypeCode, pEqn.Ptr, nlcoeff, out ptr);
			return new XLPNonlinearity (ptr);
		}

		public XLPNonlinearity MakeNonLinearityLog (XLPEquation pEqn, double nlcoeff, 
			double naddconstant, double nextthresh)
		{
			IntPtr ptr;
			XLPManager.MakeNonLinearityLog (this.xlpBldrPtr, pEqn.Ptr, nlcoeff, naddconstant, nextthresh, out ptr);
			return new XLPNonlinearity (ptr);
		}
		public XLPNonlinearity MakeNonLinearityExp (XLPEquation pEqn, double nlcoeff, 
			double naddconstant)
		{
			IntPtr ptr;
			XLPManager.MakeNonLinearityExp (this.xlpBldrPtr, pEqn.Ptr, nlcoeff, naddconstant, out ptr);
			return new XLPNonlinearity (ptr);
		}
		public XLPNonlinearity MakeNonLinearityEI (XLPEquation pEqn, double nlcoeff, double naddconstant)
		{
			IntPtr ptr;
			XLPManager.MakeNonLinearityEI (this.xlpBldrPtr, pEqn.Ptr, nlcoeff, naddconstant, out ptr);
			return new XLPNonlinearity (ptr);
		}
		/// <summary>
		/// n and the two arrays are forwarded as given. The caller keeps n consistent with the
		/// array lengths, because only n tells native code how many entries there are.
		/// </summary>
		public XLPNonlinearity MakeNonLinearityTPercent (XLPEquation pEqn, int iunits, 
			int n, double percent, double[] evapT, int[] evapNumbers)
		{
			IntPtr ptr;
			XLPManager.MakeNonLinearityTPercent (this.xlpBldrPtr, pEqn.Ptr, 
				iunits, n, percent, evapT, evapNumbers, out ptr);
			return new XLPNonlinearity (ptr);
		}

		public XLPNonlinearity MakeNonLinearityFloatingTankQualityBalance (XLPEquation pEqn)
		{
			IntPtr ptr;
			XLPManager.MakeNonLinearityFLTQB (this.xlpBldrPtr, pEqn.Ptr, out ptr);
			return new XLPNonlinearity (ptr);
		}

		public XLPNonlinearity MakeNonLinearityPow (XLPEquation pEqn, double nlcoeff,
			double npowconstant)
		{
			IntPtr ptr;
			XLPManager.MakeNonLinearityPow (this.xlpBldrPtr, pEqn.Ptr, nlcoeff, npowconstant, out ptr);
			return new XLPNonlinearity (ptr);
		}
		public XLPNonlinearity MakeNonLinearityXPow (XLPEquation pEqn, double nlcoeff, 
			double npowconstant, double naddconstant)
		{
			IntPtr ptr;
			XLPManager.MakeNonLinearityXPow (this.xlpBldrPtr, pEqn.Ptr, nlcoeff, npowconstant, 
				naddconstant, out ptr);
			return new XLPNonlinearity (ptr);
		}

		/// <summary>
		/// Nothing here checks that denomCoeffs and numCoeffs are as long as the two counts that
		/// accompany them.
		/// </summary>
		public XLPNonlinearity MakeNonLinearityDivision (XLPEquation pEqn, int numberOfDenomVariables, 
			int numberOfNumeratorVariables, double leadCoeff, double[] denomCoeffs, double[] numCoeffs)
		{
			IntPtr ptr;
			XLPManager.MakeNonLinearityDivision (this.xlpBldrPtr, pEqn.Ptr, numberOfDenomVariables, 
				numberOfNumeratorVariables, leadCoeff, denomCoeffs, numCoeffs, out ptr);
			return new XLPNonlinearity (ptr);
		}
		public XLPNonlinearity MakeNonLinearityEvap (XLPEquation pEqn, double tSpec, int evapN)
		{
			IntPtr ptr;
			XLPManager.MakeNonLinearityEvapGDOT (this.xlpBldrPtr, pEqn.Ptr, tSpec, evapN, out ptr);
			return new XLPNonlinearity (ptr);
		}

		/// <summary>
		/// outputName and nOutputIndex are forwarded to native code as given. SetSCDControl below
		/// hands a separate control pointer to the same builder.
		/// </summary>
		public XLPNonlinearity MakeNonLinearityFastSCD (string outputName, 
			short nOutputIndex, XLPEquation pEqn, double nlcoeff)
		{
			IntPtr ptr;
			XLPManager.MakeNonLinearityFastSCD (this.xlpBldrPtr, outputName, 
				nOutputIndex, pEqn.Ptr, nlcoeff, out ptr);
			return new XLPNonlinearity (ptr);
		}

		public void SetSCDControl(IntPtr scdControlPtr)
		{
			XLPManager.SetSCDControl(this.xlpBldrPtr, scdControlPtr);
		}

		public XLPNonlinearity MakeNonLinearityFastBML (string corrName, 
			short nOutPropIndex, XLPEquation pEqn, double nlcoeff)
		{
			IntPtr ptr;
			XLPManager.MakeNonLinearityFastBML (this.xlpBldrPtr, corrName, 
				nOutPropIndex, pEqn.Ptr, nlcoeff, out ptr);
			return new XLPNonlinearity (ptr);
		}
		public XLPNonlinearity MakeNonLinearityFastWRAP (string corrName, 
			short nOutPropIndex, XLPEquation pEqn, double nlcoeff)
		{
			IntPtr ptr;
			XLPManager.MakeNonLinearityFastWRAP (this.xlpBldrPtr, corrName, 
				nOutPropIndex, pEqn.Ptr, nlcoeff, out ptr);
			return new XLPNonlinearity (ptr);
		}

		public XLPNonlinearity MakeNonLinearityFastNLE (string equationName, string equationText,
			XLPEquation pEqn, double nlCoeff)
		{
			IntPtr ptr;
			// Removes every whitespace character, so "a * b + 2" becomes "a*b+2" before the text
			// is marshaled as ANSI.
			string strippedExpression = System.Text.RegularExpressions.Regex.Replace (equationText, @"\s", "");
			XLPManager.MakeNonLinearityFastNLE (this.xlpBldrPtr, equationName, 
				strippedExpression, pEqn.Ptr, nlCoeff, out ptr);
			return new XLPNonlinearity (ptr);
		}

		/// <summary>
		/// Builds a product nonlinearity in this order: create it on pEqn with xlp_NL_TYPE_PROD and
		/// nlcoeff, attach both variables, then commit it with AddNonLinearity. None of the status
		/// codes is checked.
		/// </summary>
		public void AddBilinearTerm (XLPEquation pEqn, XLPVariable pVar, XLPVariable pVar2, double nlcoeff)
		{
			XLPNonlinearity pNlr = this.MakeNonLinearityFast (XLPConstants.xlp_NL_TYPE_PROD, pEqn, nlcoeff);
			this.AddNonLinearityVariable (pNlr, pVar);
			this.AddNonLinearityVariable (pNlr, pVar2);
			this.AddNonLinearity (pNlr);
		}
		/// <summary>
		/// Same sequence as AddBilinearTerm, with a third variable attached before the commit.
		/// </summary>
		public void AddTrilinearTerm (XLPEquation pEqn, XLPVariable pVar, XLPVariable pVar2, XLPVariable pVar3, 
			double nlcoeff)
		{
			XLPNonlinearity pNlr = this.MakeNonLinearityFast (XLPConstants.xlp_NL_TYPE_PROD, pEqn, nlcoeff);
			this.AddNonLinearityVariable (pNlr, pVar);
			this.AddNonLinearityVariable (pNlr, pVar2);
			this.AddNonLinearityVariable (pNlr, pVar3);
			this.AddNonLinearity (pNlr);
		}

		/// <summary>
		/// Attaches a variable by encoded name rather than by handle. The native status is
		/// returned.
		/// </summary>
		public int AddNonLinearityVariableByName (XLPNonlinearity pNlr, string vname)
		{
			byte []vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
			return XLPManager.AddNonLinearityVariableByName (this.xlpBldrPtr, 
				pNlr.Ptr, vnameBA); 
		}
		public int AddNonLinearityVariable (XLPNonlinearity pNlr, XLPVariable pVar)
		{
			return XLPManager.AddNonLinearityVariable (this.xlpBldrPtr, pNlr.Ptr, pVar.Ptr); 
		}
		public int AddNonLinearityValue (XLPNonlinearity pNlr, double value)
		{
			return XLPManager.AddNonLinearityValue (this.xlpBldrPtr, pNlr.Ptr, value); 
		}
		public int AddNonLinearity (XLPNonlinearity pNlr)
		{
			return XLPManager.AddNonLinearity (this.xlpBldrPtr, pNlr.Ptr); 
		}
		/// <summary>
		/// The block does the native work itself; this method only hands it the builder handle.
		/// </summary>
		public void AddNonLinearBlock(XLPNonLinearBlock pNLBlk)
		{
			pNLBlk.AddNonLinearBlock (this.xlpBldrPtr);
		}
		/// <summary>
		/// Returns null when native lookup leaves the pointer zero. The status code is not checked,
		/// so null is the only failure signal. The wrapper keeps vname exactly as passed.
		/// </summary>
		public XLPVariable FindVariableObject(string vname)
		{
			byte[] vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
			IntPtr ptr;
			XLPManager.FindVariableObject (this.xlpBldrPtr, vnameBA, out ptr);
			if (ptr == System.IntPtr.Zero)
				return null;
			return new XLPVariable (ptr, vname);
		}
		public XLPEquation FindEquationObject(string ename)
		{
			byte[] enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			IntPtr ptr;
			XLPManager.FindEquationObject (this.xlpBldrPtr, enameBA, out ptr);
			if (ptr == System.IntPtr.Zero)
				return null;
			return new XLPEquation (ptr, ename);
		}
		/// <summary>
		/// Looks up the entry at the pair (pEqn, pVar) by handles. Returns null when native code
		/// gives back a zero pointer.
		/// </summary>
		public XLPNonZero FindNonZeroObject(XLPEquation pEqn, XLPVariable pVar)
		{
			IntPtr ptr;
			XLPManager.FindNonZeroObject (this.xlpBldrPtr, pEqn.Ptr, pVar.Ptr, out ptr);
			if (ptr == System.IntPtr.Zero)
				return null;
			return new XLPNonZero (ptr);
		}

		/// <summary>
		/// Returns null on a zero pointer. Variables are attached with
		/// AddSpecialOrderedSetVariable, and the set is handed to AddSpecialOrderedSet; sosType is
		/// forwarded unchecked.
		/// </summary>
		public XLPSpOrdSet MakeSpecialOrderedSet(String spordsetname, short sosType)
		{
			IntPtr ptr;
			XLPManager.MakeSpecialOrderedSet (this.xlpBldrPtr, spordsetname, sosType, out ptr);
			if (ptr == System.IntPtr.Zero)
				return null;
			return new XLPSpOrdSet (ptr, spordsetname);
		}
		public int AddSpecialOrderedSetVariable(XLPSpOrdSet spOrdSet, XLPVariable pVar)
		{
			return XLPManager.AddSpecialOrderedSetVariable (this.xlpBldrPtr, spOrdSet.Ptr, pVar.Ptr); 
		}
		public int AddSpecialOrderedSet(XLPSpOrdSet pSOS)
		{
			return XLPManager.AddSpecialOrderedSet (this.xlpBldrPtr, pSOS.Ptr); 
		}

		public XLPSpOrdSet FindSpecialOrderedSet(string spordsetname)
		{
			IntPtr ptr;
			XLPManager.FindSpecialOrderedSet (this.xlpBldrPtr, spordsetname, out ptr);
			if (ptr == System.IntPtr.Zero)
				return null;
			return new XLPSpOrdSet (ptr, spordsetname);
		}

		/// <summary>
		/// The by-name and by-handle versions of elimination differ only in how the target is
		/// identified. Both return the native status.
		/// </summary>
		public int EliminateVariableByName (string vname)
		{
			byte[] vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
			return XLPManager.EliminateVariableByName (this.xlpBldrPtr, vnameBA);
		}
		public int EliminateVariable (XLPVariable pVar)
		{
			return XLPManager.EliminateVariable (this.xlpBldrPtr, pVar.Ptr);
		}
		public int EliminateEquationByName (string ename)
		{
			byte[] enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			return XLPManager.EliminateEquationByName (this.xlpBldrPtr, enameBA);
		}
		public int EliminateEquation (XLPEquation pEqn)
		{
			return XLPManager.EliminateEquation (this.xlpBldrPtr, pEqn.Ptr);
		}

		public int RemoveNonZeroByNames (string ename, string vname)
		{
			byte[] vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
			byte[] enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			return XLPManager.RemoveNonZeroByNames (this.xlpBldrPtr, enameBA, vnameBA);
		}
		public int RemoveNonZero (XLPNonZero pNZ)
		{
			return XLPManager.RemoveNonZero (this.xlpBldrPtr, pNZ.Ptr);
		}
		/// <summary>
		/// The Trash calls pair with EmptyNonZeroTrash and EmptyNonLinearityTrash. Those take no
		/// item and act on the builder as a whole.
		/// </summary>
		public int TrashNonZeroByNames (string ename, string vname)
		{
			byte[] vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
			byte[] enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			return XLPManager.TrashNonZeroByNames (this.xlpBldrPtr, enameBA, vnameBA);
		}
		public int TrashNonZero (XLPNonZero pNZ)
		{
			return XLPManager.TrashNonZero (this.xlpBldrPtr, pNZ.Ptr);
		}
		public int EmptyNonZeroTrash ()
		{
			return XLPManager.EmptyNonZeroTrash (this.xlpBldrPtr); 
		}
		public int TrashNonLinearity (XLPNonlinearity pNlr)
		{
			return XLPManager.TrashNonLinearity (this.xlpBldrPtr, pNlr.Ptr); 
		}
		public int EmptyNonLinearityTrash ()
		{
			return XLPManager.EmptyNonLinearityTrash (this.xlpBldrPtr); 
		}

		/// <summary>
		/// The native status is returned unchanged.
		/// </summary>
		public int WriteXLPSummary (string rptName)
		{
			return XLPManager.WriteXLPSummary (this.xlpMgrPtr, rptName);
		}
		public int WriteXLPFile(String xlpName)
		{
			return XLPManager.WriteXLPFile (this.xlpMgrPtr, xlpName);
		}
		public int WriteXMPSFile(String xmpsName)
		{
			return XLPManager.WriteXMPSFile (this.xlpMgrPtr, xmpsName);
		}
		public int CreateXLPStream()
		{
			return XLPManager.CreateXLPStream (this.xlpMgrPtr);
		}
		/// <summary>
		/// The builder handle is fetched again after the restore, so later builder calls use the
		/// handle the manager now reports. Without this step xlpBldrPtr would keep its earlier
		/// value. AppendFromXLPFile does not fetch it again.
		/// </summary>
		public int RestoreFromXLPFile(string xlpName)
		{
			int res = XLPManager.RestoreFromXLPFile (this.xlpMgrPtr, xlpName);
			this.GetXLPBuilder();
			return res;
		}

		public int AppendFromXLPFile(string xlpName)
		{
			return XLPManager.AppendFromXLPFile (this.xlpMgrPtr, xlpName);
		}

		/// <summary>
		/// xlpSrc.Ptr is read at call time, so after xlpSrc.DestroyXLP this passes IntPtr.Zero as
		/// the source. strPostTag and strPreTag are forwarded as given.
		/// </summary>
		public int AppendFromXLP (XLPManager xlpSrc, string strPostTag, string strPreTag)
        {
			return XLPManager.AppendFromXLP (this.xlpMgrPtr, xlpSrc.Ptr, strPostTag, strPreTag);
        }

		public int CopyFromXLP (XLPManager xlpSrc)
        {
			return XLPManager.CopyFromXLP (this.xlpMgrPtr, xlpSrc.Ptr);
        }

		/// <summary>
		/// These three model-level operations return void, and the native status is discarded.
		/// </summary>
		public void LinearizeGeneralNonlinear ()
		{
			XLPManager.LinearizeGeneralNonlinear (this.xlpMgrPtr);
		}
		public void ProcessFullCollection()
		{
			XLPManager.ProcessFullCollection (this.xlpMgrPtr);
		}
		public void ReIndexConnectionEqn()
		{
			XLPManager.ReIndexConnectionEqn (this.xlpMgrPtr);
		}

		/// <summary>
		/// Returns null on a zero pointer. The wrapper stores collectionName, which
		/// RemoveNamedVarCollection(XLPVarCollection) later passes to remove the collection by
		/// name.
		/// </summary>
		public XLPVarCollection NewNamedVarCollection  (string collectionName)
		{
			IntPtr ptr;
			XLPManager.MakeAddReturnNamedVarCollection (this.xlpMgrPtr, collectionName, out ptr);
			if (ptr == System.IntPtr.Zero)
				return null;
			return new XLPVarCollection (ptr, collectionName);
		}
		public int AddVariableToNamedVarCollection (XLPVarCollection pVarColl, XLPVariable pVar)
		{
			return XLPManager.AddVariableToNamedVarCollection (this.xlpMgrPtr, pVarColl.Ptr, pVar.Ptr);
		}
		/// <summary>
		/// The collection is identified by a .NET string, while the variable name is sent as
		/// encoded bytes.
		/// </summary>
		public int AddVariableByNameToNamedVarCollection (string collectionName, string vname)
		{
			byte[] vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
			return XLPManager.AddVarByNameToNamedVarCollection (this.xlpMgrPtr, collectionName, vnameBA);
		}
		public int RemoveNamedVarCollection (string collectionName)
		{
			return XLPManager.RemoveNamedVarCollection (this.xlpMgrPtr, collectionName);
		}
		public int RemoveNamedVarCollection (XLPVarCollection pVarColl)
		{
			return this.RemoveNamedVarCollection (pVarColl.Name);
		}
		public XLPVarCollection FindNamedVarCollection (string  collectionName)
		{
			IntPtr ptr;
			XLPManager.FindNamedVarCollection (this.xlpMgrPtr, collectionName, out ptr);
			if (ptr == System.IntPtr.Zero)
				return null;
			return new XLPVarCollection (ptr, collectionName);
		}
		/// <summary>
		/// The whole-model collection wrappers are given an empty name, unlike named collections.
		/// </summary>
		public XLPVarCollection GetVariableCollectionIntf ()
		{
			IntPtr ptr;
			XLPManager.GetVariableCollectionIntf (this.xlpMgrPtr, out ptr);
			if (ptr == System.IntPtr.Zero)
				return null;
			return new XLPVarCollection (ptr, "");
		}
		public XLPEqnCollection GetEquationCollectionIntf ()
		{
			IntPtr ptr;
			XLPManager.GetEquationCollectionIntf (this.xlpMgrPtr, out ptr);
			if (ptr == System.IntPtr.Zero)
				return null;
			return new XLPEqnCollection (ptr, "");
		}
		public XLPMatrix GetMatrixIntf ()
		{
			IntPtr ptr;
			XLPManager.GetMatrixIntf (this.xlpMgrPtr, out ptr);
			if (ptr == System.IntPtr.Zero)
				return null;
			return new XLPMatrix (ptr);
		}
		public XLPNonLinearModel GetNonLinearModelIntf ()
		{
			IntPtr ptr;
			XLPManager.GetNonLinearModelIntf (this.xlpMgrPtr, out ptr);
			if (ptr == System.IntPtr.Zero)
				return null;
			return new XLPNonLinearModel (ptr);
		}

		/// <summary>
		/// Paths and names are passed as .NET strings, and nTrace is forwarded unchanged. The
		/// native status is returned.
		/// </summary>
		public int CompareXLPtoBasis (string fullModelPath, string diffLogName, int nTrace)
        {
			return XLPManager.CompareXLPtoBasis (this.xlpMgrPtr, fullModelPath, diffLogName, nTrace);
        }

		public int CheckDuplicateNames (string strPath, string fileName)
        {
			return XLPManager.CheckDuplicateNames (this.xlpMgrPtr, strPath, fileName);
        }
		public int AddSoftBounds ()
        {
			return XLPManager.AddSoftBounds (this.xlpMgrPtr);
        }


		/// <summary>
		/// Both names are encoded, and the native double is returned directly with no status code.
		/// </summary>
		public double EvaluateInitial (string ename, string vname)
		{
			byte[] vnameBA = Encoding.GetEncoding(this.codepage).GetBytes(vname + "\0");
			byte[] enameBA = Encoding.GetEncoding(this.codepage).GetBytes(ename + "\0");
			return XLPManager.EvaluateInitial (this.xlpMgrPtr, enameBA, vnameBA);
		}

		/// <summary>
		/// Reads a solution file at fullModelPath + fileName, a plain concatenation, so
		/// fullModelPath must end with its own separator. Sets Value on matching variables of this
		/// model and, if scdXLP is given, of that model too, clamping to bounds and adding warning
		/// strings to messages. Returns false only when the file does not exist. A parse error
		/// propagates as an exception.
		/// </summary>
		public bool LoadSolutionFile (string fullModelPath, string fileName, 
			XLPManager scdXLP, ArrayList messages)
		{
			CultureInfo savedCulture = Thread.CurrentThread.CurrentCulture;
			try
			{
				CultureInfo newlocale = new CultureInfo ("en-US");
				Thread.CurrentThread.CurrentCulture = newlocale;
				int posind;
				double varVal;
				// A value outside a bound is reported only if it is more than editTol beyond the
				// bound and also more than editTol relative to 1 + |value|.
				double editTol = .00001;
				string FPname;
				string inLine, colName;
				String errMessage;
				// Set once any column name starts with INVT. While it stays false, INVT values are
				// adjusted from IEXC and IDEF values after reading.
				bool invtInFile = false;
            

				FPname = fullModelPath + fileName;
				XLPVariable pVar;
				ArrayList invtList = new ArrayList();

				if (System.IO.File.Exists (FPname)) 
				{
					// Decodes the file with Encoding.Default, unlike FixSolution, which uses
					// File.OpenText.
					using (System.IO.StreamReader sr = new System.IO.StreamReader (FPname, System.Text.Encoding.Default)) 
					{
						// The first line is read and discarded, so parsing starts on the second
						// line.
						inLine = sr.ReadLine();
						inLine = sr.ReadLine();		// read the first line.
			
						// Reading stops at end of file or at the first empty line, so nothing
						// after a blank line is read.
						while (inLine != null && inLine != "")
						{
							// Lines beginning with '*' or '$' are skipped.
							if (inLine[0] != '*' && inLine[0] != '$')
							{
								// Splits at the last space. For "X1     12.5", colName is "X1"
								// after trimming and the value text is "12.5". If there is no
								// space, or the last space is at index 0, the line is skipped.
								posind = inLine.LastIndexOf (' ');
								if (posind > 0)
								{
									colName = inLine.Substring (0, posind).Trim();
									if (invtInFile == false && colName.StartsWith ("INVT"))
										invtInFile = true;
									varVal = Convert.ToDouble (inLine.Substring (posind + 1));
									// Magnitudes below 1e-6 become exactly 0, so 3e-7 reads as
									// 0.0.
									if (System.Math.Abs (varVal) < .000001)
										varVal = 0.0;
						
									pVar = this.FindVariableObject (colName);
									// A column missing from this model but present in scdXLP gets
									// its raw value there, with no clamping or messages. A column
									// found in neither model is ignored.
									if (pVar == null  &&  scdXLP != null) 
									{
										pVar = scdXLP.FindVariableObject (colName);
										if (pVar != null)
											pVar.Value = varVal;
									}
									else if (pVar != null)
									{
										// For a variable of this model, the steps run in this
										// order: set the value, clamp it into [LowerBnd,
										// UpperBnd], check fixed status, apply the 99999.0 and
										// IEXC handling, then copy the value to scdXLP.
										pVar.Value = varVal;
										if (pVar.Value < pVar.LowerBnd)
										{
											// With editTol 1e-5: lower 0 and value -0.00002 give a
											// relative gap near 2e-5, so a message is added. Lower
											// 1000 and value 999.99 give 0.01/1000.99, about
											// 9.99e-6, so no message is added. Both values are
											// clamped.
											if (pVar.Value < pVar.LowerBnd - editTol  &&
												( System.Math.Abs(pVar.Value - pVar.LowerBnd) / 
												(1.0 + System.Math.Abs(pVar.Value)) > editTol))
											{
												errMessage = "Variable " + pVar.Name  + " value " + pVar.Value.ToString("G6") +
																" is below the lower bound of " + pVar.LowerBnd.ToString("G6");
												messages.Add (errMessage);
											}
							
											// The clamp happens whether or not a message was
											// added.
											pVar.Value = pVar.LowerBnd;
										}
										else if (pVar.Value > pVar.UpperBnd)
										{
											if (pVar.Value > pVar.UpperBnd + editTol  &&
												( System.Math.Abs(pVar.Value - pVar.UpperBnd) / 
												(1.0 + System.Math.Abs(pVar.Value)) > editTol))
											{
												errMessage = "Variable " + pVar.Name + " value " + pVar.Value.ToString("G6") + 
																" is above the upper bound of " + pVar.UpperBnd.ToString("G6");
												messages.Add (errMessage);
											}

											pVar.Value = pVar.UpperBnd;
										}

										// Adds a message when the status is xlp_VARSTATUS_FIXED
										// but the bounds differ by more than editTol. The value
										// set above stays as it is.
										if (pVar.Spec == XLPConstants.xlp_VARSTATUS_FIXED && 
											System.Math.Abs (pVar.UpperBnd - pVar.LowerBnd) > editTol)
										{
											errMessage = "Variable " + pVar.Name + " is fixed but the bounds are open " + 
												pVar.UpperBnd.ToString ("G6") +  " and the solution file value " +
												varVal.ToString ("G6")  + " is ignored.";
											messages.Add (errMessage);
										}
							
										// An exact file value of 99999.0 sets Value to 0.0. This
										// runs after clamping, so the result is 0.0 even when 0
										// lies outside the bounds.
										if (varVal == 99999.0)
											pVar.Value = 0.0;

										// IEXC variables are collected only from this model, for
										// the INVT adjustment after the file is read.
										if (colName.StartsWith ("IEXC"))
											invtList.Add (pVar);
					
										// The scdXLP copy repeats the clamping and fixed-status
										// checks with "*** Warning" texts. It starts from the raw
										// varVal, without the 99999.0 reset.
										if (scdXLP != null)
										{
											pVar = scdXLP.FindVariableObject (colName);
											if (pVar != null)
											{
												pVar.Value = varVal;
												if (pVar.Value < pVar.LowerBnd)
												{
													if (pVar.Value < pVar.LowerBnd  - editTol  &&
														( System.Math.Abs(pVar.Value - pVar.LowerBnd) / 
														(1.0 + System.Math.Abs(pVar.Value)) > editTol))
													{
														errMessage = "*** Warning for variable " + pVar.Name + ": Initial value " +
															pVar.Value.ToString("G6") + " is below the lower bound of  " + pVar.LowerBnd.ToString("G6");
														messages.Add (errMessage);
													}
									
													pVar.Value = pVar.LowerBnd;
												}
												else if (pVar.Value > pVar.UpperBnd)
												{
													if (pVar.Value > pVar.UpperBnd + editTol &&
														( System.Math.Abs(pVar.Value - pVar.UpperBnd) / 
														(1.0 + System.Math.Abs(pVar.Value)) > editTol))
													{
														errMessage = "*** Warning for variable " + pVar.Name + ": Initial value " +
															pVar.Value.ToString ("G6") + " is above the upper bound of  " + pVar.UpperBnd.ToString ("G6");
														messages.Add (errMessage);
													}

													pVar.Value = pVar.UpperBnd;
												}

												if (pVar.Spec == XLPConstants.xlp_VARSTATUS_FIXED && 
													System.Math.Abs (pVar.UpperBnd - pVar.LowerBnd) > editTol)
												{
													errMessage = "Variable " + pVar.Name + " is fixed but the bounds are open " + 
														pVar.UpperBnd.ToString ("G6") +  " and the solution file value " +
														varVal.ToString ("G6")  + " is ignored.";
													messages.Add (errMessage);
												}
											}
										}
									}
								}
							}
			
							inLine = sr.ReadLine();
						}
					}
				}
				else
					return false;

				// Runs only when the file had no INVT column and at least one IEXC variable of
				// this model was read.
				if (invtInFile == false  && invtList.Count > 0)
				{
					foreach (XLPVariable pVariable in invtList)
					{
						double invtVal = pVariable.Value;
						// Substring(4) drops the first four characters, so for IEXCTANK1 the
						// partner names are IDEFTANK1 and INVTTANK1.
						string idefName =  "IDEF" + pVariable.Name.Substring (4);
						XLPVariable pIdef =  this.FindVariableObject (idefName);
						double idefVal = 0.0;
						if (pIdef != null)
							idefVal = pIdef.Value;
						string invtName =  "INVT" + pVariable.Name.Substring (4);
						XLPVariable pInvt =  this.FindVariableObject (invtName);
						// Example: IEXCTANK1 = 10, IDEFTANK1 = 3 and INVTTANK1 = 50 give INVTTANK1
						// = 57. A missing IDEF variable counts as 0, and a missing INVT variable
						// is skipped.
						if (pInvt != null)
							pInvt.Value = pInvt.Value + invtVal - idefVal;
					}
				}


			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = savedCulture;
			}

			// Reached after the file is fully read. The culture has already been restored by the
			// finally block.
			return true;
		}

		/// <summary>
		/// Turns each value in a solution file into a band of ±1% around it, applied as bounds on
		/// the matching variable of pXLP, not of this manager. The line rules match
		/// LoadSolutionFile: skip the first line, stop at an empty line, skip '*' and '$' lines.
		/// Returns false only when the file is missing.
		/// </summary>
		public bool FixSolution (XLPManager pXLP, string fullModelPath, string fileName)
		{
			int posind;
			double varVal;
			string FPname;
			string inLine, colName;

			FPname = fullModelPath + fileName;
			if (System.IO.File.Exists (FPname)) 
			{
				using (System.IO.StreamReader sr = System.IO.File.OpenText (FPname))
				{
					inLine = sr.ReadLine();
					inLine = sr.ReadLine();		// read the first line.
			
					while (inLine != null && inLine != "")
					{
						if (inLine[0] != '*' && inLine[0] != '$')
						{
							// Splits at the first space, unlike LoadSolutionFile, and does not
							// trim, so the name must start in column 0. For "X1     12.5", colName
							// is "X1", and the spaces left before the value are accepted by the
							// parse.
							posind = inLine.IndexOf (' ');
							if (posind >= 0)
							{
								colName = inLine.Substring (0, posind);
								// The en-US culture is passed straight to the parse, so the thread
								// culture is not changed here.
								varVal = Convert.ToDouble (inLine.Substring (posind + 1), new CultureInfo ("en-US"));
								if (System.Math.Abs (varVal) < .000001)
									varVal = 0.0;
						
								XLPVariable pVar = pXLP.FindVariableObject (colName);
								if (pVar != null)
								{
									// A value of exactly 99999.0 leaves the bounds untouched.
									if (varVal != 99999.0)
									{	
										// For 200 the band is [198, 202]. For -200 the factors
										// swap so the lower bound stays below the upper, giving
										// [-202, -198]. A zero value, including one zeroed by the
										// 1e-6 rule, gives [0, 0].
										if (varVal >= 0)
										{
											pVar.LowerBnd = 0.99 * varVal;
											pVar.UpperBnd = 1.01 * varVal;
										}
										else
										{
											pVar.LowerBnd = 1.01 * varVal;
											pVar.UpperBnd = 0.99 * varVal;
										}
									}
								}
							}
						}
						inLine = sr.ReadLine();
					}
				}
			}
			else
				return false;
			return true;

		}
		/// <summary>
		/// Sends the Name each equation wrapper carries, encoded with the codepage, rather than
		/// their handles. The bool comes straight from native code.
		/// </summary>
		public bool UpdateEflo (XLPEquation pEqn, XLPEquation pEqnBal)
		{
			byte[] enameBA = Encoding.GetEncoding(this.codepage).GetBytes(pEqn.Name + "\0");
			byte[] ebalnameBA = Encoding.GetEncoding(this.codepage).GetBytes(pEqnBal.Name + "\0");
			return XLPManager.UpdateEflo (this.xlpMgrPtr, enameBA, ebalnameBA);
		}

		public bool WritePenaltyFile (string strFileName)
		{
			return XLPManager.WritePenaltyFile (this.xlpMgrPtr, strFileName);
		}


		/// <summary>
		/// Both block factories hand the builder handle to static Create methods of the block
		/// types.
		/// </summary>
		public XLPNonLinearBlockManifest CreateNonLinearBlockManifest (string blockname)
		{
			return XLPNonLinearBlockManifest.Create (this.xlpBldrPtr, blockname);
		}
		public XLPNonLinearBlock CreateNonLinearBlock (XLPNonLinearBlockManifest nlBlkManifest)
		{
			return XLPNonLinearBlock.Create (this.xlpBldrPtr, nlBlkManifest);
		}

		/// <summary>
		/// The BML wrappers pass the builder handle to native code and return its results
		/// unchanged.
		/// </summary>
		public bool InitializeBML (string szLicense, string szUbmlDll)
		{
			return XLPManager.InitializeBML (this.xlpBldrPtr, szLicense, szUbmlDll);
		}

		public bool CreateBMLIdMap ()
		{
			return XLPManager.CreateBMLIdMap (this.xlpBldrPtr);
		}
		public int GetBMLCorrelationCount ()
		{
			return XLPManager.GetBMLCorrelationCount (this.xlpBldrPtr);
		}

		/// <summary>
		/// Builds a string from at most nLength + 1 bytes, stopping at the first zero byte. Each
		/// byte becomes the char with the same numeric value, without the codepage field.
		/// sByteString must hold nLength + 1 bytes unless a zero byte comes earlier; with nLength
		/// 255 and a 256-byte buffer the scan covers indexes 0 to 255.
		/// </summary>
		public string ConvertByteToString (int nLength, byte[] sByteString)
		{
			StringBuilder sbTemp = new StringBuilder (64);

			for(int nIndex=0; nIndex < nLength+1; nIndex++) 
			{
				char ch = System.Convert.ToChar (sByteString[nIndex]);
				if (ch==0) break;

				sbTemp.Append (ch);
			}

			return sbTemp.ToString();
		}

		/// <summary>
		/// The native call writes the id into correlBA, and the returned pointer is not read. The
		/// id is taken from the buffer.
		/// </summary>
		public string GetBMLCorrelationId (int nCorrId)
		{
			byte []correlBA = new byte [256];
			XLPManager.GetBMLCorrelationId (this.xlpBldrPtr, nCorrId, correlBA);
			return ConvertByteToString (255, correlBA);
		}
		/// <summary>
		/// PtrToStringAnsi copies the native text up to its zero byte and returns null when the
		/// pointer is IntPtr.Zero.
		/// </summary>
		public string GetBMLCorrelationType (int nCorrId)
		{
			return Marshal.PtrToStringAnsi (XLPManager.GetBMLCorrelationType (this.xlpBldrPtr, nCorrId));
		}
		public int GetBMLCorrelationIndex (string szCorrId)
		{
			return XLPManager.GetBMLCorrelationIndex (this.xlpBldrPtr, szCorrId);
		}

		/// <summary>
		/// Returns null when the native call leaves the pointer zero.
		/// </summary>
		public XLPBMLCorrelation MakeAddBMLCorrelationInstance (int nCorrId)
		{
			IntPtr ptr;
			XLPManager.MakeAddBMLCorrelationInstance (this.xlpBldrPtr, nCorrId, out ptr);
			if (ptr == System.IntPtr.Zero)
				return null;
			return new XLPBMLCorrelation (ptr);
		}


		public void UninitializeBML ()
		{
			 XLPManager.UninitializeBML (this.xlpBldrPtr);
		}


        /// <summary>
        /// Scans the whole array and stops at the first zero byte or at its end. Each byte maps to
        /// the char with the same value, so 0x41 gives 'A', without using codepage. Bytes from 0x80
        /// to 0x9F can therefore come out differently than code page 1252 decoding would give.
        /// </summary>
        public String StringGet (byte[] byteStr)
        {
            StringBuilder sb = new StringBuilder (256);
            for (int i = 0; i < byteStr.Length; i++)
            {
                char chr = Convert.ToChar (byteStr[i]);
                if (chr == 0)
                    break;

                sb.Append (chr);
            }
            return sb.ToString ();
        }
    }
}
