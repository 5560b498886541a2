// Replacement of the XLP engine (xlpxmps.dll) written for this project: the model store (models, variables, equations, entries).
#include "xlpxmps.h"

Var *findVar(Model *m, const char *name) {
	if (m && name) for (Var *v : m->vars) if (v->name == name) return v;
	return nullptr;
}
Eqn *findEqn(Model *m, const char *name) {
	if (m && name) for (Eqn *e : m->eqns) if (e->name == name) return e;
	return nullptr;
}
Var *newVar(Model *m, const std::string &name) {
	Var *v = &m->varStore.emplace_back();
	v->name = name; v->index = m->nextVar++;
	m->vars.push_back(v);
	return v;
}
Eqn *newEqn(Model *m, const std::string &name) {
	Eqn *e = &m->eqnStore.emplace_back();
	e->name = name; e->index = m->nextEqn++;
	m->eqns.push_back(e);
	return e;
}
NZ *findNZ(Model *m, Eqn *e, Var *v) {
	for (NZ *z : m->nzs) if (z->e == e && z->v == v) return z;
	return nullptr;
}
NZ *addNZ(Model *m, Eqn *e, Var *v, double coef) {
	NZ *z = findNZ(m, e, v);
	if (z) { z->coef += coef; return z; }
	z = &m->nzStore.emplace_back();
	z->e = e; z->v = v; z->coef = coef;
	m->nzs.push_back(z);
	return z;
}

API int CreateXLPObject(void **out) { return setOut<void *>(out, new Model, OK); }
API int ReleaseXLPObject(void *p) {
	Model *m = as<Model>(p);
	if (!m) return BADHANDLE;
	delete m;
	return OK;
}
API int GetXLPBuilder(void *p, void **out) {
	Model *m = as<Model>(p);
	return setOut<void *>(out, m, m ? OK : BADHANDLE);
}
API int SetXLPModelName(void *p, const char *name) {
	Model *m = as<Model>(p);
	if (!m || !name) return BADHANDLE;
	m->name = name;
	return OK;
}
API int PutOptionTable(void *p, const char *name, const char *value) {
	Model *m = as<Model>(p);
	if (!m || !name || !value) return BADHANDLE;
	for (auto &o : m->options) if (o.first == name) { o.second = value; return OK; }
	m->options.emplace_back(name, value);
	return OK;
}
API void SetHybridModel(void *p, int hybrid) { if (Model *m = as<Model>(p)) m->hybrid = hybrid != 0; }
API int IsHybridModel(void *p) { Model *m = as<Model>(p); return m ? m->hybrid : 0; }

// Variables: a call without "New" finds the name first; a "New" call always adds.
static Var *makeVar(void *p, const char *name, bool lookUp) {
	Model *m = as<Model>(p);
	if (!m || !name) return nullptr;
	Var *v = lookUp ? findVar(m, name) : nullptr;
	return v ? v : newVar(m, name);
}
API int MakeAddVariable(void *p, const char *name) { return makeVar(p, name, true) ? OK : BADHANDLE; }
API int MakeAddVariableNew(void *p, const char *name) { return makeVar(p, name, false) ? OK : BADHANDLE; }
API int MakeAddReturnVariable(void *p, const char *name, void **out) {
	Var *v = makeVar(p, name, true);
	return setOut<void *>(out, v, v ? OK : BADHANDLE);
}
API int MakeAddReturnVariableNew(void *p, const char *name, void **out) {
	Var *v = makeVar(p, name, false);
	return setOut<void *>(out, v, v ? OK : BADHANDLE);
}
API int MakeAddVarTypeNew(void *p, const char *name, double value, double lo, double up, int type) {
	Var *v = makeVar(p, name, false);
	if (!v) return BADHANDLE;
	v->value = value; v->lo = lo; v->up = up; v->type = type;
	return OK;
}
API int MakeAddVarNew(void *p, const char *name, double value, double lo, double up) {
	return MakeAddVarTypeNew(p, name, value, lo, up, 1);
}

// Equations
static Eqn *makeEqn(void *p, const char *name, bool lookUp) {
	Model *m = as<Model>(p);
	if (!m || !name) return nullptr;
	Eqn *e = lookUp ? findEqn(m, name) : nullptr;
	return e ? e : newEqn(m, name);
}
API int MakeAddEquation(void *p, const char *name) { return makeEqn(p, name, true) ? OK : BADHANDLE; }
API int MakeAddEquationNew(void *p, const char *name) { return makeEqn(p, name, false) ? OK : BADHANDLE; }
API int MakeAddReturnEquation(void *p, const char *name, void **out) {
	Eqn *e = makeEqn(p, name, true);
	return setOut<void *>(out, e, e ? OK : BADHANDLE);
}
API int MakeAddReturnEquationNew(void *p, const char *name, void **out) {
	Eqn *e = makeEqn(p, name, false);
	return setOut<void *>(out, e, e ? OK : BADHANDLE);
}
// The row's type and rhs from the range [rhsMin, rhsMax] of its activity.
static int eqnFromRange(Eqn *e, double rhsMin, double rhsMax) {
	if (!e) return BADHANDLE;
	bool openLo = rhsMin <= INFLO, openUp = rhsMax >= INFUP;
	e->range = 0;
	if (rhsMin == rhsMax) { e->type = 2; e->rhs = rhsMin; }
	else if (openLo && openUp) { e->type = 5; e->rhs = 0; }
	else if (openLo) { e->type = 3; e->rhs = rhsMax; }
	else { e->type = 4; e->rhs = rhsMin; e->range = openUp ? 0 : rhsMax - rhsMin; }
	return OK;
}
API int MakeAddEqn(void *p, const char *name, double rhsMin, double rhsMax) {
	return eqnFromRange(makeEqn(p, name, true), rhsMin, rhsMax);
}
API int MakeAddEqnNew(void *p, const char *name, double rhsMin, double rhsMax) {
	return eqnFromRange(makeEqn(p, name, false), rhsMin, rhsMax);
}

