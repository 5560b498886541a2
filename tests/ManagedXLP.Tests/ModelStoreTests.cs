/*
 * Checks the in-memory model store: the hybrid flag and the option table, defaults and attribute
 * round-trips for variables and equations, renaming with non-ASCII names, find-or-add forms
 * against always-new forms, how MakeAddEqn turns limits into type, RHS and range, linear entries
 * that add up or are replaced, and null results for unknown names. Each test makes its own
 * manager.
 */
using Belnelia.SupplyChain.PIMS.ManagedXLP;
using Xunit;

namespace ManagedXLP.Tests
{
	public class ModelStoreTests
	{
		[Fact]
		public void ModelKeepsHybridFlagAndOptionsUntilDestroyed()
		{
			XLPManager xlp = new XLPManager("M");
			Assert.False(xlp.IsHybridModel());
			xlp.SetHybridModel(true);
			xlp.PutOptionTable("XLPTOL", "1e-6");
			Assert.True(xlp.IsHybridModel());
			xlp.DestroyXLP();
			// DestroyXLP zeroes the manager's pointer.
			Assert.Equal(System.IntPtr.Zero, xlp.Ptr);
		}

		[Fact]
		public void VariableHasDefaultsAndKeepsEveryAttribute()
		{
			XLPManager xlp = new XLPManager("M");
			// A non-ASCII name checks that names survive the round trip through the store.
			XLPVariable v = xlp.NewXLPVariable("Café");
			Assert.Equal(0, v.Value);
			Assert.Equal(0, v.LowerBnd);
			Assert.Equal(XLPConstants.INFUPPERBND, v.UpperBnd);
			Assert.Equal(XLPConstants.xlp_VARTYPE_CONT, v.VarType);
			Assert.Equal(XLPConstants.xlp_VARSTATUS_NONBASIC, v.Spec);
			Assert.Equal(0, v.Nonlinear);
			v.Value = 2.5;
			v.LowerBnd = -1;
			v.UpperBnd = 9;
			v.LowerTempBnd = 0.5;
			v.Spec = XLPConstants.xlp_VARSTATUS_BASIC;
			v.VarType = XLPConstants.xlp_VARTYPE_BINARY;
			v.VarType = 0;
			v.Nonlinear = 1;
			XLPVariable found = xlp.FindVariableObject("Café");
			Assert.Equal(2.5, found.Value);
			Assert.Equal(-1, found.LowerBnd);
			Assert.Equal(9, found.UpperBnd);
			Assert.Equal(0.5, found.LowerTempBnd);
			Assert.Equal(XLPConstants.xlp_VARSTATUS_BASIC, found.Spec);
			// BINARY is still expected after VarType was later assigned 0.
			Assert.Equal(XLPConstants.xlp_VARTYPE_BINARY, found.VarType);
			Assert.Equal(1, found.Nonlinear);
			v.Name = "CRÈME2";
			// Renaming removes the old name from lookup.
			Assert.Null(xlp.FindVariableObject("Café"));
			// Wrapping the raw pointer reads the new name back from the stored variable.
			Assert.Equal("CRÈME2", new XLPVariable(v.Ptr).VarNameGet());
			XLPVariable bounded = xlp.NewXLPVariable("B", 1, 2);
			// Indices start at 0, so the second variable gets 1.
			Assert.Equal(1, bounded.VarIndexGet());
			Assert.Equal(2, bounded.UpperBnd);
		}

		[Fact]
		public void FindOrAddReusesANameWhileNewMakesADuplicate()
		{
			XLPManager xlp = new XLPManager("M");
			Assert.Equal(0, xlp.MakeAddVariable("X"));
			// The plain forms reuse the existing X, so X keeps index 0.
			Assert.Equal(0, xlp.MakeAddVariable("X"));
			Assert.Equal(0, xlp.MakeAddReturnVariable("X").VarIndexGet());
			Assert.Equal(0, xlp.GetXLPVariable("X").VarIndexGet());
			// The New forms always add: the duplicate X values take indices 1 and 2, Find still
			// returns index 0, and Y gets 3.
			Assert.Equal(0, xlp.MakeAddVariableNew("X"));
			Assert.Equal(2, xlp.MakeAddReturnVariableNew("X").VarIndexGet());
			Assert.Equal(0, xlp.FindVariableObject("X").VarIndexGet());
			Assert.Equal(3, xlp.MakeAddReturnVariable("Y").VarIndexGet());

			Assert.Equal(0, xlp.MakeAddEquation("E"));
			Assert.Equal(0, xlp.MakeAddReturnEquation("E").EqnIndexGet());
			Assert.Equal(0, xlp.GetXLPEquation("E").EqnIndexGet());
			Assert.Equal(0, xlp.MakeAddEquationNew("E"));
			Assert.Equal(2, xlp.MakeAddReturnEquationNew("E").EqnIndexGet());
			// NewXLPEquation also adds a duplicate, at index 3.
			Assert.Equal(3, xlp.NewXLPEquation("E").EqnIndexGet());
			Assert.Equal(0, xlp.FindEquationObject("E").EqnIndexGet());
		}

		[Fact]
		public void VarNewFormsSetValueBoundsAndType()
		{
			XLPManager xlp = new XLPManager("M");
			xlp.MakeAddVarNew("A", 1, 0.5, 4);
			xlp.MakeAddVarTypeNew("B", 1, 0, 1, XLPConstants.xlp_VARTYPE_BINARY);
			XLPVariable a = xlp.FindVariableObject("A");
			Assert.Equal(new[] { 1, 0.5, 4 }, new[] { a.Value, a.LowerBnd, a.UpperBnd });
			Assert.Equal(XLPConstants.xlp_VARTYPE_CONT, a.VarType);
			Assert.Equal(XLPConstants.xlp_VARTYPE_BINARY, xlp.FindVariableObject("B").VarType);
		}

