/*
 * Wraps objects in the native library xlpxmps.dll so that .NET code can use them. Each class holds
 * an IntPtr handle and forwards its properties and methods through cdecl P/Invoke calls that take
 * that handle as the first argument. A non-linear block manifest is created against a builder
 * handle and configured through its properties. A block is then created from the builder and the
 * manifest, and it keeps the manifest so that it can report its name. Strings go to the native
 * side as marshalled strings. They come back as byte buffers that are decoded up to the first zero
 * byte. XLPDotNetTester drives an XLPManager through one full build, from variables and equations
 * to BML correlations, a summary log and teardown.
 */
using System;
using System.Runtime.InteropServices;

namespace Belnelia.SupplyChain.PIMS.ManagedXLP {

    /// <summary>
    /// Holds a native manifest handle and a cached block name. Every property other than
    /// BlockInstanceName reads and writes the native object directly, so those values live only on
    /// the native side.
    /// </summary>
    public class XLPNonLinearBlockManifest {

        /// <summary>
        /// Native manifest handle, either from CreateNonLinearBlockManifest through Create or
        /// supplied by a caller. It is the first argument of every extern call here and is never
        /// replaced or released by this class.
        /// </summary>
        private IntPtr xlpNLBlkManifestPtr;
        /// <summary>
        /// Managed copy of the block name. It is kept in step with the native name only by the
        /// constructor and the BlockInstanceName setter.
        /// </summary>
        private string instName;
        /// <summary>
        /// One 300-byte receive buffer shared by all string getters of this instance. Each getter
        /// lets its native call overwrite the buffer and decodes it at once, so the result is
        /// whatever that call left before the first zero byte.
        /// </summary>
        byte[] chname;


        #region DLL_Interface_Definitions

        /// <summary>
        /// Native constructor for a manifest tied to the builder handle. The new manifest handle
        /// comes back through the out parameter.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CreateNonLinearBlockManifest(
            System.IntPtr pXLPBldr,
            out System.IntPtr pNLBlkMnfst);


