/*
 * Exercises nonlinear block manifests and blocks, the BML correlation catalogue with its two RVP
 * correlations, and the sample-model builder. Each test makes its own XLPManager, so no state
 * carries from one test to another. The manifest is filled in one field at a time, and each stage
 * expects its own failure code. A block reads its manifest when its host is initialized, so later
 * edits to the manifest change the result. Correlations are taken from the manager by catalogue
 * index, given inputs and options, calculated, and then read back.
 */
using System;
using System.IO;
using System.Linq;
using Belnelia.SupplyChain.PIMS.ManagedXLP;
using Xunit;

namespace ManagedXLP.Tests
{
	public class BlocksAndBmlTests
	{
		[Fact]
		public void ManifestVerifiesOnlyWhenEveryCheckPasses()
		{
			XLPManager xlp = new XLPManager("M");
			// GetTempFileName creates a real file, so this path lets the existence check pass
			// later.
			string source = Path.GetTempFileName();
			XLPNonLinearBlockManifest mf = xlp.CreateNonLinearBlockManifest("");
			int noName = mf.VerifyManifest();
			mf.BlockInstanceName = "B1";
			int badType = mf.VerifyManifest();
			mf.ExternalModelSourceType = XLPConstants.xlp_NLBLK_TYPE_ACM;
			int noFile = mf.VerifyManifest();
			mf.ExternalSourceFileSpec = "missing.acmf";
			int missing = mf.VerifyManifest();
			// No name, bad type, no file, missing file and success must give five distinct codes,
			// so each missing piece fails with its own code.
			Assert.Equal(5, new[] { noName, badType, noFile, missing, 0 }.Distinct().Count());
			mf.DelayLoad = true;
			// DelayLoad makes the manifest verify even though missing.acmf still does not exist,
			// so the file check applies only to manifests that load at once.
			Assert.Equal(0, mf.VerifyManifest());
			mf.DelayLoad = false;
			// With DelayLoad off again, the manifest verifies only after it points at the real
			// temp file.
			mf.ExternalSourceDirSpec = Path.GetDirectoryName(source);
			mf.ExternalSourceFileSpec = Path.GetFileName(source);
			Assert.Equal(0, mf.VerifyManifest());
			mf.InitBlockScriptFileSpec = "init.tcl";
			mf.BlockAPPdfFileSpec = "b.appdf";
			mf.AMFModelType = "LP";
			mf.PeriodModelTags = "P1 P2";
			mf.InputOutputMap = true;
			mf.SolverNumber = 3;
			// DelayLoad reads false because it was switched off above, and the source type is
			// compared as an int.
			Assert.Equal(new object[] { "B1", (int)XLPConstants.xlp_NLBLK_TYPE_ACM, Path.GetFileName(source), Path.GetDirectoryName(source), "init.tcl", "b.appdf", "LP", "P1 P2", false, true, 3 },
				new object[] { mf.BlockInstanceName, mf.ExternalModelSourceType, mf.ExternalSourceFileSpec, mf.ExternalSourceDirSpec, mf.InitBlockScriptFileSpec,
					mf.BlockAPPdfFileSpec, mf.AMFModelType, mf.PeriodModelTags, mf.DelayLoad, mf.InputOutputMap, mf.SolverNumber });
			File.Delete(source);
		}

		[Fact]
		public void BlockConstructsOnlyAfterItsHostIsInitialized()
		{
			XLPManager xlp = new XLPManager("M");
			// An empty manifest fails both host initialization and construction.
			XLPNonLinearBlockManifest mf = xlp.CreateNonLinearBlockManifest("REFORMER");
			XLPNonLinearBlock block = xlp.CreateNonLinearBlock(mf);
			Assert.NotEqual(0, block.InitializeBlockHost());
			Assert.NotEqual(0, block.ConstructBlock());
			// The manifest is changed after the block was created, and the next calls pass, so the
			// block uses this same manifest object.
			mf.ExternalModelSourceType = XLPConstants.xlp_NLBLK_TYPE_AMF;
			mf.ExternalSourceFileSpec = "reformer.amf";
			mf.DelayLoad = true;
			Assert.Equal(0, block.InitializeBlockHost());
			Assert.Equal(0, block.ConstructBlock());
			Assert.Equal("REFORMER", block.BlockName);
			xlp.AddNonLinearBlock(block);
			string summary = Path.GetTempFileName();
			xlp.WriteXLPSummary(summary);
			string text = File.ReadAllText(summary);
			File.Delete(summary);
			// Once the block is added, the summary counts it and lists it by its BlockName.
			Assert.Contains("Nonlinear blocks: 1\n  REFORMER", text);
		}

