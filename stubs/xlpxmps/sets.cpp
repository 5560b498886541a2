// Replacement of the XLP engine (xlpxmps.dll) written for this project: special ordered sets, removal,
// processing, collections, matrix walks and name screening.
#include "xlpxmps.h"

API int MakeSpecialOrderedSet(void *p, const char *name, short type, void **out) {
	Model *m = as<Model>(p);
	if (!m || !name) return setOut<void *>(out, nullptr, BADHANDLE);
	SOS *s = &m->sosStore.emplace_back();
	s->name = name; s->type = type;
	return setOut<void *>(out, s, OK);
}
API int AddSpecialOrderedSetVariable(void *p, void *sos, void *v) {
	SOS *s = as<SOS>(sos);
	Var *x = as<Var>(v);
	if (!as<Model>(p) || !s || !x) return BADHANDLE;
	s->vars.push_back(x);
	return OK;
}
API int AddSpecialOrderedSet(void *p, void *sos) {
	Model *m = as<Model>(p);
	SOS *s = as<SOS>(sos);
	if (!m || !s) return BADHANDLE;
	if (!s->added) m->sets.push_back(s);
	s->added = 1;
	return OK;
}
API int FindSpecialOrderedSet(void *p, const char *name, void **out) {
	Model *m = as<Model>(p);
	for (SOS *s : m && name ? m->sets : std::vector<SOS *>()) if (s->name == name) return setOut<void *>(out, s, OK);
	return setOut<void *>(out, nullptr, NOTFOUND);
}

static void removeNZ(Model *m, NZ *z) { z->gone = 1; unlink(m->nzs, z); }
static void removeNL(Model *m, NL *n) { n->gone = 1; unlink(m->nls, n); }

// A variable leaves the model with its entries, and leaves every collection, set and term.
API int EliminateVariable(void *p, void *v) {
	Model *m = as<Model>(p);
	Var *x = as<Var>(v);
	if (!m) return BADHANDLE;
	if (!x) return NOTFOUND;
	for (NZ *z : std::vector<NZ *>(m->nzs)) if (z->v == x) removeNZ(m, z);
	for (VarColl *c : m->colls) unlink(c->own, x);
	for (SOS &s : m->sosStore) s.vars.erase(std::remove(s.vars.begin(), s.vars.end(), x), s.vars.end());
	for (NL &n : m->nlStore) n.vars.erase(std::remove(n.vars.begin(), n.vars.end(), x), n.vars.end());
	x->gone = 1;
	unlink(m->vars, x);
	return OK;
}
API int EliminateVariableByName(void *p, const char *name) {
	return EliminateVariable(p, findVar(as<Model>(p), name));
}
API int EliminateEquation(void *p, void *e) {
	Model *m = as<Model>(p);
	Eqn *q = as<Eqn>(e);
	if (!m) return BADHANDLE;
	if (!q) return NOTFOUND;
	for (NZ *z : std::vector<NZ *>(m->nzs)) if (z->e == q) removeNZ(m, z);
	for (NL *n : std::vector<NL *>(m->nls)) if (n->e == q) removeNL(m, n);
	q->gone = 1;
	unlink(m->eqns, q);
	return OK;
}
API int EliminateEquationByName(void *p, const char *name) {
	return EliminateEquation(p, findEqn(as<Model>(p), name));
}

static NZ *entryByNames(Model *m, const char *en, const char *vn) {
	Eqn *e = findEqn(m, en);
	Var *v = findVar(m, vn);
	return e && v ? findNZ(m, e, v) : nullptr;
}
API int RemoveNonZero(void *p, void *nz) {
	Model *m = as<Model>(p);
	NZ *z = as<NZ>(nz);
	if (!m || !z) return BADHANDLE;
	removeNZ(m, z);
	return OK;
}
API int RemoveNonZeroByNames(void *p, const char *en, const char *vn) {
	NZ *z = entryByNames(as<Model>(p), en, vn);
	return z ? RemoveNonZero(p, z) : NOTFOUND;
}
API int TrashNonZero(void *p, void *nz) {
	NZ *z = as<NZ>(nz);
	if (!as<Model>(p) || !z) return BADHANDLE;
	z->trash = 1;
	return OK;
}
API int TrashNonZeroByNames(void *p, const char *en, const char *vn) {
	NZ *z = entryByNames(as<Model>(p), en, vn);
	return z ? TrashNonZero(p, z) : NOTFOUND;
}
API int EmptyNonZeroTrash(void *p) {
	Model *m = as<Model>(p);
	if (!m) return BADHANDLE;
	for (NZ *z : std::vector<NZ *>(m->nzs)) if (z->trash) removeNZ(m, z);
	return OK;
}

API int ReIndexConnectionEqn(void *p) {
	Model *m = as<Model>(p);
	if (!m) return BADHANDLE;
	m->nextEqn = 0;
	for (Eqn *e : m->eqns) e->index = m->nextEqn++;
	return OK;
}
// Both trashes emptied, variables and equations renumbered, nonlinear flags set from the added terms.
API int ProcessFullCollection(void *p) {
	Model *m = as<Model>(p);
	if (!m) return BADHANDLE;
	EmptyNonZeroTrash(p);
	for (NL *n : std::vector<NL *>(m->nls)) if (n->trash) removeNL(m, n);
	m->nextVar = 0;
	for (Var *v : m->vars) v->index = m->nextVar++;
	for (NL *n : m->nls) {
		n->e->nonlin = 1;
		for (Var *v : n->vars) v->nonlin = 1;
	}
	return ReIndexConnectionEqn(p);
}

