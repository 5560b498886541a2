/*
 * Writes, reads and compares models through files. Each test gets its own temporary directory,
 * which Dispose deletes. Sample builds a model that uses names with a space and a percent sign, a
 * discrete variable, an eliminated variable that leaves an index gap, a ranged equation, linear
 * entries, bilinear and division terms, an ordered set and a named collection. AssertSameModel
 * compares two such models attribute by attribute. The tests cover XLP files, MPS output,
 * in-memory append and copy, checks for duplicates and differences from a basis, penalty output,
 * and loading or fixing a solution from a text file.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Belnelia.SupplyChain.PIMS.ManagedXLP;
using Xunit;

namespace ManagedXLP.Tests
{
	public class FilesTests : IDisposable
	{
		/// <summary>
		/// The path ends with a separator, so file names are appended to it directly.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "xlp" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

		public FilesTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		static XLPManager Sample()
		{
			XLPManager xlp = new XLPManager("Sample");
			xlp.SetHybridModel(true);
			xlp.PutOptionTable("TOL", "1e-6");
			// Sets value 2, bounds [-1,8] and the discrete type.
			xlp.MakeAddVarTypeNew("X y", 2, -1, 8, XLPConstants.xlp_VARTYPE_DISCRETE);
			XLPVariable x = xlp.FindVariableObject("X y");
			x.LowerTempBnd = 0.5;
			x.Spec = XLPConstants.xlp_VARSTATUS_BASIC;
			XLPVariable z = xlp.NewXLPVariable("Z%", 1, 1);
			z.Value = 3;
			// GAP takes index 2 and is then eliminated, so the model keeps a gap in its indices.
			xlp.EliminateVariable(xlp.NewXLPVariable("GAP"));
			// Limits 1 and 4 give a GE row with RHS 1 and range 3, which the MPS test later reads
			// as "RNG E 3".
			xlp.MakeAddEqn("E", 1, 4);
			XLPEquation e = xlp.FindEquationObject("E");
			e.Scale = 2;
			xlp.MakeAddLinearNonZero("E", "X y", 1.25);
			xlp.MakeAddLinearNonZero("E", "Z%", -3);
			xlp.AddBilinearTerm(e, x, z, 0.5);
			XLPNonlinearity div = xlp.MakeNonLinearityDivision(e, 1, 1, 2, new double[] { 1 }, new double[] { 3 });
			xlp.AddNonLinearityVariable(div, z);
			xlp.AddNonLinearityVariable(div, x);
			xlp.AddNonLinearity(div);
			XLPSpOrdSet sos = xlp.MakeSpecialOrderedSet("S", XLPConstants.xlp_SOSTYPE_2);
			xlp.AddSpecialOrderedSetVariable(sos, z);
			xlp.AddSpecialOrderedSet(sos);
			XLPVarCollection coll = xlp.NewNamedVarCollection("C");
			xlp.AddVariableToNamedVarCollection(coll, z);
			coll.SetDirection(1);
			return xlp;
		}

		static void AssertSameModel(XLPManager a, XLPManager b)
		{
			foreach (string name in new[] { "X y", "Z%" })
			{
				XLPVariable va = a.FindVariableObject(name), vb = b.FindVariableObject(name);
				// Indices are compared too, so a restore must keep each variable at its old index.
				Assert.Equal(new double[] { va.Value, va.LowerBnd, va.UpperBnd, va.LowerTempBnd, va.VarType, va.Spec, va.Nonlinear, va.VarIndexGet() },
					new double[] { vb.Value, vb.LowerBnd, vb.UpperBnd, vb.LowerTempBnd, vb.VarType, vb.Spec, vb.Nonlinear, vb.VarIndexGet() });
				Assert.Equal(a.FindNonZeroObject(a.FindEquationObject("E"), va).GetCoefficient(),
					b.FindNonZeroObject(b.FindEquationObject("E"), vb).GetCoefficient());
				Assert.Equal(a.EvaluateInitial("E", name), b.EvaluateInitial("E", name));
			}
			XLPEquation ea = a.FindEquationObject("E"), eb = b.FindEquationObject("E");
			Assert.Equal(new double[] { ea.Type, ea.RHS, ea.Range, ea.Scale, ea.Nonlinear }, new double[] { eb.Type, eb.RHS, eb.Range, eb.Scale, eb.Nonlinear });
			// In row 0, the bilinear term (0.5) comes first and the division term (2) comes
			// second.
			Assert.Equal(0.5, b.GetNonLinearModelIntf().RowFirstNonLinearity(0).Coefficient);
			Assert.Equal(2, b.GetNonLinearModelIntf().RowNextNonLinearity().Coefficient);
			Assert.NotNull(b.FindSpecialOrderedSet("S"));
			Assert.Equal(1, b.FindNamedVarCollection("C").GetDirection());
			Assert.Equal(1, b.FindNamedVarCollection("C").NumberOfVariables());
			Assert.Equal(a.IsHybridModel(), b.IsHybridModel());
		}

		string Summary(XLPManager xlp)
		{
			xlp.WriteXLPSummary(dir + "summary.log");
			return File.ReadAllText(dir + "summary.log");
		}

		[Fact]
		public void SummaryCountsTheModel()
		{
			string summary = Summary(Sample());
			Assert.Contains("XLP model Sample", summary);
			// The eliminated GAP is not counted, so the count is 2.
			Assert.Contains("Variables: 2", summary);
			Assert.Contains("Nonlinear terms: 2", summary);
			Assert.Contains("TOL = 1e-6", summary);
		}

		[Fact]
		public void RestoredModelEqualsTheWrittenOne()
		{
			XLPManager xlp = Sample();
			Assert.Equal(0, xlp.CreateXLPStream());
			Assert.Equal(0, xlp.WriteXLPFile(dir + "m.xlp"));
			XLPManager back = new XLPManager("Other");
			// OLD exists before the restore and is gone after it, so restoring replaces the whole
			// model.
			back.NewXLPVariable("OLD");
			Assert.Equal(0, back.RestoreFromXLPFile(dir + "m.xlp"));
			Assert.Null(back.FindVariableObject("OLD"));
			AssertSameModel(xlp, back);
			// The summaries match even though the managers were created as "Sample" and "Other",
			// so the model name is read back from the file.
			Assert.Equal(Summary(xlp), Summary(back));
			// Indices 0 to 2 are used, the eliminated GAP included, so a new variable gets 3.
			Assert.Equal(3, back.NewXLPVariable("NEXT").VarIndexGet());
		}

		[Fact]
		public void MissingOrForeignFileIsRefused()
		{
			XLPManager xlp = new XLPManager("M");
			File.WriteAllText(dir + "foreign.xlp", "XLPFILE 9\n");
			// foreign.xlp has an unaccepted version; bad.xlp has a header that is accepted but a
			// body that append refuses.
			File.WriteAllText(dir + "bad.xlp", "XLPFILE 0.1\nNZ 0 0 1 0\n");
			Assert.NotEqual(0, xlp.RestoreFromXLPFile(dir + "missing.xlp"));
			Assert.NotEqual(0, xlp.RestoreFromXLPFile(dir + "foreign.xlp"));
			Assert.NotEqual(0, xlp.AppendFromXLPFile(dir + "bad.xlp"));
			// A basis file that does not exist gives -1.
			Assert.Equal(-1, xlp.CompareXLPtoBasis(dir + "missing.xlp", dir + "diff.log", 0));
		}

		[Fact]
		public void AppendReusesNamesAlreadyThere()
		{
			Sample().WriteXLPFile(dir + "m.xlp");
			XLPManager xlp = new XLPManager("M");
			XLPVariable z = xlp.NewXLPVariable("Z%");
			Assert.Equal(0, xlp.AppendFromXLPFile(dir + "m.xlp"));
			// The existing Z% takes the value 3 from the file instead of gaining a duplicate,
			// leaving two variables in total.
			Assert.Equal(3, z.Value);
			Assert.Equal(2, xlp.GetVariableCollectionIntf().NumberOfVariables());
			Assert.Equal(-3, xlp.FindNonZeroObject(xlp.FindEquationObject("E"), z).GetCoefficient());
		}

		[Fact]
		public void MpsFileHoldsTheLinearPart()
		{
			Sample().WriteXMPSFile(dir + "m.mps");
			string[] lines = File.ReadAllLines(dir + "m.mps");
			Assert.Equal("NAME Sample", lines[0]);
			Assert.Equal(new[] { "ROWS", " G E", "COLUMNS", "    MARKER 'MARKER' 'INTORG'", "    X_y E 1.25" },
				new[] { lines[1], lines[2], lines[3], lines[4], lines[5].Replace("X y", "X_y") });
			Assert.Contains("    RNG E 3", lines);
			// Z% has equal bounds of 1 and is written as FX; X y has an upper bound of 8 and is
			// written as UP.
			Assert.Contains(" FX BND Z% 1", lines);
			Assert.Contains(" UP BND X y 8", lines);
			Assert.Equal("ENDATA", lines[lines.Length - 1]);
		}

		[Fact]
		public void AppendFromXLPTagsEveryNameWhileCopyTakesTheModelOver()
		{
			XLPManager xlp = new XLPManager("T");
			// The prefix and the suffix are added to every name, including the equation and the
			// named collection.
			Assert.Equal(0, xlp.AppendFromXLP(Sample(), "_1", "P_"));
			Assert.Equal(3, xlp.FindVariableObject("P_Z%_1").Value);
			Assert.NotNull(xlp.FindEquationObject("P_E_1"));
			Assert.NotNull(xlp.FindNamedVarCollection("P_C_1"));
			XLPManager copy = new XLPManager("C");
			copy.NewXLPVariable("OLD");
			XLPManager sample = Sample();
			Assert.Equal(0, copy.CopyFromXLP(sample));
			// CopyFromXLP replaces the existing model, so OLD is gone.
			Assert.Null(copy.FindVariableObject("OLD"));
			AssertSameModel(sample, copy);
		}

		[Fact]
		public void DuplicateNamesAreReported()
		{
			XLPManager xlp = new XLPManager("M");
			xlp.NewXLPVariable("X");
			xlp.NewXLPVariable("X");
			xlp.NewXLPEquation("E");
			// Only X is duplicated, so the count is 1.
			Assert.Equal(1, xlp.CheckDuplicateNames(dir, "dup.log"));
			Assert.Contains("X occurs 2 times", File.ReadAllText(dir + "dup.log"));
		}

		[Fact]
		public void DifferencesFromABasisAreCounted()
		{
			XLPManager xlp = Sample();
			xlp.WriteXLPFile(dir + "basis.xlp");
			Assert.Equal(0, xlp.CompareXLPtoBasis(dir + "basis.xlp", dir + "diff.log", 1));
			xlp.FindVariableObject("Z%").Value = 4;
			xlp.NewXLPEquation("NEW");
			// One changed value plus one new equation gives 2 differences.
			Assert.Equal(2, xlp.CompareXLPtoBasis(dir + "basis.xlp", dir + "diff.log", 1));
			string log = File.ReadAllText(dir + "diff.log");
			Assert.Contains("Differences: 2", log);
			Assert.Contains("equation NEW", log);
		}

		[Fact]
		public void PenaltyFileShowsTheViolationOfSoftBounds()
		{
			XLPManager xlp = new XLPManager("M");
			XLPVariable x = xlp.NewXLPVariable("X", 0, 5);
			x.Value = 7;
			xlp.NewXLPVariable("FIX", 2, 2);
			xlp.NewXLPVariable("FREE", XLPConstants.INFLOWERBND, XLPConstants.INFUPPERBND);
			// Only X is counted: FIX has equal bounds and FREE has infinite ones.
			Assert.Equal(1, xlp.AddSoftBounds());
			Assert.True(xlp.WritePenaltyFile(dir + "pen.log"));
			// Lower 0, upper 5, value 7, and a violation of 7 − 5 = 2.
			Assert.Contains("X 0 5 7 2", File.ReadAllLines(dir + "pen.log"));
			Assert.True(xlp.UpdateEflo(xlp.NewXLPEquation("E"), xlp.NewXLPEquation("B")));
			// The second call fails because its equation has a zero pointer.
			Assert.False(xlp.UpdateEflo(xlp.FindEquationObject("E"), new XLPEquation(IntPtr.Zero, "NOTHERE")));
		}

		[Fact]
		public void SolutionFileSetsClipsAndReportsValues()
		{
			XLPManager xlp = new XLPManager("M");
			xlp.NewXLPVariable("X", 0, 10);
			xlp.NewXLPVariable("Y", 0, 10);
			xlp.NewXLPVariable("F", 0, 10).Spec = XLPConstants.xlp_VARSTATUS_FIXED;
			xlp.NewXLPVariable("IEXCA");
			xlp.NewXLPVariable("INVTA").Value = 1;
			xlp.NewXLPVariable("IDEFA").Value = 2;
			xlp.NewXLPVariable("U").Value = 5;
			XLPManager scd = new XLPManager("SCD");
			scd.NewXLPVariable("S");
			// The first line is skipped as a header. X is above its upper bound, Y is below its
			// lower bound, and S exists only in the SCD manager.
			File.WriteAllLines(dir + "sol.txt", new[] { "header", "X 12", "Y -3", "F 7", "IEXCA 5", "S 4", "U 99999", "" });
			ArrayList messages = new ArrayList();
			Assert.True(xlp.LoadSolutionFile(dir, "sol.txt", scd, messages));
			// X is clipped to 10 and Y to 0, S is set in scd, INVTA reads 4 although the file has
			// no line for it, and U reads 0 after its 99999 line.
			Assert.Equal(new double[] { 10, 0, 7, 5, 4, 4, 0 }, new[] { xlp.FindVariableObject("X").Value, xlp.FindVariableObject("Y").Value,
				xlp.FindVariableObject("F").Value, xlp.FindVariableObject("IEXCA").Value, xlp.FindVariableObject("INVTA").Value,
				scd.FindVariableObject("S").Value, xlp.FindVariableObject("U").Value });
			Assert.Equal(3, messages.Count);
			Assert.Contains("above the upper bound", (string)messages[0]);
			Assert.Contains("below the lower bound", (string)messages[1]);
			// The messages come in file order: X, then Y, then F, whose status is fixed while its
			// bounds 0 and 10 differ.
			Assert.Contains("is fixed but the bounds are open", (string)messages[2]);
			// A missing file gives false, and a null SCD manager is accepted.
			Assert.False(xlp.LoadSolutionFile(dir, "missing.txt", null, messages));
		}

		[Fact]
		public void FixSolutionPinsBoundsAroundEachValue()
		{
			XLPManager xlp = new XLPManager("M");
			XLPVariable x = xlp.NewXLPVariable("X");
			XLPVariable y = xlp.NewXLPVariable("Y");
			XLPVariable z = xlp.NewXLPVariable("Z", 1, 2);
			File.WriteAllLines(dir + "sol.txt", new[] { "header", "X 10", "Y -10.5", "Z 99999" });
			CultureInfo culture = CultureInfo.CurrentCulture;
			// Under a culture that writes commas as decimal separators, "-10.5" still reads as
			// minus ten and a half, so the file is parsed without the current culture.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.True(xlp.FixSolution(xlp, dir, "sol.txt"));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
			// Each bound is set 1% around the value: 10 gives [9.9, 10.1]. For -10.5 the factors
			// swap, giving [-10.605, -10.395] so the lower bound stays below the upper. Z's 99999
			// leaves its bounds [1,2] unchanged.
			Assert.Equal(new[] { 9.9, 10.1, 1.01 * -10.5, 0.99 * -10.5, 1, 2 }, new[] { x.LowerBnd, x.UpperBnd, y.LowerBnd, y.UpperBnd, z.LowerBnd, z.UpperBnd });
			Assert.False(xlp.FixSolution(xlp, dir, "missing.txt"));
		}
	}
}