		[Fact]
		public void CatalogueListsTheBuiltInCorrelationsWithoutTheRefusedLicence()
		{
			XLPManager xlp = new XLPManager("M");
			// The licence is refused, but the three built-in correlations are still catalogued.
			Assert.False(xlp.InitializeBML("licence", "ubml.dll"));
			Assert.True(xlp.CreateBMLIdMap());
			Assert.Equal(3, xlp.GetBMLCorrelationCount());
			// Catalogue indices start at 0, so 3 is past the end and gives null.
			Assert.Equal("RVPINDEX", xlp.GetBMLCorrelationId(1));
			Assert.Equal("PROPERTY", xlp.GetBMLCorrelationType(2));
			Assert.Equal(2, xlp.GetBMLCorrelationIndex("RVP"));
			Assert.Equal(-1, xlp.GetBMLCorrelationIndex("NOSUCH"));
			Assert.Null(xlp.MakeAddBMLCorrelationInstance(3));
			XLPBMLCorrelation epa = xlp.MakeAddBMLCorrelationInstance(0);
			Assert.Equal(new[] { 11, 1, 12, 0, 1, 0 }, new[] { epa.GetBMLInputPropertyCount(), epa.GetBMLOutputPropertyCount(),
				epa.GetBMLCoefficientCount(), epa.GetBMLSlackCount(), epa.GetBMLCorrelationType(), epa.GetBMLCorrelationBlendIndex() });
			// Input ids are 0-based, so 10 is the last of the 11 inputs.
			Assert.Equal("C7LVF", epa.GetBMLInputPropertyId(10));
			Assert.Equal("VOC", epa.GetBMLOutputPropertyId(0));
			Assert.Equal(0, epa.GetBMLOutputPropertyType(0));
			Assert.Contains("stand-in", epa.GetBMLCorrelationDesc());
			Assert.Equal("AB", xlp.ConvertByteToString(1, new byte[] { 65, 66, 67 }));
			xlp.UninitializeBML();
			// After UninitializeBML, an instance made earlier reports zero inputs.
			Assert.Equal(0, epa.GetBMLInputPropertyCount());
		}

		[Fact]
		public void RvpIndexAndRvpAreInverseCorrelations()
		{
			XLPManager xlp = new XLPManager("M");
			// RVPINDEX computes RVP^1.25 and RVP computes its input^0.8, so the two correlations
			// undo each other.
			XLPBMLCorrelation index = xlp.MakeAddBMLCorrelationInstance(xlp.GetBMLCorrelationIndex("RVPINDEX"));
			XLPBMLCorrelation rvp = xlp.MakeAddBMLCorrelationInstance(xlp.GetBMLCorrelationIndex("RVP"));
			index.SetBMLDerivativeOption(true);
			index.SetBMLForwardOption(true);
			index.SetBMLMonotoneOption(0.5);
			Assert.Equal(0, index.SetBMLInputProperties(5, new double[] { 9, 100, 100, 100, 100 }));
			Assert.Equal(0, index.BMLCalculate());
			double rvpi = index.GetBMLOutputPropertyValues(1)[0];
			Assert.Equal(Math.Pow(9, 1.25), rvpi, 9);
			// Only the first of the five values is kept; the second slot reads 0.
			Assert.Equal(new[] { 9.0, 0 }, index.GetBMLInputPropertyValues(2));
			// The derivative of x^1.25 is 1.25·x^0.25, about 2.165 at x = 9.
			Assert.Equal(1.25 * Math.Pow(9, 0.25), index.GetBMLDerivativeValues(1)[0], 9);
			rvp.SetBMLInputProperty(0, rvpi);
			rvp.BMLCalculate();
			// (9^1.25)^0.8 = 9.
			Assert.Equal(9, rvp.GetBMLOutputPropertyValues(1)[0], 9);

			string id = "";
			double value = 0;
			// Coefficient 1 of RVP is the exponent "P", equal to 0.8; coefficient 2 and input 1
			// are out of range.
			Assert.Equal(0, rvp.GetBMLCoefficientValue(1, ref id, ref value));
			Assert.Equal("P", id);
			Assert.Equal(0.8, value);
			Assert.NotEqual(0, rvp.GetBMLCoefficientValue(2, ref id, ref value));
			Assert.NotEqual(0, rvp.SetBMLCoefficient(2, 1));
			Assert.NotEqual(0, rvp.SetBMLInputProperty(1, 1));
			Assert.Equal(0, rvp.SetBMLCoefficient(1, 1));
			rvp.BMLCalculate();
			// With P set to 1 the output equals its input, so RVP returns rvpi unchanged.
			Assert.Equal(rvpi, rvp.GetBMLOutputPropertyValues(1)[0], 9);
		}

		[Fact]
		public void BuildTest1WritesTheModelSummary()
		{
			// The log goes to the working directory and is deleted first, so the asserts read a
			// fresh file.
			File.Delete("XLPBuildTest1.log");
			new XLPDotNetTester().BuildTest1();
			string log = File.ReadAllText("XLPBuildTest1.log");
			Assert.Contains("XLP model TestMod1", log);
			Assert.Contains("Variables: 19", log);
			Assert.Contains("Nonlinear terms: 4", log);
		}
	}
}