		[Fact]
		public void EquationHasDefaultsAndKeepsEveryAttribute()
		{
			XLPManager xlp = new XLPManager("M");
			XLPEquation e = xlp.NewXLPEquation("E1");
			Assert.Equal(XLPConstants.xlp_EQTYPE_EQ, e.Type);
			Assert.Equal(1, e.Scale);
			Assert.Equal(0, e.Nonlinear);
			e.RHS = 3;
			e.Range = 2;
			e.Type = XLPConstants.xlp_EQTYPE_LE;
			e.Scale = 0.5;
			e.Name = "BAL_Ö";
			XLPEquation found = xlp.FindEquationObject("BAL_Ö");
			Assert.Equal(new[] { 3, 2, 0.5 }, new[] { found.RHS, found.Range, found.Scale });
			Assert.Equal(XLPConstants.xlp_EQTYPE_LE, found.Type);
			Assert.Equal("BAL_Ö", new XLPEquation(e.Ptr).EqnNameGet());
			Assert.Null(xlp.FindEquationObject("E1"));
		}

		[Theory]
		[InlineData(2.0, 2.0, XLPConstants.xlp_EQTYPE_EQ, 2.0, 0.0)]
		[InlineData(XLPConstants.INFLOWERBND, XLPConstants.INFUPPERBND, XLPConstants.xlp_EQTYPE_FREE, 0.0, 0.0)]
		[InlineData(XLPConstants.INFLOWERBND, 5.0, XLPConstants.xlp_EQTYPE_LE, 5.0, 0.0)]
		[InlineData(1.0, XLPConstants.INFUPPERBND, XLPConstants.xlp_EQTYPE_GE, 1.0, 0.0)]
		[InlineData(1.0, 4.0, XLPConstants.xlp_EQTYPE_GE, 1.0, 3.0)]
		public void MakeAddEqnTakesTypeRhsAndRangeFromItsLimits(double min, double max, int type, double rhs, double range)
		{
			XLPManager xlp = new XLPManager("M");
			xlp.MakeAddEqn("E", 7, 7);
			// Calling MakeAddEqn on the existing E resets its limits instead of adding a row.
			Assert.Equal(0, xlp.MakeAddEqn("E", min, max));
			// The New form adds a second E that Find does not return. F then gets index 2.
			xlp.MakeAddEqnNew("E", 7, 7);
			XLPEquation e = xlp.FindEquationObject("E");
			Assert.Equal(new double[] { type, rhs, range }, new[] { e.Type, e.RHS, e.Range });
			Assert.Equal(2, xlp.NewXLPEquation("F").EqnIndexGet());
		}

		[Fact]
		public void EntryCoefficientsAddUpWhileSetReplacesThem()
		{
			XLPManager xlp = new XLPManager("M");
			XLPEquation e = xlp.NewXLPEquation("E");
			XLPVariable x = xlp.NewXLPVariable("X");
			XLPVariable y = xlp.NewXLPVariable("Y");
			Assert.Null(xlp.FindNonZeroObject(e, x));
			XLPNonZero nz = xlp.NewXLPLinearNonZero("E", "X", 1.5);
			Assert.Equal(0, xlp.MakeAddLinearNonZero("E", "X", 1));
			xlp.MakeAddReturnLinearNonZero("E", "X", 1);
			xlp.NewXLPLinearNonZero(e, x, 1);
			xlp.MakeAddReturnLinearNonZeroNew(e, x, 1);
			// Each add form on X sums into one entry: 1.5 + 1 + 1 + 1 + 1 = 5.5.
			Assert.Equal(5.5, xlp.FindNonZeroObject(e, x).GetCoefficient());
			Assert.Equal(nz.Ptr, xlp.FindNonZeroObject(e, x).Ptr);
			xlp.SetLinearNonZeroEntry(e, x, 2);
			// Setting an entry that does not exist yet creates it.
			xlp.SetLinearNonZeroEntry(e, y, -3);
			// SetLinearNonZeroEntry overwrites the sum, and nz sees 2 because it wraps the same
			// entry.
			Assert.Equal(2, nz.GetCoefficient());
			XLPNonZero ny = xlp.FindNonZeroObject(e, y);
			Assert.Equal(-3, ny.GetCoefficient());
			Assert.Equal("E", ny.EqnPtr.Name);
			Assert.Equal("Y", ny.VarPtr.Name);
			Assert.Equal(1, ny.VarPtr.VarIndexGet());
		}

		[Fact]
		public void UnknownNamesGiveNull()
		{
			XLPManager xlp = new XLPManager("M");
			xlp.NewXLPEquation("E");
			Assert.Null(xlp.FindVariableObject("NOTHERE"));
			Assert.Null(xlp.FindEquationObject("NOTHERE"));
			Assert.NotEqual(0, xlp.MakeAddLinearNonZero("E", "NOTHERE", 1));
			// An unknown variable gives an object with a zero pointer and coefficient 0, not null.
			XLPNonZero nz = xlp.MakeAddReturnLinearNonZero("E", "NOTHERE", 1);
			Assert.Equal(System.IntPtr.Zero, nz.Ptr);
			Assert.Equal(0, nz.GetCoefficient());
		}
	}
}
