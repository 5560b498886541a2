/*
 * These xUnit tests drive XLPManager through special ordered sets, elimination of variables and
 * equations, trashing versus removing nonzeros, index renumbering, named variable collections,
 * matrix walks and name screening. Each test builds its own manager named "M", so no state is
 * shared between tests. The matrix walks are stateful: a RowFirstNonZero or ColFirstNonZero call
 * sets where the matching Next call continues, and Next returns null once the row or column is
 * used up.
 */
using System;
using System.IO;
using Belnelia.SupplyChain.PIMS.ManagedXLP;
using Xunit;

namespace ManagedXLP.Tests
{
	public class SetsAndCollectionsTests
	{
		/// <summary>
		/// Asks the collection for its count and then reads exactly that many names through the out
		/// array, giving them in collection order.
		/// </summary>
		static string[] Names(XLPVarCollection coll)
		{
			string[] names;
			coll.VariableNames(coll.NumberOfVariables(), out names);
			return names;
		}

		[Fact]
		public void SpecialOrderedSetIsFoundOnceAdded()
		{
			XLPManager xlp = new XLPManager("M");
			XLPSpOrdSet sos = xlp.MakeSpecialOrderedSet("S1", XLPConstants.xlp_SOSTYPE_1);
			// A variable can be added to the set before the set itself is registered, but Find
			// only sees the set after AddSpecialOrderedSet.
			Assert.Equal(0, xlp.AddSpecialOrderedSetVariable(sos, xlp.NewXLPVariable("X")));
			Assert.Null(xlp.FindSpecialOrderedSet("S1"));
			Assert.Equal(0, xlp.AddSpecialOrderedSet(sos));
			// Comparing Ptr checks that the same underlying set comes back, whatever wrapper
			// object Find returns.
			Assert.Equal(sos.Ptr, xlp.FindSpecialOrderedSet("S1").Ptr);
			Assert.Null(xlp.FindSpecialOrderedSet("S2"));
		}

		[Fact]
		public void EliminatedItemsLeaveFindsCountsCollectionsAndWalks()
		{
			XLPManager xlp = new XLPManager("M");
			XLPEquation e = xlp.NewXLPEquation("E");
			XLPEquation f = xlp.NewXLPEquation("F");
			XLPVariable x = xlp.NewXLPVariable("X");
			XLPVariable y = xlp.NewXLPVariable("Y");
			xlp.NewXLPLinearNonZero(e, x, 1);
			xlp.NewXLPLinearNonZero(e, y, 2);
			xlp.NewXLPLinearNonZero(f, y, 3);
			XLPVarCollection coll = xlp.NewNamedVarCollection("C");
			xlp.AddVariableToNamedVarCollection(coll, x);
			xlp.AddVariableToNamedVarCollection(coll, y);
			XLPSpOrdSet sos = xlp.MakeSpecialOrderedSet("S", XLPConstants.xlp_SOSTYPE_1);
			// X goes into the set twice on purpose, so the output must also hold up against a
			// duplicated member.
			foreach (XLPVariable v in new[] { x, y, x })
				xlp.AddSpecialOrderedSetVariable(sos, v);

			Assert.Equal(0, xlp.EliminateVariableByName("X"));
			xlp.AddSpecialOrderedSet(sos);
			string file = Path.GetTempFileName();
			xlp.WriteXLPFile(file);
			// X is eliminated before the set is added, and the written SOS line is expected to
			// match this exact text.
			Assert.Contains("\nSOS S 1 1 0\n", File.ReadAllText(file));
			File.Delete(file);
			Assert.Null(xlp.FindVariableObject("X"));
			Assert.Equal(1, xlp.GetVariableCollectionIntf().NumberOfVariables());
			Assert.Equal(new[] { "Y" }, Names(coll));
			XLPMatrix mat = xlp.GetMatrixIntf();
			// Row 0 is E, which held X and Y; after eliminating X, the row walk yields only Y.
			Assert.Equal("Y", mat.RowFirstNonZero(0).VarPtr.Name);
			Assert.Null(mat.RowNextNonZero());

			Assert.Equal(0, xlp.EliminateEquation(f));
			Assert.Equal(1, xlp.GetEquationCollectionIntf().NumberOfEquations());
			// Y keeps column index 1 even though X at index 0 is gone, because indices are not
			// compacted here.
			Assert.Equal("E", mat.ColFirstNonZero(1).EqnPtr.Name);
			Assert.Null(mat.ColNextNonZero());
			Assert.Equal(0, xlp.EliminateEquationByName("E"));
			Assert.Equal(0, xlp.EliminateVariable(y));
			// A second elimination of the same variable reports failure with a non-zero result.
			Assert.NotEqual(0, xlp.EliminateVariableByName("Y"));
			Assert.Null(mat.ColFirstNonZero(1));
		}

