/*
 * Tests nonlinear terms. Names map to type codes, and EvaluateInitial(equation, variable) gives
 * the row's derivative with respect to that variable at the current values, linear part included.
 * Linearizing swaps a bilinear term for its tangent at those values. Terms that cannot be
 * evaluated give EMPTYVAL and stay in the row. A trashed term stays in its row until the trash is
 * emptied.
 */
using System;
using Belnelia.SupplyChain.PIMS.ManagedXLP;
using Xunit;

namespace ManagedXLP.Tests
{
	public class NonlinearTests
	{
		[Fact]
		public void NonlinearityNamesGiveTheirCodes()
		{
			XLPManager xlp = new XLPManager("M");
			short code;
			Assert.Equal(0, xlp.FindNonLinearityCode(XLPConstants.xlp_NL_NAME_PROD2, out code));
			Assert.Equal(XLPConstants.xlp_NL_TYPE_PROD2, code);
			Assert.Equal(0, xlp.FindNonLinearityCode(XLPConstants.xlp_NL_NAME_GNREQ, out code));
			// The GNREQ name maps to the GENSIM code.
			Assert.Equal(XLPConstants.xlp_NL_TYPE_GENSIM, code);
			Assert.NotEqual(0, xlp.FindNonLinearityCode("NOSUCH", out code));
			// An unknown name sets the code to -1.
			Assert.Equal(-1, code);
			xlp.NewXLPEquation("E");
			// An unknown name gives a term with a zero pointer.
			Assert.Equal(IntPtr.Zero, xlp.MakeNonLinearityByName("NOSUCH", "E", 1).Ptr);
		}

		[Fact]
		public void BilinearTermEvaluatesAndLinearizesAtTheCurrentValues()
		{
			XLPManager xlp = new XLPManager("M");
			XLPEquation e = xlp.NewXLPEquation("E");
			XLPVariable x = xlp.NewXLPVariable("X");
			XLPVariable y = xlp.NewXLPVariable("Y");
			x.Value = 3;
			y.Value = 4;
			e.RHS = 10;
			xlp.NewXLPLinearNonZero(e, x, 5);
			xlp.AddBilinearTerm(e, x, y, 2);
			// Adding the bilinear term marks the equation as nonlinear and marks its variables as
			// well.
			Assert.Equal(1, e.Nonlinear);
			Assert.Equal(1, y.Nonlinear);
			// The row is 5x + 2xy at x = 3 and y = 4, so d/dx = 5 + 2·4 = 13 and d/dy = 2·3 = 6.
			Assert.Equal(13, xlp.EvaluateInitial("E", "X"), 6);
			Assert.Equal(6, xlp.EvaluateInitial("E", "Y"), 6);
			XLPNonLinearModel nlm = xlp.GetNonLinearModelIntf();
			Assert.Equal(2, nlm.RowFirstNonLinearity(0).Coefficient);
			Assert.Null(nlm.RowNextNonLinearity());
			// The term is found by the index pair of X (0) and Y (1); no term joins X with Z (2).
			Assert.Equal(2, nlm.GtFirstBiLinearVarEqn(0, 1).Coefficient);
			Assert.Null(nlm.GtFirstBiLinearVarEqn(0, 2));

			xlp.LinearizeGeneralNonlinear();
			Assert.Equal(13, xlp.FindNonZeroObject(e, x).GetCoefficient(), 6);
			Assert.Equal(6, xlp.FindNonZeroObject(e, y).GetCoefficient(), 6);
			// The tangent of 2xy is 8x + 6y − 24. Moving the 24 across gives RHS 10 + 24 = 34, and
			// the coefficients become 5 + 8 = 13 for X and 6 for Y.
			Assert.Equal(10 + 24, e.RHS, 6);
			Assert.Null(nlm.RowFirstNonLinearity(0));
		}

