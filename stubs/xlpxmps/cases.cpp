// Replacement of the XLP engine (xlpxmps.dll) written for this project: cases of edits on a model, and their
// collections.
#include "xlpxmps.h"
#include <fstream>
#include <sstream>

enum { VALUE, BOUND, VTYPE, RHS, RANGE, ETYPE, COEF, COEFNZ, NLCOEF, VECTOR, OPTION };
static const char *kinds[] = { "VALUE", "BOUND", "VTYPE", "RHS", "RANGE", "ETYPE", "COEF", "COEF", "NLCOEF", "VECTOR", "OPTION" };

// An edit: its item(s) a and b, the new value (or values, or option name and text) and what applying it replaced.
struct Edit {
	int kind; void *a = nullptr, *b = nullptr; short bnd = 0; double value = 0; std::vector<double> values;
	std::string name, text, oldText; std::vector<double> old; int made = 0, done = 0;
};
struct Case : Tagged<0x58509> { Model *m = nullptr; int id = 0; std::string name, desc; std::vector<Edit> edits; int applied = 0; };
struct CaseColl : Tagged<0x5850A> { Model *m = nullptr; std::vector<Case *> cases; };

API int CreateXLPCaseMgr(void *p, int id, const char *name, const char *desc, void **out) {
	Model *m = as<Model>(p);
	if (!m) return setOut<void *>(out, nullptr, BADHANDLE);
	Case *c = new Case;
	c->m = m; c->id = id; c->name = name ? name : ""; c->desc = desc ? desc : "";
	return setOut<void *>(out, c, OK);
}
static int record(void *p, Edit d, bool itemNeeded = true) {
	Case *c = as<Case>(p);
	if (!c || (itemNeeded && !d.a)) return BADHANDLE;
	c->edits.push_back(d);
	return OK;
}
API int AddVarValueEdit(void *c, void *v, double x) { return record(c, { VALUE, as<Var>(v), nullptr, 0, x }); }
API int AddVarBoundEdit(void *c, void *v, short bnd, double x) { return record(c, { BOUND, as<Var>(v), nullptr, bnd, x }); }
API int AddVarTypeEdit(void *c, void *v, short type) { return record(c, { VTYPE, as<Var>(v), nullptr, 0, (double)type }); }
API int AddEqnRHSEdit(void *c, void *e, double x) { return record(c, { RHS, as<Eqn>(e), nullptr, 0, x }); }
API int AddEqnRangeEdit(void *c, void *e, double x) { return record(c, { RANGE, as<Eqn>(e), nullptr, 0, x }); }
API int AddEqnTypeEdit(void *c, void *e, short type) { return record(c, { ETYPE, as<Eqn>(e), nullptr, 0, (double)type }); }
API int AddMatrixCoeffEdit(void *c, void *e, void *v, double x) {
	return as<Var>(v) ? record(c, { COEF, as<Eqn>(e), as<Var>(v), 0, x }) : BADHANDLE;
}
API int AddMatrixCoeffEditNZ(void *c, void *z, double x) { return record(c, { COEFNZ, as<NZ>(z), nullptr, 0, x }); }
API int AddMatrixNonLinearityCoeffEdit(void *c, void *n, double x) { return record(c, { NLCOEF, as<NL>(n), nullptr, 0, x }); }
API int AddInitialVectorEdits(void *p, const double *values) {
	Case *c = as<Case>(p);
	if (!c || !values) return BADHANDLE;
	return record(c, { VECTOR, nullptr, nullptr, 0, 0, std::vector<double>(values, values + c->m->vars.size()) }, false);
}
API int AddOptionTableEdit(void *c, const char *name, const char *value) {
	if (!name || !value) return BADHANDLE;
	Edit d { OPTION };
	d.name = name; d.text = value;
	return record(c, d, false);
}