		[Fact]
		public void TrashedEntryIsFoundUntilTheTrashIsEmptiedWhileARemovedOneGoesAtOnce()
		{
			XLPManager xlp = new XLPManager("M");
			XLPEquation e = xlp.NewXLPEquation("E");
			XLPVariable x = xlp.NewXLPVariable("X");
			XLPVariable y = xlp.NewXLPVariable("Y");
			XLPVariable z = xlp.NewXLPVariable("Z");
			xlp.NewXLPLinearNonZero(e, x, 1);
			XLPNonZero ey = xlp.NewXLPLinearNonZero(e, y, 1);
			XLPNonZero ez = xlp.NewXLPLinearNonZero(e, z, 1);
			// Trashing only marks the entries: Find and the row walk still see X until the trash
			// is emptied.
			Assert.Equal(0, xlp.TrashNonZeroByNames("E", "X"));
			Assert.Equal(0, xlp.TrashNonZero(ey));
			Assert.NotNull(xlp.FindNonZeroObject(e, x));
			Assert.Equal("X", xlp.GetMatrixIntf().RowFirstNonZero(0).VarPtr.Name);
			xlp.EmptyNonZeroTrash();
			Assert.Null(xlp.FindNonZeroObject(e, x));
			Assert.Null(xlp.FindNonZeroObject(e, y));
			// RemoveNonZero takes effect at once, with no emptying step.
			Assert.Equal(0, xlp.RemoveNonZero(ez));
			Assert.Null(xlp.FindNonZeroObject(e, z));
			xlp.NewXLPLinearNonZero(e, z, 1);
			Assert.Equal(0, xlp.RemoveNonZeroByNames("E", "Z"));
			// Once the pair is removed, removing it again by names fails.
			Assert.NotEqual(0, xlp.RemoveNonZeroByNames("E", "Z"));
			xlp.NewXLPLinearNonZero(e, z, 1);
			xlp.TrashNonZeroByNames("E", "Z");
			// ProcessFullCollection also clears trashed nonzeros, as EmptyNonZeroTrash does.
			xlp.ProcessFullCollection();
			Assert.Null(xlp.FindNonZeroObject(e, z));
		}

		[Fact]
		public void IndicesKeepTheirGapsUntilProcessed()
		{
			XLPManager xlp = new XLPManager("M");
			xlp.NewXLPVariable("A");
			xlp.NewXLPVariable("B");
			XLPVariable c = xlp.NewXLPVariable("C");
			XLPEquation e1 = xlp.NewXLPEquation("E1");
			XLPEquation e2 = xlp.NewXLPEquation("E2");
			// Indices start as A=0, B=1, C=2 and E1=0, E2=1; eliminating B and E1 leaves gaps.
			xlp.EliminateVariableByName("B");
			xlp.EliminateEquation(e1);
			XLPNonlinearity n = xlp.MakeNonLinearityFast(XLPConstants.xlp_NL_TYPE_PROD, e2, 1);
			xlp.AddNonLinearity(n);
			xlp.AddNonLinearityVariable(n, c);
			Assert.Equal(2, c.VarIndexGet());
			// Only equation indices are renumbered: E2 drops to 0, C stays at 2, and its Nonlinear
			// flag is still 0.
			xlp.ReIndexConnectionEqn();
			Assert.Equal(0, e2.EqnIndexGet());
			Assert.Equal(2, c.VarIndexGet());
			Assert.Equal(0, c.Nonlinear);
			// Full processing compacts the variables (A=0, C=1) and sets C's Nonlinear flag, so
			// the next new variable gets 2 and the next equation gets 1.
			xlp.ProcessFullCollection();
			Assert.Equal(1, c.VarIndexGet());
			Assert.Equal(1, c.Nonlinear);
			Assert.Equal(2, xlp.NewXLPVariable("D").VarIndexGet());
			Assert.Equal(1, xlp.NewXLPEquation("E3").EqnIndexGet());
		}