		[Fact]
		public void EachEvaluatedTermTypeGivesItsDerivative()
		{
			XLPManager xlp = new XLPManager("M");
			XLPVariable x = xlp.NewXLPVariable("X");
			XLPVariable y = xlp.NewXLPVariable("Y");
			XLPVariable z = xlp.NewXLPVariable("Z");
			x.Value = 2;
			y.Value = 3;
			z.Value = 5;
			XLPNonlinearity log = xlp.MakeNonLinearityLog(xlp.NewXLPEquation("LOG"), 3, 1, 0.5);
			XLPNonlinearity below = xlp.MakeNonLinearityLog(xlp.NewXLPEquation("LOGT"), 1, -1.5, 1);
			XLPNonlinearity exp = xlp.MakeNonLinearityExp(xlp.NewXLPEquation("EXP"), 2, -1);
			XLPNonlinearity pow = xlp.MakeNonLinearityPow(xlp.NewXLPEquation("POW"), 2, 3);
			XLPNonlinearity xpow = xlp.MakeNonLinearityXPow(xlp.NewXLPEquation("XPOW"), 1, 2, 1);
			XLPNonlinearity div = xlp.MakeNonLinearityDivision(xlp.NewXLPEquation("DIV"), 1, 2, 4,
				new double[] { 2 }, new double[] { 1, 3 });
			xlp.NewXLPEquation("CP");
			XLPNonlinearity cprod = xlp.MakeNonLinearityByName(XLPConstants.xlp_NL_NAME_CONSTPROD, "CP", 2);
			xlp.NewXLPEquation("LNX");
			XLPNonlinearity lnx = xlp.MakeNonLinearityByName(XLPConstants.xlp_NL_NAME_LNX, "LNX", 2);
			xlp.AddTrilinearTerm(xlp.NewXLPEquation("TRI"), x, y, z, 1);
			// Each of these terms gets X as its variable before it is added to its row.
			foreach (XLPNonlinearity n in new[] { log, below, exp, pow, xpow, div, cprod, lnx })
				xlp.AddNonLinearityVariable(n, x);
			Assert.Equal(0, xlp.AddNonLinearityVariableByName(div, "Y"));
			Assert.Equal(0, xlp.AddNonLinearityVariableByName(div, "Z"));
			// The division term takes Y and Z by name; an unknown name is rejected.
			Assert.NotEqual(0, xlp.AddNonLinearityVariableByName(div, "NOTHERE"));
			xlp.AddNonLinearityValue(cprod, 5);
			foreach (XLPNonlinearity n in new[] { log, below, exp, pow, xpow, div, cprod, lnx })
				xlp.AddNonLinearity(n);

			Assert.Equal(3.0 / 3, xlp.EvaluateInitial("LOG", "X"), 5);
			Assert.Equal(1.0, xlp.EvaluateInitial("LOGT", "X"), 5);
			Assert.Equal(2 * Math.Exp(1), xlp.EvaluateInitial("EXP", "X"), 5);
			// The POW term has coefficient 2, exponent 3 and x = 2, so 2·3·x² = 24.
			Assert.Equal(2 * 3 * 4.0, xlp.EvaluateInitial("POW", "X"), 4);
			Assert.Equal(2 * 3.0, xlp.EvaluateInitial("XPOW", "X"), 5);
			Assert.Equal(-4 * (3 + 15.0) * 2 / 16, xlp.EvaluateInitial("DIV", "X"), 5);
			Assert.Equal(4.0 * 3 / 4, xlp.EvaluateInitial("DIV", "Z"), 5);
			// The coefficient 2 times the added value 5 gives 10.
			Assert.Equal(10.0, xlp.EvaluateInitial("CP", "X"), 5);
			// 2/x at x = 2 gives 1.
			Assert.Equal(2.0 / 2, xlp.EvaluateInitial("LNX", "X"), 5);
			// The derivative of x·y·z with respect to x is y·z = 3·5 = 15.
			Assert.Equal(15.0, xlp.EvaluateInitial("TRI", "X"), 5);
		}

		[Fact]
		public void TermsThatAreNotEvaluatedGiveEmptyValAndStayInTheRow()
		{
			XLPManager xlp = new XLPManager("M");
			XLPVariable x = xlp.NewXLPVariable("X");
			XLPEquation r = xlp.NewXLPEquation("R");
			// A non-zero SCD control handle is set before the SCD term is made.
			xlp.SetSCDControl(new IntPtr(1));
			XLPNonlinearity[] terms = {
				xlp.MakeNonLinearityEI(r, 1, 0),
				xlp.MakeNonLinearityTPercent(r, 1, 2, 50, new double[] { 100, 200 }, new int[] { 1, 2 }),
				xlp.MakeNonLinearityFloatingTankQualityBalance(r),
				xlp.MakeNonLinearityEvap(r, 160, 3),
				xlp.MakeNonLinearityFastSCD("OUT", 0, r, 1),
				xlp.MakeNonLinearityFastBML("RVP", 0, r, 1),
				xlp.MakeNonLinearityFastWRAP("RVP", 0, r, 1),
				xlp.MakeNonLinearityFastNLE("N1", "X * X + 1", r, 1),
				xlp.MakeNonLinearityByCode(XLPConstants.xlp_NL_TYPE_GENSIM, "R", 1) };
			foreach (XLPNonlinearity n in terms)
			{
				xlp.AddNonLinearityVariable(n, x);
				Assert.Equal(0, xlp.AddNonLinearity(n));
			}
			// Row R holds only terms that are not evaluated, so it gives EMPTYVAL, and so does an
			// equation that does not exist.
			Assert.Equal(XLPConstants.EMPTYVAL, xlp.EvaluateInitial("R", "X"));
			Assert.Equal(XLPConstants.EMPTYVAL, xlp.EvaluateInitial("NOTHERE", "X"));
			// Linearizing leaves all nine terms in row 0, and the walk below counts them.
			xlp.LinearizeGeneralNonlinear();
			XLPNonLinearModel nlm = xlp.GetNonLinearModelIntf();
			int walked = nlm.RowFirstNonLinearity(0) == null ? 0 : 1;
			while (nlm.RowNextNonLinearity() != null)
				walked++;
			Assert.Equal(terms.Length, walked);
		}

		[Fact]
		public void TrashedTermIsWalkedUntilTheTrashIsEmptied()
		{
			XLPManager xlp = new XLPManager("M");
			XLPEquation e = xlp.NewXLPEquation("E");
			XLPNonlinearity n = xlp.MakeNonLinearityFast(XLPConstants.xlp_NL_TYPE_CONST, e, 7);
			xlp.AddNonLinearity(n);
			// The term is trashed but is still walked, so its coefficient of 7 is read until
			// EmptyNonLinearityTrash removes it.
			xlp.TrashNonLinearity(n);
			XLPNonLinearModel nlm = xlp.GetNonLinearModelIntf();
			Assert.Equal(7, nlm.RowFirstNonLinearity(0).Coefficient);
			xlp.EmptyNonLinearityTrash();
			Assert.Null(nlm.RowFirstNonLinearity(0));
		}
	}

}
