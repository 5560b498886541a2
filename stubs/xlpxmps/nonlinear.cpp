// Replacement of the XLP engine (xlpxmps.dll) written for this project: nonlinear terms, their evaluation and linearization.
#include "xlpxmps.h"
#include <cmath>

// Type codes: XLPConstants' xlp_NL_TYPE_*, and this replacement's own for the makers that have none there.
enum { PROD = 1, LNX = 2, EXPX = 3, CONST = 4, CONSTPROD = 5, GENSIM = 6, BMLEQ = 9, NLEEQ = 11, PROD2 = 19,
	EI = 20, TPERCENT = 21, FLTQB = 22, POW = 23, XPOW = 24, DIVISION = 25, EVAPGDOT = 26, SCD = 27, WRAP = 28 };

API int FindNonLinearityCode(void *p, const char *name, short *code) {
	static const char *names[] = { "XPROD", "LNX", "EXPX", "CONST", "CONSTPROD", "GNREQ", "XPROD2" };
	static const short codes[] = { PROD, LNX, EXPX, CONST, CONSTPROD, GENSIM, PROD2 };
	for (int i = 0; name && i < 7; i++) if (!strcmp(name, names[i])) return setOut(code, codes[i], OK);
	return setOut<short>(code, 0, NOTFOUND);
}

// A term of that type on the equation, made outside the model.
static int makeTerm(void *p, short type, Eqn *e, double c, void **out, std::vector<double> k = {}) {
	Model *m = as<Model>(p);
	if (!m) return setOut<void *>(out, nullptr, BADHANDLE);
	if (!e) return setOut<void *>(out, nullptr, NOTFOUND);
	NL *n = &m->nlStore.emplace_back();
	n->type = type; n->e = e; n->c = c; n->k = k;
	return setOut<void *>(out, n, OK);
}
static NL *made(void **out) { return (NL *)*out; }

API int MakeNonLinearityByName(void *p, const char *name, const char *en, double c, void **out) {
	short code;
	if (FindNonLinearityCode(p, name, &code)) return setOut<void *>(out, nullptr, NOTFOUND);
	return makeTerm(p, code, findEqn(as<Model>(p), en), c, out);
}
API int MakeNonLinearityByCode(void *p, short code, const char *en, double c, void **out) {
	return makeTerm(p, code, findEqn(as<Model>(p), en), c, out);
}
API int MakeNonLinearityFast(void *p, short code, void *e, double c, void **out) {
	return makeTerm(p, code, as<Eqn>(e), c, out);
}
API int MakeNonLinearityLog(void *p, void *e, double c, double add, double threshold, void **out) {
	return makeTerm(p, LNX, as<Eqn>(e), c, out, { add, threshold });
}
API int MakeNonLinearityExp(void *p, void *e, double c, double add, void **out) {
	return makeTerm(p, EXPX, as<Eqn>(e), c, out, { add });
}
API int MakeNonLinearityEI(void *p, void *e, double c, double add, void **out) {
	return makeTerm(p, EI, as<Eqn>(e), c, out, { add });
}
API int MakeNonLinearityTPercent(void *p, void *e, int units, int n, double percent, const double *evapT,
	const int *evapNumbers, void **out) {
	int st = makeTerm(p, TPERCENT, as<Eqn>(e), 1, out, { (double)units, (double)n, percent });
	for (int i = 0; !st && i < n; i++) {
		if (evapT) made(out)->a1.push_back(evapT[i]);
		if (evapNumbers) made(out)->a2.push_back(evapNumbers[i]);
	}
	return st;
}
API int MakeNonLinearityFLTQB(void *p, void *e, void **out) { return makeTerm(p, FLTQB, as<Eqn>(e), 1, out); }
API int MakeNonLinearityPow(void *p, void *e, double c, double power, void **out) {
	return makeTerm(p, POW, as<Eqn>(e), c, out, { power });
}
API int MakeNonLinearityXPow(void *p, void *e, double c, double power, double add, void **out) {
	return makeTerm(p, XPOW, as<Eqn>(e), c, out, { power, add });
}
API int MakeNonLinearityDivision(void *p, void *e, int nDen, int nNum, double lead, const double *den,
	const double *num, void **out) {
	int st = makeTerm(p, DIVISION, as<Eqn>(e), lead, out, { (double)nDen, (double)nNum });
	if (!st && den) made(out)->a1.assign(den, den + nDen);
	if (!st && num) made(out)->a2.assign(num, num + nNum);
	return st;
}
API int MakeNonLinearityEvapGDOT(void *p, void *e, double tSpec, int evapN, void **out) {
	return makeTerm(p, EVAPGDOT, as<Eqn>(e), 1, out, { tSpec, (double)evapN });
}
static int named(int st, void **out, const char *name, short index, const char *text = "") {
	if (!st) { made(out)->name = name ? name : ""; made(out)->index = index; made(out)->text = text ? text : ""; }
	return st;
}
API int MakeNonLinearityFastSCD(void *p, const char *output, short index, void *e, double c, void **out) {
	return named(makeTerm(p, SCD, as<Eqn>(e), c, out), out, output, index);
}
API int SetSCDControl(void *p, void *control) {
	Model *m = as<Model>(p);
	if (!m) return BADHANDLE;
	m->scd = control;
	return OK;
}
API int MakeNonLinearityFastBML(void *p, const char *corr, short index, void *e, double c, void **out) {
	return named(makeTerm(p, BMLEQ, as<Eqn>(e), c, out), out, corr, index);
}
API int MakeNonLinearityFastWRAP(void *p, const char *corr, short index, void *e, double c, void **out) {
	return named(makeTerm(p, WRAP, as<Eqn>(e), c, out), out, corr, index);
}
API int MakeNonLinearityFastNLE(void *p, const char *name, const char *text, void *e, double c, void **out) {
	return named(makeTerm(p, NLEEQ, as<Eqn>(e), c, out), out, name, 0, text);
}