		[Fact]
		public void NamedCollectionsHoldEachVariableOnceWithADirection()
		{
			XLPManager xlp = new XLPManager("M");
			XLPVariable x = xlp.NewXLPVariable("X");
			xlp.NewXLPVariable("Y");
			XLPVarCollection coll = xlp.NewNamedVarCollection("C");
			// Asking for an existing name returns the same collection rather than a second one.
			Assert.Equal(coll.Ptr, xlp.NewNamedVarCollection("C").Ptr);
			xlp.AddVariableToNamedVarCollection(coll, x);
			// The repeated add leaves X in the collection once.
			xlp.AddVariableToNamedVarCollection(coll, x);
			Assert.Equal(0, xlp.AddVariableByNameToNamedVarCollection("C", "Y"));
			Assert.NotEqual(0, xlp.AddVariableByNameToNamedVarCollection("C", "NOTHERE"));
			// Adding by name fails both for an unknown variable and for a collection that does not
			// exist yet.
			Assert.NotEqual(0, xlp.AddVariableByNameToNamedVarCollection("D", "Y"));
			Assert.Equal(new[] { "X", "Y" }, Names(xlp.FindNamedVarCollection("C")));
			// A new collection starts with direction 0.
			Assert.Equal(0, coll.GetDirection());
			coll.SetDirection(-1);
			Assert.Equal(-1, xlp.FindNamedVarCollection("C").GetDirection());
			Assert.Equal(0, xlp.RemoveNamedVarCollection(coll));
			Assert.Null(xlp.FindNamedVarCollection("C"));
			xlp.NewNamedVarCollection("D");
			Assert.Equal(0, xlp.RemoveNamedVarCollection("D"));
			// Removing the same collection again fails.
			Assert.NotEqual(0, xlp.RemoveNamedVarCollection("D"));
		}

		[Fact]
		public void MatrixWalksGoAlongARowAndAColumnInOrder()
		{
			XLPManager xlp = new XLPManager("M");
			XLPEquation e = xlp.NewXLPEquation("E");
			XLPEquation f = xlp.NewXLPEquation("F");
			XLPVariable x = xlp.NewXLPVariable("X");
			XLPVariable y = xlp.NewXLPVariable("Y");
			xlp.NewXLPLinearNonZero(e, y, 1);
			xlp.NewXLPLinearNonZero(f, y, 2);
			xlp.NewXLPLinearNonZero(e, x, 3);
			XLPMatrix mat = xlp.GetMatrixIntf();
			// The row walk yields E's entries in the order they were added, Y's 1 before X's 3,
			// not in column-index order.
			Assert.Equal(1, mat.RowFirstNonZero(0).GetCoefficient());
			Assert.Equal(3, mat.RowNextNonZero().GetCoefficient());
			Assert.Null(mat.RowNextNonZero());
			Assert.Equal("E", mat.ColFirstNonZero(1).EqnPtr.Name);
			Assert.Equal("F", mat.ColNextNonZero().EqnPtr.Name);
			Assert.Null(mat.ColNextNonZero());
		}

		[Fact]
		public void ProcessXLPNamesScreensAndUpperCasesEveryName()
		{
			XLPManager xlp = new XLPManager("M");
			string screened = "a b\tcé";
			// Spaces, tabs and the non-ASCII é each become an underscore, and letters are
			// upper-cased.
			xlp.NameScreen(ref screened);
			Assert.Equal("A_B_C_", screened);
			xlp.NewXLPVariable("x 1");
			xlp.NewXLPVariable("yé");
			xlp.NewXLPEquation("e\t1");
			// ProcessXLPNames screens names that already exist; Y_ keeps index 1, and finds then
			// work only under the new names.
			xlp.ProcessXLPNames();
			Assert.Equal(new[] { "X_1", "Y_" }, Names(xlp.GetVariableCollectionIntf()));
			Assert.Equal(1, xlp.FindVariableObject("Y_").VarIndexGet());
			string[] eqns;
			XLPEqnCollection ec = xlp.GetEquationCollectionIntf();
			ec.EquationNames(ec.NumberOfEquations(), out eqns);
			Assert.Equal(new[] { "E_1" }, eqns);
			Assert.NotNull(xlp.FindEquationObject("E_1"));
		}
	}
}
