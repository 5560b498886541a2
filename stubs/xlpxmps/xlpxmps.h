// Replacement of the XLP engine (xlpxmps.dll) written for this project: the structures and helpers that its parts share.
#pragma once
#include <algorithm>
#include <cstdlib>
#include <cstring>
#include <deque>
#include <string>
#include <vector>

#define API extern "C" __attribute__((visibility("default")))

enum Status { OK = 0, BADHANDLE = 1, NOTFOUND = 2, BADFILE = 3 };
const double INFLO = -1e20, INFUP = 1e20, EMPTYVAL = 1e30;

// Every object starts with its kind tag; a gone object keeps its memory until its owner is released.
template <int K> struct Tagged { int kind = K; int gone = 0; static const int KIND = K; };

struct Var : Tagged<0x58501> {
	std::string name; int index = 0; double value = 0, lo = 0, up = INFUP, tlo = 0;
	int type = 1; short status = 1; int nonlin = 0, soft = 0;
};
struct Eqn : Tagged<0x58502> {
	std::string name; int index = 0; int type = 2; double rhs = 0, range = 0, scale = 1; int nonlin = 0;
};
struct NZ : Tagged<0x58503> { Eqn *e = nullptr; Var *v = nullptr; double coef = 0; int trash = 0; };
// A nonlinear term: its maker's constants k, arrays a1 and a2, and name, text and index (see nonlinear.cpp).
struct NL : Tagged<0x58504> {
	short type = 0; Eqn *e = nullptr; double c = 0; std::vector<Var *> vars; std::vector<double> vals;
	std::vector<double> k, a1, a2; std::string name, text; short index = 0; int added = 0, trash = 0;
};
// A cursor over a list of objects (the row walks of the matrix and of the nonlinear model).
struct Model;
struct Walk : Tagged<0x58505> { Model *m = nullptr; std::vector<void *> items; size_t pos = 0; };
struct SOS : Tagged<0x58506> { std::string name; short type = 0; std::vector<Var *> vars; int added = 0; };
// A collection of variables or equations: a named one holds its own, the model's "all" ones read the model's lists.
template <class T, int K> struct Coll : Tagged<K> {
	Model *m = nullptr; int all = 0; std::string name; std::vector<T *> own; short dir = 0; size_t pos = 0;
	std::vector<T *> &items();
};
// A nonlinear block's manifest, the block, and an instance of a BML correlation (see blocks.cpp).
struct Manifest : Tagged<0x5850B> {
	std::string inst, file, dir, script, appdf, amf, tags; int type = 0, delay = 0, iomap = 0, solver = 0;
};
struct Block : Tagged<0x5850C> { Manifest *manifest = nullptr; int initialized = 0, constructed = 0; };
struct BML : Tagged<0x5850D> {
	int n = 0, derivative = 0, forward = 0; double monotone = 0; std::vector<double> coef, in, out, deriv;
};
typedef Coll<Var, 0x58507> VarColl;
typedef Coll<Eqn, 0x58508> EqnColl;

struct Model : Tagged<0x58500> {
	std::string name; std::vector<std::pair<std::string, std::string>> options; int hybrid = 0;
	std::deque<Var> varStore; std::deque<Eqn> eqnStore; std::deque<NZ> nzStore;
	std::vector<Var *> vars; std::vector<Eqn *> eqns; std::vector<NZ *> nzs;
	int nextVar = 0, nextEqn = 0;
	std::deque<NL> nlStore; std::vector<NL *> nls; Walk nlWalk; void *scd = nullptr;
	std::deque<SOS> sosStore; std::vector<SOS *> sets;
	std::deque<VarColl> collStore; std::vector<VarColl *> colls; VarColl allVars; EqnColl allEqns; Walk matWalk;
	std::deque<Manifest> manifestStore; std::deque<Block> blockStore; std::vector<Block *> blocks;
	std::deque<BML> bmlStore; std::vector<BML *> bmls;
	Model() { nlWalk.m = matWalk.m = allVars.m = allEqns.m = this; allVars.all = allEqns.all = 1; }
};

template <> inline std::vector<Var *> &VarColl::items() { return all ? m->vars : own; }
template <> inline std::vector<Eqn *> &EqnColl::items() { return all ? m->eqns : own; }

// The live object of that kind behind a handle, or NULL.
template <class T> T *as(const void *p) {
	T *o = (T *)p;
	return o && o->kind == T::KIND && !o->gone ? o : nullptr;
}
template <class T> int setOut(T *out, T value, int status) { if (out) *out = value; return status; }
inline void put(const std::string &s, char *buf, size_t size) {
	if (!buf) return;
	size_t n = s.size() < size - 1 ? s.size() : size - 1;
	memcpy(buf, s.data(), n); buf[n] = 0;
}
inline void *walkNext(Walk *w) { return w && w->pos < w->items.size() ? w->items[w->pos++] : nullptr; }
template <class T> void unlink(std::vector<T *> &list, T *o) {
	for (size_t i = 0; i < list.size(); i++) if (list[i] == o) { list.erase(list.begin() + i); return; }
}

Var *findVar(Model *m, const char *name);
Eqn *findEqn(Model *m, const char *name);
Var *newVar(Model *m, const std::string &name);
Eqn *newEqn(Model *m, const std::string &name);
NZ *findNZ(Model *m, Eqn *e, Var *v);
NZ *addNZ(Model *m, Eqn *e, Var *v, double coef);
extern "C" int MakeAddReturnNamedVarCollection(void *p, const char *name, void **out);
extern "C" int AddVariableToNamedVarCollection(void *p, void *coll, void *v);
extern "C" int RemoveNonZero(void *p, void *nz);
extern "C" int PutOptionTable(void *p, const char *name, const char *value);
std::string esc(const std::string &s);
std::string unesc(const std::string &s);
int writeText(const char *path, const std::string &text);