        /// <summary>
        /// No CharSet is given, so the string is marshalled with the default Ansi setting as a
        /// zero-terminated copy that lasts only for the call.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestBlockInstanceNameSet(
                System.IntPtr pMnfst,
                string bname);

        /// <summary>
        /// The byte array is passed as a pointer to its first element, and the native side writes
        /// the name into it. No length goes with it, so the buffer must hold the value plus its
        /// zero terminator.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestBlockInstanceNameGet(
                System.IntPtr pMnfst,
                byte[] bname);

        /// <summary>
        /// The source type crosses as a plain 32-bit integer. No conversion happens in either
        /// direction.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestModelSourceTypeSet(
                System.IntPtr pMnfst,
                Int32 mtype);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestModelSourceTypeGet(
                System.IntPtr pMnfst,
                out Int32 mtype);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestSourceFileSpecSet(
                System.IntPtr pMnfst,
                string srcFileSpec);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestSourceFileSpecGet(
                System.IntPtr pMnfst,
                byte[] srcFileSpec);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestSourceDirSpecSet(
                System.IntPtr pMnfst,
                string srcDirSpec);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestSourceDirSpecGet(
                System.IntPtr pMnfst,
                byte[] srcDirSpec);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestInitScriptSpecSet(
                System.IntPtr pMnfst,
                string initScriptSpec);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestInitScriptSpecGet(
                System.IntPtr pMnfst,
                byte[] initScriptSpec);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestAPPdfFileSpecSet(
                System.IntPtr pMnfst,
                string appdfSpec);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestAPPdfFileSpecGet(
                System.IntPtr pMnfst,
                byte[] appdfSpec);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestAMFModelTypeSet(
                System.IntPtr pMnfst,
                string amfType);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestAMFModelTypeGet(
                System.IntPtr pMnfst,
                byte[] amfType);

        /// <summary>
        /// A bool parameter is marshalled by default as a 4-byte Win32 BOOL, so the native side
        /// receives 0 or 1 in an int-sized slot.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestDelayLoadSet(
                System.IntPtr pMnfst,
                bool delayLoad);

        /// <summary>
        /// The out bool is read back from a 4-byte BOOL. Any nonzero value becomes true.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestDelayLoadGet(
                System.IntPtr pMnfst,
                out bool delayLoad);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestInputOutputMapSet(
                System.IntPtr pMnfst,
                bool inputOutputMap);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestInputOutputMapGet(
                System.IntPtr pMnfst,
                out bool inputOutputMap);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestSolverSet(
                System.IntPtr pMnfst,
                int solverNumber);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestSolverGet(
                System.IntPtr pMnfst,
                out int solverNumber);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestPerioModelTagsSet(
                System.IntPtr pMnfst,
                string strTags);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestPerioModelTagsGet(
                System.IntPtr pMnfst,
                byte[] strTags);

        /// <summary>
        /// Takes only the handle, so it checks whatever state the earlier Set calls left on the
        /// native manifest.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkManifestVerify(
                System.IntPtr pMnfst);

        #endregion DLL_Interface_Definitions

        /// <summary>
        /// Wraps an existing handle and immediately sends blkName to the native manifest, so the
        /// cached name and the native name agree from the start. The buffer is allocated here,
        /// before any getter can use it.
        /// </summary>
        public XLPNonLinearBlockManifest(IntPtr pNLBlkMnfst, string blkName) {
            xlpNLBlkManifestPtr = pNLBlkMnfst;
            instName = blkName;
            chname = new byte[300];
            NLBlkManifestBlockInstanceNameSet(xlpNLBlkManifestPtr, blkName);
        }
        /// <summary>
        /// Raw handle, read by XLPNonLinearBlock.Create when it passes the manifest to
        /// CreateNonLinearBlock.
        /// </summary>
        public IntPtr Ptr {
             get { return xlpNLBlkManifestPtr; }
        }

        /// <summary>
        /// Asks the native builder for a new manifest, then wraps the returned handle with the
        /// name, which the constructor sets natively. retStat stays local, so the caller receives
        /// only the wrapper.
        /// </summary>
        public static XLPNonLinearBlockManifest Create(IntPtr xlpBldr, string blkName) {
            IntPtr pNLBlkMnfst;
            int retStat = CreateNonLinearBlockManifest(xlpBldr, out pNLBlkMnfst);
            return new XLPNonLinearBlockManifest(pNLBlkMnfst, blkName);
        }

        /// <summary>
        /// Decodes a zero-terminated byte buffer one byte per char. For example, bytes {0x41, 0x42,
        /// 0x00, 0x43} give "AB", because the scan stops at the zero and never reaches 0x43.
        /// </summary>
        private string StringGet(byte[] byteStr) {
            System.Text.StringBuilder stmp = new System.Text.StringBuilder(64);
            // The loop ends at the first zero byte or at the end of the array, whichever comes
            // first. A buffer with no zero at all therefore yields all of its bytes as characters.
            for (int i = 0; i < byteStr.Length; i++) {
                // Convert.ToChar on a byte gives the char with the same code, 0 to 255. Multi-byte
                // sequences are not decoded.
                char chr = System.Convert.ToChar(byteStr[i]);
                if (chr == '\0') {
                    break;
                }
                stmp.Append(chr);
            }
            return stmp.ToString();
        }

        /// <summary>
        /// The getter returns the managed copy without calling the native side. The setter updates
        /// the cached field first and then the native manifest.
        /// </summary>
        public string BlockInstanceName {
            get { return instName; }
            set {
                instName = value;
                NLBlkManifestBlockInstanceNameSet(xlpNLBlkManifestPtr, value);
            }
        }

        /// <summary>
        /// Integer source-type code passed through unchanged. This wrapper assigns it no range and
        /// no meaning.
        /// </summary>
        public Int32 ExternalModelSourceType {
            get {
                Int32 mtype;
                NLBlkManifestModelSourceTypeGet(xlpNLBlkManifestPtr, out mtype);
                return mtype;
            }
            set { NLBlkManifestModelSourceTypeSet(xlpNLBlkManifestPtr, value); }
        }

        /// <summary>
        /// Every string property follows one pattern: the native Get fills chname, and StringGet
        /// cuts it at the first zero. The setter sends the string straight to the matching native
        /// Set.
        /// </summary>
        public string ExternalSourceFileSpec {
            get {
                NLBlkManifestSourceFileSpecGet(xlpNLBlkManifestPtr, chname);
                return StringGet(chname);
            }
            set { NLBlkManifestSourceFileSpecSet(xlpNLBlkManifestPtr, value); }
        }

        public string ExternalSourceDirSpec {
            get {
                NLBlkManifestSourceDirSpecGet(xlpNLBlkManifestPtr, chname);
                return StringGet(chname);
            }
            set { NLBlkManifestSourceDirSpecSet(xlpNLBlkManifestPtr, value); }
        }

        public string InitBlockScriptFileSpec {
            get {
                NLBlkManifestInitScriptSpecGet(xlpNLBlkManifestPtr, chname);
                return StringGet(chname);
            }
            set { NLBlkManifestInitScriptSpecSet(xlpNLBlkManifestPtr, value); }
        }

        public string BlockAPPdfFileSpec {
            get {
                NLBlkManifestAPPdfFileSpecGet(xlpNLBlkManifestPtr, chname);
                return StringGet(chname);
            }
            set { NLBlkManifestAPPdfFileSpecSet(xlpNLBlkManifestPtr, value); }
        }

        public string AMFModelType {
            get {
                NLBlkManifestAMFModelTypeGet(xlpNLBlkManifestPtr, chname);
                return StringGet(chname);
            }
            set { NLBlkManifestAMFModelTypeSet(xlpNLBlkManifestPtr, value); }
        }

        /// <summary>
        /// The getter and setter both cross the boundary as a 4-byte BOOL. A value set here is read
        /// back from the native object, not from a managed field.
        /// </summary>
        public bool DelayLoad {
            get {
                bool flag;
                NLBlkManifestDelayLoadGet(xlpNLBlkManifestPtr, out flag);
                return flag;
            }
            set { NLBlkManifestDelayLoadSet(xlpNLBlkManifestPtr, value); }
        }

        public bool InputOutputMap {
            get {
                bool flag;
                NLBlkManifestInputOutputMapGet(xlpNLBlkManifestPtr, out flag);
                return flag;
            }
            set { NLBlkManifestInputOutputMapSet(xlpNLBlkManifestPtr, value); }
        }

        /// <summary>
        /// The solver number is stored and returned by the native manifest as an int. The wrapper
        /// does no checking.
        /// </summary>
        public int SolverNumber {
            get {
                int solvnum;
                NLBlkManifestSolverGet(xlpNLBlkManifestPtr, out solvnum);
                return solvnum;
            }
            set { NLBlkManifestSolverSet(xlpNLBlkManifestPtr, value); }
        }

        /// <summary>
        /// The tag string goes through the same shared buffer as the other string properties, so it
        /// comes back cut at the first zero byte.
        /// </summary>
        public string PeriodModelTags {
            get {
                NLBlkManifestPerioModelTagsGet(xlpNLBlkManifestPtr, chname);
                return StringGet(chname);
            }
            set { NLBlkManifestPerioModelTagsSet(xlpNLBlkManifestPtr, value); }
        }

        /// <summary>
        /// Returns the native verification result unchanged, so its meaning is whatever the native
        /// side defines.
        /// </summary>
        public int VerifyManifest() {
            return NLBlkManifestVerify(xlpNLBlkManifestPtr);
        }


    }

    /// <summary>
    /// Pairs a native block handle with the managed manifest it was built from. The block's name is
    /// always read through that manifest.
    /// </summary>
    public class XLPNonLinearBlock {

        /// <summary>
        /// Native block handle from CreateNonLinearBlock or a caller. The three block operations
        /// below pass it to the native side.
        /// </summary>
        private IntPtr xlpNLBlkPtr;
        /// <summary>
        /// Manifest wrapper kept for BlockName. The block does not copy the name.
        /// </summary>
        private XLPNonLinearBlockManifest xlpNLBlkMnfst;

        #region DLL_Interface_Definitions

        /// <summary>
        /// Builds a native block from the builder and a manifest handle. The new block handle is
        /// returned through the out parameter.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CreateNonLinearBlock(
            System.IntPtr pXLPBldr,
            IntPtr pNLBlkMnfst,
            out System.IntPtr pNLBlk);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkInitializeBlockHost(
            System.IntPtr pNLBlk);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NLBlkConstructBlock(
            System.IntPtr pNLBlk);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AddNonLinearBlock(
            System.IntPtr pXLPBldr,
            System.IntPtr pNLBlk);

        #endregion DLL_Interface_Definitions

        /// <summary>
        /// Stores both references as given. No native call is made here, so the handle must already
        /// identify a created block.
        /// </summary>
        public XLPNonLinearBlock(IntPtr pNLBlk, XLPNonLinearBlockManifest pNLBlkMnfst) {
            xlpNLBlkPtr = pNLBlk;
            xlpNLBlkMnfst = pNLBlkMnfst;
        }

        public IntPtr Ptr {
            get { return xlpNLBlkPtr; }
        }

        /// <summary>
        /// Delegates to the manifest's cached name. Renaming the manifest through BlockInstanceName
        /// therefore changes what this property reports.
        /// </summary>
        public string BlockName {
            get { return xlpNLBlkMnfst.BlockInstanceName; }
        }

        /// <summary>
        /// Passes the manifest's raw handle to the native builder and wraps the resulting block
        /// together with the same manifest object. retStat stays local.
        /// </summary>
        public static XLPNonLinearBlock Create(IntPtr xlpBldr, XLPNonLinearBlockManifest pNLBlkMnfst) {
            IntPtr pNLBlk;
            int retStat = CreateNonLinearBlock(xlpBldr, pNLBlkMnfst.Ptr, out pNLBlk);
            return new XLPNonLinearBlock(pNLBlk, pNLBlkMnfst);
        }

        /// <summary>
        /// Forwards the block handle and returns the native result unchanged. This class enforces
        /// no order among this call, ConstructBlock and AddNonLinearBlock.
        /// </summary>
        public int InitializeBlockHost() {
            return NLBlkInitializeBlockHost(xlpNLBlkPtr);
        }

        /// <summary>
        /// Returns the native result unchanged, so the caller is left to act on it.
        /// </summary>
        public int ConstructBlock() {
            return NLBlkConstructBlock(xlpNLBlkPtr);
        }

        /// <summary>
        /// The two-argument call binds to the static extern overload, not to this one-argument
        /// method, so it passes the builder and this block's handle to the native library. The
        /// native return value is dropped.
        /// </summary>
        public void AddNonLinearBlock(IntPtr xlpBldr) {
            AddNonLinearBlock(xlpBldr, xlpNLBlkPtr);
        }
    }
    
    /// <summary>
    /// Sample driver that builds a small model through XLPManager and exercises the BML correlation
    /// wrapper.
    /// </summary>
    public class XLPDotNetTester {

        public XLPDotNetTester() { }

        /// <summary>
        /// Builds a model named TestMod1. It adds linear variables and equations, a product
        /// nonlinearity, and three BML-backed nonlinearities named EPA, RVPINDEX and RVP. It then
        /// creates matching correlation instances, feeds them inputs, calculates them, and finally
        /// processes, logs and destroys the model.
        /// </summary>
        public void BuildTest1() {
            XLPManager xlpManager = new XLPManager("TestMod1");
            xlpManager.NewXLPVariable("Var1");
            xlpManager.NewXLPVariable("Var2");
            // creates variable "Var3" and sets value, lower bound, and upper bounds
            XLPVariable var3 = xlpManager.NewXLPVariable("Var3");
            // Value and bounds are set through properties of the returned object, after the
            // manager has created it.
            var3.Value = 3.333;
            var3.LowerBnd = 1.0;
            var3.UpperBnd = 5.5;
            // adds new equation "Eqn1" and sets its rhs
            XLPEquation newEqn = xlpManager.NewXLPEquation("Eqn1");
            newEqn.RHS = 1.0;
            // adds new non-zeros to equation "Eqn1"
            xlpManager.NewXLPLinearNonZero(newEqn, var3, 3.1);
            // This overload names the equation and variable by string, while the call above passes
            // the objects themselves. Both add a term to Eqn1.
            xlpManager.NewXLPLinearNonZero("Eqn1", "Var1", 1.1);
            xlpManager.NewXLPLinearNonZero("Eqn1", "Var2", 2.1);

            XLPEquation newEqn2 = xlpManager.NewXLPEquation("Eqn2");
            XLPVariable var4 = xlpManager.NewXLPVariable("Var4");
            XLPVariable var5 = xlpManager.NewXLPVariable("Var5");
            xlpManager.NewXLPLinearNonZero(newEqn2, var3, -1.0);
            // Starts a product nonlinearity on Eqn2 with factor 1.0. Its variables are attached
            // before AddNonLinearity is called, and the BML nonlinearities below are built in the
            // same order.
            XLPNonlinearity nLin1 = xlpManager.MakeNonLinearityFast(XLPConstants.xlp_NL_TYPE_PROD, newEqn2, 1.0);
            xlpManager.AddNonLinearityVariable(nLin1, var4);
            xlpManager.AddNonLinearityVariable(nLin1, var5);
            xlpManager.AddNonLinearity(nLin1);

            // test a find variable
            XLPVariable xlpVar = xlpManager.FindVariableObject("Var5");
            // test a find equation
            XLPEquation eqn2 = xlpManager.FindEquationObject("E2");
            // test a find equation that's not there
            eqn2 = xlpManager.FindEquationObject("NOTHERE");
            // The lookup of NOTHERE is expected to return null, so the equation is created at this
            // point. The two nonzeros that follow then always have an equation to attach to.
            if (eqn2 == null) {
                eqn2 = xlpManager.NewXLPEquation("NOTHERE");
            }
            xlpManager.NewXLPLinearNonZero(eqn2, var3, 300.3);
            xlpManager.NewXLPLinearNonZero(eqn2, var5, -50.3);

            // Each call creates and returns a variable by name. These become inputs and outputs of
            // the three BML nonlinearities.
            XLPVariable QOXuorg = xlpManager.MakeAddReturnVariableNew("QOXYURG");
            XLPVariable QETuorg = xlpManager.MakeAddReturnVariableNew("QETOURG");
            XLPVariable QEHuorg = xlpManager.MakeAddReturnVariableNew("QEHOURG");
            XLPVariable QTMuorg = xlpManager.MakeAddReturnVariableNew("QTMOURG");
            XLPVariable QSLuorg = xlpManager.MakeAddReturnVariableNew("QSULURG");
            // This variable is requested under the name QRVPURG, the same name used for QRVPuorg
            // below.
            XLPVariable QRVuorg = xlpManager.MakeAddReturnVariableNew("QRVPURG"); // node name
            XLPVariable QE20urg = xlpManager.MakeAddReturnVariableNew("QE20URG");
            XLPVariable QE30urg = xlpManager.MakeAddReturnVariableNew("QE30URG");
            XLPVariable QAROuorg = xlpManager.MakeAddReturnVariableNew("QAROURG");
            XLPVariable QOLFuorg = xlpManager.MakeAddReturnVariableNew("QOLFURG");
            XLPVariable QBNZuorg = xlpManager.MakeAddReturnVariableNew("QBNZURG");
            XLPVariable QVOCuorg = xlpManager.MakeAddReturnVariableNew("QVOCURG");
            XLPVariable QRVPuorg = xlpManager.MakeAddReturnVariableNew("QRVPURG");
            XLPVariable QRVIuorg = xlpManager.MakeAddReturnVariableNew("QRVIURG");

            // Three equations, one for each BML correlation: EQ3 for EPA, EQ4 for RVPINDEX and EQ5
            // for RVP.
            XLPEquation EqsEPA = xlpManager.MakeAddReturnEquationNew("EQ3");
            XLPEquation EqsRVPINDEX = xlpManager.MakeAddReturnEquationNew("EQ4");
            XLPEquation EqsRVP = xlpManager.MakeAddReturnEquationNew("EQ5");

            // Each of the three equations receives a linear term of 1 on one variable. It also
            // receives a BML nonlinearity keyed by correlation name and created with arguments 0
            // and -1.
            xlpManager.MakeAddReturnLinearNonZeroNew(EqsEPA, QVOCuorg, 1);
            XLPNonlinearity priptnLinEPA = xlpManager.MakeNonLinearityFastBML("EPA", 0, EqsEPA, -1);
            xlpManager.MakeAddReturnLinearNonZeroNew(EqsRVPINDEX, QRVIuorg, 1);
            XLPNonlinearity priptnLinRVPINDEX = xlpManager.MakeNonLinearityFastBML("RVPINDEX", 0, EqsRVPINDEX, -1);
            xlpManager.MakeAddReturnLinearNonZeroNew(EqsRVP, QRVPuorg, 1);
            XLPNonlinearity priptnLinRVP = xlpManager.MakeNonLinearityFastBML("RVP", 0, EqsRVP, -1);
            // Ten variables are attached as inputs of the EPA nonlinearity, in this order, before
            // it is added.
            xlpManager.AddNonLinearityVariable(priptnLinEPA, QETuorg);
            xlpManager.AddNonLinearityVariable(priptnLinEPA, QEHuorg);
            xlpManager.AddNonLinearityVariable(priptnLinEPA, QTMuorg);
            xlpManager.AddNonLinearityVariable(priptnLinEPA, QSLuorg);
            xlpManager.AddNonLinearityVariable(priptnLinEPA, QRVuorg);
            xlpManager.AddNonLinearityVariable(priptnLinEPA, QE20urg);
            xlpManager.AddNonLinearityVariable(priptnLinEPA, QE30urg);
            xlpManager.AddNonLinearityVariable(priptnLinEPA, QAROuorg);
            xlpManager.AddNonLinearityVariable(priptnLinEPA, QOLFuorg);
            xlpManager.AddNonLinearityVariable(priptnLinEPA, QBNZuorg);

            xlpManager.AddNonLinearity(priptnLinEPA);

            // RVPINDEX takes QRVPuorg as input and sits in EQ4, whose linear term is on QRVIuorg.
            xlpManager.AddNonLinearityVariable(priptnLinRVPINDEX, QRVPuorg); // Reid vapour pressure, 

            xlpManager.AddNonLinearity(priptnLinRVPINDEX);

            // RVP takes QRVIuorg as input and sits in EQ5, whose linear term is on QRVPuorg. These
            // two equations therefore link the same two variables in opposite directions.
            xlpManager.AddNonLinearityVariable(priptnLinRVP, QRVIuorg);            // RVPINDEX of grade, correlation uses it

            xlpManager.AddNonLinearity(priptnLinRVP);

            // lets get an instance of the BML correlation and set inputs and call BMLCalculate
            int index = xlpManager.GetBMLCorrelationIndex("EPA");
            // A correlation instance is made from the index found by name, one for each of the
            // three correlations.
            XLPBMLCorrelation corrEpa = xlpManager.MakeAddBMLCorrelationInstance(index);
            index = xlpManager.GetBMLCorrelationIndex("RVPINDEX");
            XLPBMLCorrelation corrRvpi = xlpManager.MakeAddBMLCorrelationInstance(index);
            index = xlpManager.GetBMLCorrelationIndex("RVP");
            XLPBMLCorrelation corrRvp = xlpManager.MakeAddBMLCorrelationInstance(index);

            // these are the input property arrays for the blending model

            Double[] corrEpaInPropArr = new Double[corrEpa.GetBMLInputPropertyCount()];
            // Indices 0 to 10 are written, so the EPA correlation must report at least 11 input
            // properties. Otherwise this block throws IndexOutOfRangeException.
            corrEpaInPropArr[0] = 0.0000; // methanol
            corrEpaInPropArr[1] = 0.0000; // ethanol
            corrEpaInPropArr[2] = 0.0000; // butanol
            corrEpaInPropArr[3] = 0.0000; // MTBE
            corrEpaInPropArr[4] = 0.0262657; // oxygen
            corrEpaInPropArr[5] = 8.9999;     // C7 Volume percent
            corrEpaInPropArr[6] = 52.794; // E100 Volume percent  
            corrEpaInPropArr[7] = 97.873; // E150 Volume percent 
            corrEpaInPropArr[8] = 25.188; // Aromatics Volume percent 
            corrEpaInPropArr[9] = 8.147868; // C7 Mass percent
            corrEpaInPropArr[10] = 2.0; // C7 Liquid volume fraction 3 = ON
            // The array's own Length is passed, so the native side is told exactly how many
            // doubles it holds.
            corrEpa.SetBMLInputProperties(corrEpaInPropArr.Length, corrEpaInPropArr);

            Double[] corrRvpiInPropArr = new Double[corrRvpi.GetBMLInputPropertyCount()];
            // One input is written, so the RVPINDEX correlation must report at least one input
            // property.
            corrRvpiInPropArr[0] = 30.0; // RVP
            corrRvpi.SetBMLInputProperties(corrRvpiInPropArr.Length, corrRvpiInPropArr);

            Double[] corrRvpInPropArr = new Double[corrRvp.GetBMLInputPropertyCount()];
            // The RVP correlation also needs at least one input property for this write.
            corrRvpInPropArr[0] = 30.0; // RVP
            corrRvp.SetBMLInputProperties(corrRvpInPropArr.Length, corrRvpInPropArr);

            Double value = -1.0;
            // name starts as the id of output property 0. Each GetBMLCoefficientValue call below
            // then overwrites name and value by reference.
            String name = corrEpa.GetBMLOutputPropertyId(0); 
            // Seven rounds follow for coefficients 0 to 6. Each reads a coefficient's id and value
            // and then appends a literal to the EPA nonlinearity: 1.0, then 2.0, then 1.0 five
            // more times.
            corrEpa.GetBMLCoefficientValue(0, ref name, ref value);
            xlpManager.AddNonLinearityValue(priptnLinEPA, 1.0);
            corrEpa.GetBMLCoefficientValue(1, ref name, ref value);
            xlpManager.AddNonLinearityValue(priptnLinEPA, 2.0);
            corrEpa.GetBMLCoefficientValue(2, ref name, ref value);
            xlpManager.AddNonLinearityValue(priptnLinEPA, 1.0);
            corrEpa.GetBMLCoefficientValue(3, ref name, ref value);
            xlpManager.AddNonLinearityValue(priptnLinEPA, 1.0);
            corrEpa.GetBMLCoefficientValue(4, ref name, ref value);
            xlpManager.AddNonLinearityValue(priptnLinEPA, 1.0);
            corrEpa.GetBMLCoefficientValue(5, ref name, ref value);
            xlpManager.AddNonLinearityValue(priptnLinEPA, 1.0);
            corrEpa.GetBMLCoefficientValue(6, ref name, ref value);
            xlpManager.AddNonLinearityValue(priptnLinEPA, 1.0);


            // Each correlation is calculated after its inputs are set and before its outputs are
            // read.
            corrEpa.BMLCalculate();
            Double[] outputsEpa = new Double[corrEpa.GetBMLOutputPropertyCount()];
            // GetBMLOutputPropertyValues allocates its own array of the requested length, so the
            // array created on the line above is used only for its Length.
            outputsEpa = corrEpa.GetBMLOutputPropertyValues(outputsEpa.Length);

            corrRvpi.BMLCalculate();
            Double[] outputsRvpi = new Double[corrRvpi.GetBMLOutputPropertyCount()];
            outputsRvpi = corrRvpi.GetBMLOutputPropertyValues(outputsRvpi.Length);

            corrRvp.BMLCalculate();
            Double[] outputsRvp = new Double[corrRvp.GetBMLOutputPropertyCount()];
            outputsRvp = corrRvp.GetBMLOutputPropertyValues(outputsRvp.Length);

            // Final processing runs after all equations, nonlinearities and values are in place.
            // Then the summary is written to XLPBuildTest1.log.
            xlpManager.ProcessFullCollection();
            xlpManager.WriteXLPSummary("XLPBuildTest1.log");
            // This is the last call. Nothing touches xlpManager or the correlation objects after
            // it.
            xlpManager.DestroyXLP();
        }


    }

    /// <summary>
    /// Thin wrapper over one native BML correlation handle. Counts, ids, values and options are all
    /// read from or written to the native object on each call, and nothing is cached here.
    /// </summary>
    public class XLPBMLCorrelation {


        /// <summary>
        /// Native correlation handle set once by the constructor and passed to every extern call
        /// below.
        /// </summary>
        private IntPtr xlpCorrelationPtr;

        #region DLL_Interface_Definitions

        // ========= BML Correlation interface accessor functions ==============

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetBMLCorrelationType(
            System.IntPtr pCorr);

        /// <summary>
        /// The returned pointer is ignored by the wrapper. The description text is taken from the
        /// buffer argument instead.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr GetBMLCorrelationDesc(
            System.IntPtr pCorr, byte[] sCorrDes);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetBMLCorrelationBlendIndex(
            System.IntPtr pCorr);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetBMLCoefficientCount(
            System.IntPtr pCorr);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetBMLSlackCount(
            System.IntPtr pCorr);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetBMLInputPropertyCount(
            System.IntPtr pCorr);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetBMLOutputPropertyCount(
            System.IntPtr pCorr);

        /// <summary>
        /// Fills the buffer with the id of input property nPropId. The output variant below works
        /// the same way for output properties.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr GetBMLInputPropertyId(
            System.IntPtr pCorr, int nPropId, byte[] sPropertyId);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr GetBMLOutputPropertyId(
            System.IntPtr pCorr, int nPropId, byte[] sPropertyId);

        /// <summary>
        /// The property type comes back through the out parameter.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetBMLOutputPropertyType(
            System.IntPtr pCorr, int nPropId, out int nPropertyType);

        /// <summary>
        /// Writes the coefficient's id into the buffer and its value into dValue. The int result is
        /// passed on by the public wrapper.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetBMLCoefficientValue(
            System.IntPtr pCorr, int nCoefId, byte[] sCoefId, out double dValue);

        /// <summary>
        /// nArrLen tells the native side how many doubles the array holds. The output and
        /// derivative variants below follow the same convention.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetBMLInputPropertyValues(
            System.IntPtr pCorr, int nArrLen, Double[] dInputProperties);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetBMLOutputPropertyValues(
            System.IntPtr pCorr, int nArrLen, Double[] dOutputProperties);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetBMLDerivativeValues(
            System.IntPtr pCorr, int nArrLen, Double[] dDerivatives);

        /// <summary>
        /// Option setters return nothing, so the wrapper cannot report whether an option took
        /// effect.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetBMLDerivativeOption(
            System.IntPtr pCorr, bool bDerivative);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetBMLForwardOption(
            System.IntPtr pCorr, bool bForward);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetBMLMonotoneOption(
            System.IntPtr pCorr, double dMonotone);

        /// <summary>
        /// Sets one coefficient or one input property by index. SetBMLInputProperties below sets
        /// all inputs from an array at once.
        /// </summary>
        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetBMLCoefficient(
            System.IntPtr pCorr, int nCoefId, double dValue);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetBMLInputProperty(
            System.IntPtr pCorr, int nPropId, double dValue);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetBMLInputProperties(
            System.IntPtr pCorr, int nArrLen, Double[] dValuesArray);

        [DllImport("xlpxmps.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int BMLCalculate(
            System.IntPtr pCorr);

        #endregion DLL_Interface_Definitions

        public XLPBMLCorrelation(IntPtr pCorr) {
            xlpCorrelationPtr = pCorr;
        }

        public IntPtr Ptr {
            get { return xlpCorrelationPtr; }
        }

        public int GetBMLCorrelationType() {
            return GetBMLCorrelationType(xlpCorrelationPtr);
        }

        /// <summary>
        /// The buffer is 256 bytes, and ConvertByteToString(255, ...) scans indices 0 to 255, which
        /// is exactly the whole buffer.
        /// </summary>
        public string GetBMLCorrelationDesc() {
            byte[] chname = new byte[256];
            GetBMLCorrelationDesc(xlpCorrelationPtr, chname);
            return this.ConvertByteToString(255, chname);
        }

        public int GetBMLCorrelationBlendIndex() {
            return GetBMLCorrelationBlendIndex(xlpCorrelationPtr);
        }

        public int GetBMLCoefficientCount() {
            return GetBMLCoefficientCount(xlpCorrelationPtr);
        }

        public int GetBMLSlackCount() {
            return GetBMLSlackCount(xlpCorrelationPtr);
        }

        public int GetBMLInputPropertyCount() {
            return GetBMLInputPropertyCount(xlpCorrelationPtr);
        }

        public int GetBMLOutputPropertyCount() {
            return GetBMLOutputPropertyCount(xlpCorrelationPtr);
        }

        /// <summary>
        /// Reads at most nLength + 1 bytes, indices 0 through nLength, and stops early at a zero
        /// byte. For example, with nLength 3 and bytes "ABCDE" with no zero, the result is "ABCD".
        /// The array must be longer than nLength unless a zero appears earlier, or indexing throws.
        /// </summary>
        public string ConvertByteToString(int nLength, byte[] sByteString) {
            System.Text.StringBuilder stmp = new System.Text.StringBuilder(64);
            for (int i = 0; i < nLength + 1; i++) {
                char chr = System.Convert.ToChar(sByteString[i]);
                if (chr == '\0') {
                    break;
                }
                stmp.Append(chr);
            }
            return stmp.ToString();
        }

        /// <summary>
        /// Scans the 256-byte buffer up to xlp_BML_MaxPropertyIdLength + 1 bytes. That constant
        /// therefore has to stay at 255 or below for an id with no zero terminator to be read
        /// without overrunning the buffer.
        /// </summary>
        public string GetBMLInputPropertyId(int nPropId) {
            byte[] chname = new byte[256];
            GetBMLInputPropertyId(xlpCorrelationPtr, nPropId, chname);
            return this.ConvertByteToString(XLPConstants.xlp_BML_MaxPropertyIdLength, chname);
        }

        public string GetBMLOutputPropertyId(int nPropId) {
            byte[] chname = new byte[256];
            GetBMLOutputPropertyId(xlpCorrelationPtr, nPropId, chname);
            return this.ConvertByteToString(XLPConstants.xlp_BML_MaxPropertyIdLength, chname);
        }

        public int GetBMLOutputPropertyType(int nPropId) {
            int nPropertyType;
            GetBMLOutputPropertyType(xlpCorrelationPtr, nPropId, out nPropertyType);
            return nPropertyType;
        }

        /// <summary>
        /// Receives the native out value in a temporary and copies it into the ref parameters
        /// together with the decoded id. The native return value is returned unchanged.
        /// </summary>
        public int GetBMLCoefficientValue(int nCoefId, ref String sCoefId, ref double dValue) {
            double dTmpValue;
            byte[] chname = new byte[256];
            int retStat = GetBMLCoefficientValue(xlpCorrelationPtr, nCoefId, chname, out dTmpValue);
            sCoefId = this.ConvertByteToString(255, chname);
            dValue = dTmpValue;
            return retStat;
        }

        /// <summary>
        /// Allocates an array of nArrLen doubles for the native side to fill. Passing the count
        /// from GetBMLInputPropertyCount keeps the length in line with the correlation.
        /// </summary>
        public Double[] GetBMLInputPropertyValues(int nArrLen) {
            Double[] dInputProperties = new Double[nArrLen];
            GetBMLInputPropertyValues(xlpCorrelationPtr, nArrLen, dInputProperties);
            return dInputProperties;
        }

        /// <summary>
        /// Returns a new array on every call, as BuildTest1 relies on when it replaces its own
        /// array with the result.
        /// </summary>
        public Double[] GetBMLOutputPropertyValues(int nArrLen) {
            Double[] dOutputProperties = new Double[nArrLen];
            GetBMLOutputPropertyValues(xlpCorrelationPtr, nArrLen, dOutputProperties);
            return dOutputProperties;
        }

        public Double[] GetBMLDerivativeValues(int nArrLen) {
            Double[] dDerivatives = new Double[nArrLen];
            GetBMLDerivativeValues(xlpCorrelationPtr, nArrLen, dDerivatives);
            return dDerivatives;
        }

        /// <summary>
        /// Each option method forwards its argument with the handle and returns nothing.
        /// </summary>
        public void SetBMLDerivativeOption(bool bOption) {
            SetBMLDerivativeOption(xlpCorrelationPtr, bOption);
        }

        public void SetBMLForwardOption(bool bOption) {
            SetBMLForwardOption(xlpCorrelationPtr, bOption);
        }

        public void SetBMLMonotoneOption(double dMonotone) {
            SetBMLMonotoneOption(xlpCorrelationPtr, dMonotone);
        }

        public int SetBMLCoefficient(int nCoefId, double dValue) {
            return SetBMLCoefficient(xlpCorrelationPtr, nCoefId, dValue);
        }

        public int SetBMLInputProperty(int nPropId, double dValue) {
            return SetBMLInputProperty(xlpCorrelationPtr, nPropId, dValue);
        }

        /// <summary>
        /// nArrLen is passed separately from the array, so it should equal dValuesArray.Length, as
        /// BuildTest1 does by passing Length.
        /// </summary>
        public int SetBMLInputProperties(int nArrLen, Double[] dValuesArray) {
            return SetBMLInputProperties(xlpCorrelationPtr, nArrLen, dValuesArray);
        }

        /// <summary>
        /// Runs the native calculation on the inputs set so far. Output values read before this
        /// call reflect earlier state.
        /// </summary>
        public int BMLCalculate() {
            return BMLCalculate(xlpCorrelationPtr);
        }
    }
}
