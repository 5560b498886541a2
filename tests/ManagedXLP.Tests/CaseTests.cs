/*
 * Checks case managers and case collections against one small model. xUnit makes a new instance
 * for each test, so the constructor rebuilds the model every time. AddEdits records one edit of
 * each kind. AssertEdited compares each edited attribute with either the edited value or the value
 * the constructor set. Unapplying a case must restore exactly those constructor values, and a
 * collection written to a file must restore cases that reapply to the same model.
 */
using System;
using System.IO;
using Belnelia.SupplyChain.PIMS.ManagedXLP;
using Xunit;

namespace ManagedXLP.Tests
{
	public class CaseTests
	{
		XLPManager xlp = new XLPManager("M");
		XLPVariable x, y;
		XLPEquation e;
		XLPNonlinearity term;

		/// <summary>
		/// X has bounds [0,10] and Y has default bounds. Row E holds X with coefficient 1, then a
		/// constant term with coefficient 9, then a product term in Y with coefficient 1.
		/// </summary>
		public CaseTests()
		{
			x = xlp.NewXLPVariable("X", 0, 10);
			y = xlp.NewXLPVariable("Y");
			e = xlp.NewXLPEquation("E");
			xlp.NewXLPLinearNonZero(e, x, 1);
			// The constant term is first in E's row, so RowTerm(1) reaches the product term whose
			// coefficient is edited.
			xlp.AddNonLinearity(xlp.MakeNonLinearityFast(XLPConstants.xlp_NL_TYPE_CONST, e, 9));
			term = xlp.MakeNonLinearityFast(XLPConstants.xlp_NL_TYPE_PROD, e, 1);
			xlp.AddNonLinearityVariable(term, y);
			xlp.AddNonLinearity(term);
			xlp.PutOptionTable("OLD", "1");
		}

		void AddEdits(XLPCaseMgr c)
		{
			Assert.Equal(0, c.AddVarBoundEdit(x, XLPConstants.xlp_EDIT_BOUND_LO, 1));
			c.AddVarBoundEdit(x, XLPConstants.xlp_EDIT_BOUND_UP, 5);
			// BOTH sets the lower and upper bound of Y to 2 together.
			c.AddVarBoundEdit(y, XLPConstants.xlp_EDIT_BOUND_BOTH, 2);
			c.AddVarTypeEdit(y, XLPConstants.xlp_VARTYPE_BINARY);
			c.AddEqnRHSEdit(e, 3);
			c.AddEqnRangeEdit(e, 4);
			c.AddEqnTypeEdit(e, XLPConstants.xlp_EQTYPE_LE);
			// E has no Y entry, so this edit creates one, and unapplying must remove it again.
			c.AddMatrixCoeffEdit(e, y, 6);
			c.AddMatrixCoeffEdit(xlp.FindNonZeroObject(e, x), 7);
			c.AddMatrixNonLinearityCoeffEdit(term, 8);
			// The values follow variable index order (X = 4, Y = 1). The later value edit sets Y
			// to 2, and AssertEdited expects 2.
			c.AddInitialVectorEdits(new double[] { 4, 1 });
			c.AddVarValueEdit(y, 2);
			c.AddOptionTableEdit("OLD", "2");
			// OLD is changed and NEW is added, so unapplying must restore OLD = 1 and drop NEW.
			c.AddOptionTableEdit("NEW", "3");
		}

		void AssertEdited(bool edited)
		{
			Assert.Equal(edited ? new double[] { 1, 5, 2, 2, 4, 2 } : new double[] { 0, 10, 0, XLPConstants.INFUPPERBND, 0, 0 },
				new[] { x.LowerBnd, x.UpperBnd, y.LowerBnd, y.UpperBnd, x.Value, y.Value });
			Assert.Equal(edited ? XLPConstants.xlp_VARTYPE_BINARY : XLPConstants.xlp_VARTYPE_CONT, y.VarType);
			// The equation type is compared as a double inside the same array as the numeric
			// attributes.
			Assert.Equal(edited ? new double[] { 3, 4, XLPConstants.xlp_EQTYPE_LE, 7, 8 } : new double[] { 0, 0, XLPConstants.xlp_EQTYPE_EQ, 1, 1 },
				new[] { e.RHS, e.Range, e.Type, xlp.FindNonZeroObject(e, x).GetCoefficient(), RowTerm(1).Coefficient });
			Assert.Equal(edited, xlp.FindNonZeroObject(e, y) != null);
			if (edited)
				Assert.Equal(6, xlp.FindNonZeroObject(e, y).GetCoefficient());
			string summary = Path.GetTempFileName();
			xlp.WriteXLPSummary(summary);
			string text = File.ReadAllText(summary);
			File.Delete(summary);
			Assert.Contains(edited ? "OLD = 2" : "OLD = 1", text);
			Assert.Equal(edited, text.Contains("NEW = 3"));
		}