// The number that an edit sets, or NULL when its item is gone.
static double *target(Model *m, Edit &d) {
	Var *v = as<Var>(d.a);
	Eqn *e = as<Eqn>(d.a);
	switch (d.kind) {
	case VALUE: return v ? &v->value : nullptr;
	case RHS: return e ? &e->rhs : nullptr;
	case RANGE: return e ? &e->range : nullptr;
	case NLCOEF: return as<NL>(d.a) ? &((NL *)d.a)->c : nullptr;
	case COEFNZ: return as<NZ>(d.a) ? &((NZ *)d.a)->coef : nullptr;
	case COEF: {
		NZ *z = e && as<Var>(d.b) ? findNZ(m, e, (Var *)d.b) : nullptr;
		return z ? &z->coef : nullptr;
	}
	}
	return nullptr;
}
static void applyEdit(Model *m, Edit &d) {
	Var *v = as<Var>(d.a);
	Eqn *e = as<Eqn>(d.a);
	d.old.clear();
	d.made = 0;
	if (d.kind == COEF && e && as<Var>(d.b) && !findNZ(m, e, (Var *)d.b)) { addNZ(m, e, (Var *)d.b, 0); d.made = 1; }
	if (double *x = target(m, d)) { d.old = { *x }; *x = d.value; }
	else if (d.kind == BOUND && v) {
		d.old = { v->lo, v->up };
		if (d.bnd <= 0) v->lo = d.value;
		if (d.bnd >= 0) v->up = d.value;
	} else if (d.kind == VTYPE && v) { d.old = { (double)v->type }; v->type = (int)d.value; }
	else if (d.kind == ETYPE && e) { d.old = { (double)e->type }; e->type = (int)d.value; }
	else if (d.kind == VECTOR)
		for (size_t i = 0; i < d.values.size() && i < m->vars.size(); i++) {
			d.old.push_back(m->vars[i]->value);
			m->vars[i]->value = d.values[i];
		}
	else if (d.kind == OPTION) {
		auto it = std::find_if(m->options.begin(), m->options.end(), [&](auto &o) { return o.first == d.name; });
		d.made = it == m->options.end();
		if (d.made) m->options.emplace_back(d.name, d.text);
		else { d.oldText = it->second; it->second = d.text; }
	}
	d.done = !d.old.empty() || d.kind == OPTION;
}
static void unapplyEdit(Model *m, Edit &d) {
	Var *v = as<Var>(d.a);
	Eqn *e = as<Eqn>(d.a);
	if (!d.done) return;
	if (d.kind == COEF && d.made) { if (e && as<Var>(d.b)) RemoveNonZero(m, findNZ(m, e, (Var *)d.b)); }
	else if (double *x = target(m, d)) *x = d.old[0];
	else if (d.kind == BOUND && v) { if (d.bnd <= 0) v->lo = d.old[0]; if (d.bnd >= 0) v->up = d.old[1]; }
	else if (d.kind == VTYPE && v) v->type = (int)d.old[0];
	else if (d.kind == ETYPE && e) e->type = (int)d.old[0];
	else if (d.kind == VECTOR) for (size_t i = 0; i < d.old.size() && i < m->vars.size(); i++) m->vars[i]->value = d.old[i];
	else if (d.kind == OPTION) {
		auto it = std::find_if(m->options.begin(), m->options.end(), [&](auto &o) { return o.first == d.name; });
		if (it != m->options.end() && d.made) m->options.erase(it);
		else if (it != m->options.end()) it->second = d.oldText;
	}
}
API int ApplyCase(void *p) {
	Case *c = as<Case>(p);
	if (!c || c->applied || !as<Model>(c->m)) return BADHANDLE;
	for (Edit &d : c->edits) applyEdit(c->m, d);
	c->applied = 1;
	return OK;
}
API int UnApplyCase(void *p) {
	Case *c = as<Case>(p);
	if (!c || !c->applied || !as<Model>(c->m)) return BADHANDLE;
	for (size_t i = c->edits.size(); i-- > 0;) unapplyEdit(c->m, c->edits[i]);
	c->applied = 0;
	return OK;
}