// Entries: a MakeAdd adds its coefficient to the pair's entry; SetLinearNonZeroEntry replaces it.
static int entry(void *p, Eqn *e, Var *v, double coef, bool replace, void **out) {
	Model *m = as<Model>(p);
	if (!m) return setOut<void *>(out, nullptr, BADHANDLE);
	if (!e || !v) return setOut<void *>(out, nullptr, NOTFOUND);
	NZ *z = addNZ(m, e, v, replace ? 0 : coef);
	if (replace) z->coef = coef;
	return setOut<void *>(out, z, OK);
}
API int MakeAddReturnLinearNonZero(void *p, const char *en, const char *vn, double coef, void **out) {
	Model *m = as<Model>(p);
	return entry(p, findEqn(m, en), findVar(m, vn), coef, false, out);
}
API int MakeAddLinearNonZero(void *p, const char *en, const char *vn, double coef) {
	return MakeAddReturnLinearNonZero(p, en, vn, coef, nullptr);
}
API int MakeAddReturnLinearNonZeroNew(void *p, void *e, void *v, double coef, void **out) {
	return entry(p, as<Eqn>(e), as<Var>(v), coef, false, out);
}
API int SetLinearNonZeroEntry(void *p, void *e, void *v, double coef) {
	return entry(p, as<Eqn>(e), as<Var>(v), coef, true, nullptr);
}
API int FindNonZeroObject(void *p, void *e, void *v, void **out) {
	Model *m = as<Model>(p);
	NZ *z = m ? findNZ(m, as<Eqn>(e), as<Var>(v)) : nullptr;
	return setOut<void *>(out, z, z ? OK : NOTFOUND);
}
API int GetNZVarEqnObjects(void *p, void **e, void **v) {
	NZ *z = as<NZ>(p);
	setOut<void *>(e, z ? z->e : nullptr, OK);
	return setOut<void *>(v, z ? z->v : nullptr, z ? OK : BADHANDLE);
}
API int GetCoefficient(void *p, double *coef) {
	NZ *z = as<NZ>(p);
	return setOut(coef, z ? z->coef : 0.0, z ? OK : BADHANDLE);
}

API int FindVariableObject(void *p, const char *name, void **out) {
	Var *v = findVar(as<Model>(p), name);
	return setOut<void *>(out, v, v ? OK : NOTFOUND);
}
API int FindEquationObject(void *p, const char *name, void **out) {
	Eqn *e = findEqn(as<Model>(p), name);
	return setOut<void *>(out, e, e ? OK : NOTFOUND);
}

// Attributes of variables and equations.
#define GET(T, Fn, Ty, field) \
	API int Fn##Get(void *p, Ty *x) { T *o = as<T>(p); return setOut(x, o ? (Ty)o->field : (Ty)0, o ? OK : BADHANDLE); }
#define SET(T, Fn, Ty, field) \
	API int Fn##Set(void *p, Ty x) { T *o = as<T>(p); if (!o) return BADHANDLE; o->field = x; return OK; }
#define PROP(T, Fn, Ty, field) GET(T, Fn, Ty, field) SET(T, Fn, Ty, field)
PROP(Var, VarValue, double, value)
PROP(Var, VarLowerBnd, double, lo)
PROP(Var, VarUpperBnd, double, up)
PROP(Var, VarTempLowerBnd, double, tlo)
PROP(Var, VarType, int, type)
PROP(Var, VarStatus, short, status)
PROP(Var, VarNonlin, int, nonlin)
GET(Var, VarIndex, int, index)
PROP(Eqn, EqnRHS, double, rhs)
PROP(Eqn, EqnRange, double, range)
PROP(Eqn, EqnScale, double, scale)
PROP(Eqn, EqnType, int, type)
GET(Eqn, EqnNonlin, int, nonlin)
GET(Eqn, EqnIndex, int, index)

API int VarNameGet(void *p, char *buf) {
	Var *v = as<Var>(p);
	put(v ? v->name : "", buf, 128);
	return v ? OK : BADHANDLE;
}
API int EqnNameGet(void *p, char *buf) {
	Eqn *e = as<Eqn>(p);
	put(e ? e->name : "", buf, 128);
	return e ? OK : BADHANDLE;
}
SET(Var, VarName, const char *, name)
SET(Eqn, EqnName, const char *, name)