// Named variable collections.
static VarColl *findColl(Model *m, const char *name) {
	if (m && name) for (VarColl *c : m->colls) if (c->name == name) return c;
	return nullptr;
}
API int MakeAddReturnNamedVarCollection(void *p, const char *name, void **out) {
	Model *m = as<Model>(p);
	if (!m || !name) return setOut<void *>(out, nullptr, BADHANDLE);
	VarColl *c = findColl(m, name);
	if (!c) {
		c = &m->collStore.emplace_back();
		c->m = m; c->name = name;
		m->colls.push_back(c);
	}
	return setOut<void *>(out, c, OK);
}
API int AddVariableToNamedVarCollection(void *p, void *coll, void *v) {
	VarColl *c = as<VarColl>(coll);
	Var *x = as<Var>(v);
	if (!as<Model>(p) || !c) return BADHANDLE;
	if (!x) return NOTFOUND;
	if (std::find(c->own.begin(), c->own.end(), x) == c->own.end()) c->own.push_back(x);
	return OK;
}
API int AddVarByNameToNamedVarCollection(void *p, const char *name, const char *vn) {
	Model *m = as<Model>(p);
	VarColl *c = findColl(m, name);
	return c ? AddVariableToNamedVarCollection(p, c, findVar(m, vn)) : NOTFOUND;
}
API int RemoveNamedVarCollection(void *p, const char *name) {
	Model *m = as<Model>(p);
	VarColl *c = findColl(m, name);
	if (!c) return NOTFOUND;
	c->gone = 1;
	unlink(m->colls, c);
	return OK;
}
API int FindNamedVarCollection(void *p, const char *name, void **out) {
	VarColl *c = findColl(as<Model>(p), name);
	return setOut<void *>(out, c, c ? OK : NOTFOUND);
}
API int GetVariableCollectionIntf(void *p, void **out) {
	Model *m = as<Model>(p);
	return setOut<void *>(out, m ? &m->allVars : nullptr, m ? OK : BADHANDLE);
}
API int GetEquationCollectionIntf(void *p, void **out) {
	Model *m = as<Model>(p);
	return setOut<void *>(out, m ? &m->allEqns : nullptr, m ? OK : BADHANDLE);
}
API int GetDirection(void *p, short *dir) {
	VarColl *c = as<VarColl>(p);
	return setOut<short>(dir, c ? c->dir : 0, c ? OK : BADHANDLE);
}
API int SetDirection(void *p, short dir) {
	VarColl *c = as<VarColl>(p);
	if (!c) return BADHANDLE;
	c->dir = dir;
	return OK;
}
API int NumberOfVariables(void *p, int *n) { VarColl *c = as<VarColl>(p); return setOut(n, c ? (int)c->items().size() : 0, c ? OK : BADHANDLE); }
API int NumberOfEquations(void *p, int *n) { EqnColl *c = as<EqnColl>(p); return setOut(n, c ? (int)c->items().size() : 0, c ? OK : BADHANDLE); }
// The name at the collection's cursor; nonzero past the end.
template <class C> int nextName(C *c, char *buf, bool first) {
	if (!c) return BADHANDLE;
	if (first) c->pos = 0;
	if (c->pos >= c->items().size()) return NOTFOUND;
	put(c->items()[c->pos++]->name, buf, 128);
	return OK;
}
API int FrstVariableName(void *p, char *buf) { return nextName(as<VarColl>(p), buf, true); }
API int NextVariableName(void *p, char *buf) { return nextName(as<VarColl>(p), buf, false); }
API int FrstEquationName(void *p, char *buf) { return nextName(as<EqnColl>(p), buf, true); }
API int NextEquationName(void *p, char *buf) { return nextName(as<EqnColl>(p), buf, false); }

// Matrix walks: the entries of the row or column with that index, in order.
API int GetMatrixIntf(void *p, void **out) {
	Model *m = as<Model>(p);
	return setOut<void *>(out, m ? &m->matWalk : nullptr, m ? OK : BADHANDLE);
}
static void walkFirst(void *p, int index, bool row, void **out) {
	Walk *w = as<Walk>(p);
	if (w) {
		w->items.clear(); w->pos = 0;
		for (NZ *z : w->m->nzs) if ((row ? z->e->index : z->v->index) == index) w->items.push_back(z);
	}
	setOut(out, walkNext(w), 0);
}
API void RowFrstNonZeroObject(void *p, int row, void **out) { walkFirst(p, row, true, out); }
API void ColFrstNonZeroObject(void *p, int col, void **out) { walkFirst(p, col, false, out); }
API void RowNextNonZeroObject(void *p, void **out) { setOut(out, walkNext(as<Walk>(p)), 0); }
API void ColNextNonZeroObject(void *p, void **out) { setOut(out, walkNext(as<Walk>(p)), 0); }

// The name with each character outside 33-126 replaced by '_' (a UTF-8 character counts once).
API void NameScreen(void *, const char *name, char *buf) {
	std::string s;
	for (const unsigned char *c = (const unsigned char *)name; c && *c; c++)
		if (*c < 0x80 || *c >= 0xC0) s += *c >= 33 && *c <= 126 ? (char)*c : '_';
	put(s, buf, 256);
}