API int CreateXLPCaseCollection(void *p, void **out) {
	Model *m = as<Model>(p);
	if (!m) return setOut<void *>(out, nullptr, BADHANDLE);
	CaseColl *k = new CaseColl;
	k->m = m;
	return setOut<void *>(out, k, OK);
}
API int AddXLPCaseToCollection(void *p, void *c) {
	CaseColl *k = as<CaseColl>(p);
	if (!k || !as<Case>(c)) return BADHANDLE;
	if (std::find(k->cases.begin(), k->cases.end(), (Case *)c) == k->cases.end()) k->cases.push_back((Case *)c);
	return OK;
}
static Case *findCase(void *p, int id) {
	CaseColl *k = as<CaseColl>(p);
	for (Case *c : k ? k->cases : std::vector<Case *>()) if (c->id == id) return c;
	return nullptr;
}
API int ApplyCaseNumber(void *p, int id) { Case *c = findCase(p, id); return c ? ApplyCase(c) : NOTFOUND; }
API int UnApplyCaseNumber(void *p, int id) { Case *c = findCase(p, id); return c ? UnApplyCase(c) : NOTFOUND; }
API int DestroyXLPCaseCollection(void *p) {
	CaseColl *k = as<CaseColl>(p);
	if (!k) return BADHANDLE;
	for (Case *c : k->cases) delete c;
	delete k;
	return OK;
}

// A case and its edits as text, items by name: a term by its row's name and its place among the row's terms.
static std::string render(CaseColl *k) {
	std::ostringstream o;
	o.precision(17);
	for (Case *c : k->cases) {
		o << "CASE " << c->id << ' ' << esc(c->name) << ' ' << esc(c->desc) << '\n';
		for (Edit &d : c->edits) {
			std::string n1, n2;
			NL *n = as<NL>(d.a);
			NZ *z = as<NZ>(d.a);
			if (Var *v = as<Var>(d.a)) n1 = v->name;
			if (Eqn *e = as<Eqn>(d.a)) n1 = e->name;
			if (Var *v = as<Var>(d.b)) n2 = v->name;
			if (z) { n1 = z->e->name; n2 = z->v->name; }
			if (n) {
				n1 = n->e->name;
				int place = 0;
				for (NL *t : k->m->nls) if (t == n) break; else place += t->e == n->e;
				n2 = std::to_string(place);
			}
			o << "  " << kinds[d.kind] << ' ' << esc(n1) << ' ' << esc(n2) << ' ' << d.bnd << ' ' << d.value << ' '
			  << esc(d.kind == OPTION ? d.name : "") << ' ' << esc(d.text) << ' ' << d.values.size();
			for (double x : d.values) o << ' ' << x;
			o << '\n';
		}
	}
	return o.str();
}
API int DisplayCaseCollectionToFile(void *p, const char *path) {
	CaseColl *k = as<CaseColl>(p);
	return k ? writeText(path, render(k)) : BADHANDLE;
}
API int PersistCasesToXLMFile(void *p, const char *path) {
	CaseColl *k = as<CaseColl>(p);
	return k ? writeText(path, "XLMFILE 1\n" + render(k)) : BADHANDLE;
}
API int RestoreCasesFromXLMFile(void *p, const char *path) {
	CaseColl *k = as<CaseColl>(p);
	if (!k) return BADHANDLE;
	std::ifstream f(path ? path : "");
	std::string line, tag;
	if (!std::getline(f, line) || line != "XLMFILE 1") return BADFILE;
	Case *c = nullptr;
	while (f >> tag) {
		std::string s1, s2, s3;
		if (tag == "CASE") {
			c = new Case;
			f >> c->id >> s1 >> s2;
			c->m = k->m; c->name = unesc(s1); c->desc = unesc(s2);
			k->cases.push_back(c);
			continue;
		}
		Edit d { int(std::find(kinds, kinds + 11, tag) - kinds) };
		size_t count;
		f >> s1 >> s2 >> d.bnd >> d.value >> s3 >> d.text >> count;
		d.values.resize(count);
		for (double &x : d.values) f >> x;
		if (!f || !c || d.kind > OPTION) return BADFILE;
		std::string n1 = unesc(s1), n2 = unesc(s2);
		d.name = unesc(s3); d.text = unesc(d.text);
		Eqn *e = findEqn(k->m, n1.c_str());
		if (d.kind <= VTYPE) d.a = findVar(k->m, n1.c_str());
		else if (d.kind <= NLCOEF) d.a = e;
		if (d.kind == COEF) d.b = findVar(k->m, n2.c_str());
		if (d.kind == NLCOEF) {
			d.a = nullptr;
			int place = atoi(n2.c_str());
			for (NL *n : k->m->nls) if (n->e == e && place-- == 0) { d.a = n; break; }
		}
		if ((d.kind <= NLCOEF && !d.a) || (d.kind == COEF && !d.b)) return NOTFOUND;
		c->edits.push_back(d);
	}
	return OK;
}