		/// <summary>
		/// Walks row 0 (E) from its first term, `place` steps forward.
		/// </summary>
		XLPNonlinearity RowTerm(int place)
		{
			XLPNonLinearModel nlm = xlp.GetNonLinearModelIntf();
			XLPNonlinearity n = nlm.RowFirstNonLinearity(0);
			for (int i = 0; i < place; i++)
				n = nlm.RowNextNonLinearity();
			return n;
		}

		[Fact]
		public void CaseEditsAreSeenWhenAppliedAndGoneWhenUnapplied()
		{
			XLPCaseMgr c = new XLPCaseMgr(xlp, 1, "C1", "first");
			AddEdits(c);
			// Unapplying a case that was never applied fails, and applying it twice fails too.
			Assert.NotEqual(0, c.UnApplyCase());
			Assert.Equal(0, c.ApplyCase());
			AssertEdited(true);
			Assert.NotEqual(0, c.ApplyCase());
			Assert.Equal(0, c.UnApplyCase());
			AssertEdited(false);
			// An edit on a variable with a zero pointer is rejected.
			Assert.NotEqual(0, c.AddVarValueEdit(new XLPVariable(IntPtr.Zero, "NONE"), 1));
			c.ClearReferences();
			Assert.Equal(IntPtr.Zero, c.Ptr);
		}

		[Fact]
		public void UnappliedBoundEditPutsBackOnlyTheBoundItEdited()
		{
			XLPCaseMgr up = new XLPCaseMgr(xlp, 11, "U", ""), lo = new XLPCaseMgr(xlp, 12, "L", "");
			up.AddVarBoundEdit(x, XLPConstants.xlp_EDIT_BOUND_UP, 4);
			lo.AddVarBoundEdit(x, XLPConstants.xlp_EDIT_BOUND_LO, 1);
			up.ApplyCase();
			lo.ApplyCase();
			up.UnApplyCase();
			Assert.Equal(new double[] { 1, 10 }, new[] { x.LowerBnd, x.UpperBnd });
			lo.UnApplyCase();
			Assert.Equal(new double[] { 0, 10 }, new[] { x.LowerBnd, x.UpperBnd });
		}

		[Fact]
		public void CollectionAppliesCasesByNumberAndRestoresThemFromAFile()
		{
			string file = Path.GetTempFileName();
			XLPCaseCollection coll = new XLPCaseCollection(xlp);
			coll.LinearXLP = xlp;
			Assert.Same(xlp, coll.BaseXLP);
			XLPCaseMgr seven = coll.CreateAddNewXLPCase(7, "Seven", "a case");
			AddEdits(seven);
			Assert.Equal(0, coll.AddXLPCaseToCollection(seven));
			// No case numbered 8 exists, so both calls fail.
			Assert.NotEqual(0, coll.ApplyCaseNumber(8));
			Assert.NotEqual(0, coll.UnApplyCaseNumber(8));
			Assert.Equal(0, coll.DisplayCaseCollectionToFile(file));
			string shown = File.ReadAllText(file);
			// Spaces in the description are written as %20.
			Assert.Contains("CASE 7 Seven a%20case", shown);
			// Case 7 is listed once, even though it was both created through the collection and
			// then added to it.
			Assert.Equal(shown.IndexOf("CASE 7"), shown.LastIndexOf("CASE 7"));
			Assert.Equal(0, coll.PersistCasesToXLMFile(file));
			coll.DestroyCollection();

			// The new collection is read from the file, and its edits still apply to the same
			// model.
			XLPCaseCollection back = new XLPCaseCollection(coll.LinearXLP);
			Assert.Equal(0, back.RestoreCasesFromXLMFile(file));
			Assert.Equal(0, back.ApplyCaseNumber(7));
			AssertEdited(true);
			Assert.Equal(0, back.UnApplyCaseNumber(7));
			AssertEdited(false);
			XLPCaseMgr extra = new XLPCaseMgr(xlp, 9, "Nine", "");
			extra.AddVarValueEdit(xlp.NewXLPVariable("GONE"), 1);
			Assert.Equal(0, back.AddXLPCaseToCollection(extra));
			back.PersistCasesToXLMFile(file);
			xlp.EliminateVariableByName("GONE");
			// Case 9 refers to GONE, which has now been eliminated, so restoring this file fails.
			Assert.NotEqual(0, new XLPCaseCollection(xlp).RestoreCasesFromXLMFile(file));
			File.Delete(file);
		}
	}
}