API int AddNonLinearityVariable(void *p, void *nl, void *v) {
	NL *n = as<NL>(nl);
	Var *x = as<Var>(v);
	if (!as<Model>(p) || !n) return BADHANDLE;
	if (!x) return NOTFOUND;
	n->vars.push_back(x);
	return OK;
}
API int AddNonLinearityVariableByName(void *p, void *nl, const char *vn) {
	return AddNonLinearityVariable(p, nl, findVar(as<Model>(p), vn));
}
API int AddNonLinearityValue(void *p, void *nl, double value) {
	NL *n = as<NL>(nl);
	if (!as<Model>(p) || !n) return BADHANDLE;
	n->vals.push_back(value);
	return OK;
}
API int AddNonLinearity(void *p, void *nl) {
	Model *m = as<Model>(p);
	NL *n = as<NL>(nl);
	if (!m || !n || !as<Eqn>(n->e)) return BADHANDLE;
	if (n->added) return OK;
	n->added = 1;
	m->nls.push_back(n);
	n->e->nonlin = 1;
	for (Var *v : n->vars) v->nonlin = 1;
	return OK;
}
API int TrashNonLinearity(void *p, void *nl) {
	NL *n = as<NL>(nl);
	if (!as<Model>(p) || !n) return BADHANDLE;
	n->trash = 1;
	return OK;
}
API int EmptyNonLinearityTrash(void *p) {
	Model *m = as<Model>(p);
	if (!m) return BADHANDLE;
	for (NL *n : std::vector<NL *>(m->nls)) if (n->trash) { n->gone = 1; unlink(m->nls, n); }
	return OK;
}

// The term's value f at the variables' values x; false for the types that are not evaluated here.
static bool termValue(const NL *n, const std::vector<double> &x, double &f) {
	double prod = 1, x0 = x.empty() ? 0 : x[0];
	for (double xi : x) prod *= xi;
	std::vector<double> k = n->k;
	k.resize(std::max<size_t>(k.size(), 2)); // a constant that the maker didn't give reads as 0
	switch (n->type) {
	case PROD: case PROD2: f = n->c * prod; return true;
	case CONST: f = n->c; return true;
	case CONSTPROD: for (double v : n->vals) prod *= v; f = n->c * prod; return true;
	case LNX: {
		double u = x0 + k[0], t = k.size() > 1 ? k[1] : 0;
		f = n->c * (t > 0 && u < t ? std::log(t) + (u - t) / t : std::log(u));
		return true;
	}
	case EXPX: f = n->c * std::exp(x0 + k[0]); return true;
	case POW: f = n->c * std::pow(x0, k[0]); return true;
	case XPOW: f = n->c * std::pow(x0 + k[1], k[0]); return true;
	case DIVISION: {
		size_t nDen = (size_t)k[0];
		double den = 0, num = 0;
		for (size_t i = 0; i < n->a1.size() && i < x.size(); i++) den += n->a1[i] * x[i];
		for (size_t i = 0; i < n->a2.size() && nDen + i < x.size(); i++) num += n->a2[i] * x[nDen + i];
		f = n->c * num / den;
		return true;
	}
	default: return false;
	}
}
static std::vector<double> values(const NL *n) {
	std::vector<double> x;
	for (Var *v : n->vars) x.push_back(v->value);
	return x;
}
// df/dv at the current values, by a central difference.
static bool termDerivative(const NL *n, const Var *v, double &d) {
	std::vector<double> up = values(n), down = up;
	double h = 1e-6 * std::max(1.0, std::fabs(v->value)), fUp, fDown;
	for (size_t i = 0; i < up.size(); i++) if (n->vars[i] == v) { up[i] += h; down[i] -= h; }
	if (!termValue(n, up, fUp) || !termValue(n, down, fDown)) return false;
	d = (fUp - fDown) / (2 * h);
	return true;
}

API double EvaluateInitial(void *p, const char *en, const char *vn) {
	Model *m = as<Model>(p);
	Eqn *e = findEqn(m, en);
	Var *v = findVar(m, vn);
	if (!e || !v) return EMPTYVAL;
	NZ *z = findNZ(m, e, v);
	double d = z ? z->coef : 0, dTerm;
	for (NL *n : m->nls) {
		if (n->e != e || std::find(n->vars.begin(), n->vars.end(), v) == n->vars.end()) continue;
		if (!termDerivative(n, v, dTerm)) return EMPTYVAL;
		d += dTerm;
	}
	return d;
}

// Each term that can be evaluated gives way to its first-order expansion at the current values.
API int LinearizeGeneralNonlinear(void *p) {
	Model *m = as<Model>(p);
	if (!m) return BADHANDLE;
	for (NL *n : std::vector<NL *>(m->nls)) {
		double f, d;
		if (!termValue(n, values(n), f)) continue;
		std::vector<Var *> seen;
		for (Var *v : n->vars) {
			if (std::find(seen.begin(), seen.end(), v) != seen.end()) continue;
			seen.push_back(v);
			termDerivative(n, v, d);
			addNZ(m, n->e, v, d);
			f -= d * v->value;
		}
		n->e->rhs -= f;
		n->gone = 1;
		unlink(m->nls, n);
	}
	return OK;
}

API int GetNonLinearModelIntf(void *p, void **out) {
	Model *m = as<Model>(p);
	return setOut<void *>(out, m ? &m->nlWalk : nullptr, m ? OK : BADHANDLE);
}
API void RowFrstNonLinearityObject(void *p, int row, void **out) {
	Walk *w = as<Walk>(p);
	if (w) {
		w->items.clear(); w->pos = 0;
		for (NL *n : w->m->nls) if (n->e->index == row) w->items.push_back(n);
	}
	setOut(out, walkNext(w), 0);
}
API void RowNextNonLinearityObject(void *p, void **out) { setOut(out, walkNext(as<Walk>(p)), 0); }
API void GetFirstBiLinearVarEqn(void *p, int row, int col, void **out) {
	Walk *w = as<Walk>(p);
	for (NL *n : w ? w->m->nls : std::vector<NL *>())
		if (n->type == PROD && n->e->index == row && n->vars.size() == 2 &&
			(n->vars[0]->index == col || n->vars[1]->index == col)) { setOut<void *>(out, n, 0); return; }
	setOut<void *>(out, nullptr, 0);
}
API void GetFirstNLConstant(void *p, double *c) { NL *n = as<NL>(p); setOut(c, n ? n->c : 0.0, 0); }
