// Replacement of the XLP engine (xlpxmps.dll) written for this project: model files (its own plain text, a record
// a line), MPS files, reports, merging and comparing models.
#include "xlpxmps.h"
#include <fstream>
#include <map>
#include <sstream>

static const double LPFILEVERSION = 0.1;

// A name as one token: bytes outside 33-126 and '%' as %XX, the empty name as a lone '%'.
std::string esc(const std::string &s) {
	std::string r;
	char hex[4];
	for (unsigned char c : s)
		if (c <= 32 || c >= 127 || c == '%') { snprintf(hex, sizeof hex, "%%%02X", c); r += hex; }
		else r += (char)c;
	return r.empty() ? "%" : r;
}
std::string unesc(const std::string &s) {
	std::string r;
	for (size_t i = 0; i < s.size(); i++)
		if (s[i] != '%') r += s[i];
		else if (i + 2 < s.size()) { r += (char)strtol(s.substr(i + 1, 2).c_str(), nullptr, 16); i += 2; }
	return r;
}

// The model as the text of an XLP file.
static std::string render(Model *m) {
	std::ostringstream o;
	std::map<const void *, size_t> ref;
	o << "XLPFILE " << LPFILEVERSION;
	o.precision(17);
	o << "\nMODEL " << esc(m->name) << ' ' << m->hybrid << ' ' << m->nextVar << ' ' << m->nextEqn << '\n';
	for (auto &op : m->options) o << "OPTION " << esc(op.first) << ' ' << esc(op.second) << '\n';
	for (Var *v : m->vars) {
		ref[v] = ref.size();
		o << "VAR " << esc(v->name) << ' ' << v->index << ' ' << v->value << ' ' << v->lo << ' ' << v->up << ' ' << v->tlo
		  << ' ' << v->type << ' ' << v->status << ' ' << v->nonlin << '\n';
	}
	for (size_t i = 0; i < m->eqns.size(); i++) {
		Eqn *e = m->eqns[i];
		ref[e] = i;
		o << "EQN " << esc(e->name) << ' ' << e->index << ' ' << e->type << ' ' << e->rhs << ' ' << e->range << ' '
		  << e->scale << ' ' << e->nonlin << '\n';
	}
	for (NZ *z : m->nzs) o << "NZ " << ref[z->e] << ' ' << ref[z->v] << ' ' << z->coef << ' ' << z->trash << '\n';
	for (NL *n : m->nls) {
		o << "NL " << n->type << ' ' << ref[n->e] << ' ' << n->c << ' ' << n->index << ' ' << esc(n->name) << ' '
		  << esc(n->text) << ' ' << n->trash;
		for (auto *list : { &n->k, &n->a1, &n->a2, &n->vals }) {
			o << ' ' << list->size();
			for (double d : *list) o << ' ' << d;
		}
		o << ' ' << n->vars.size();
		for (Var *v : n->vars) o << ' ' << ref[v];
		o << '\n';
	}
	for (SOS *s : m->sets) {
		o << "SOS " << esc(s->name) << ' ' << s->type << ' ' << s->vars.size();
		for (Var *v : s->vars) o << ' ' << ref[v];
		o << '\n';
	}
	for (VarColl *c : m->colls) {
		o << "COLL " << esc(c->name) << ' ' << c->dir << ' ' << c->own.size();
		for (Var *v : c->own) o << ' ' << ref[v];
		o << '\n';
	}
	return o.str();
}

// An XLP file's text read into an empty model; false for another version or a bad line.
static bool parse(const std::string &text, Model *m) {
	std::istringstream lines(text);
	std::string line, tag, s1, s2;
	double version = 0;
	int nextVar = 0, nextEqn = 0;
	if (!std::getline(lines, line) || sscanf(line.c_str(), "XLPFILE %lf", &version) != 1 || version != LPFILEVERSION) return false;
	while (std::getline(lines, line)) {
		std::istringstream in(line);
		auto refs = [&](auto &list, auto &out) {
			size_t n, r;
			in >> n;
			for (size_t i = 0; i < n && in >> r; i++) {
				if (r >= list.size()) return false;
				out.push_back(list[r]);
			}
			return true;
		};
		in >> tag;
		bool ok = true;
		if (tag == "MODEL") { in >> s1 >> m->hybrid >> nextVar >> nextEqn; m->name = unesc(s1); }
		else if (tag == "OPTION") { in >> s1 >> s2; m->options.emplace_back(unesc(s1), unesc(s2)); }
		else if (tag == "VAR") {
			in >> s1;
			Var *v = newVar(m, unesc(s1));
			in >> v->index >> v->value >> v->lo >> v->up >> v->tlo >> v->type >> v->status >> v->nonlin;
		} else if (tag == "EQN") {
			in >> s1;
			Eqn *e = newEqn(m, unesc(s1));
			in >> e->index >> e->type >> e->rhs >> e->range >> e->scale >> e->nonlin;
		} else if (tag == "NZ") {
			size_t e, v;
			int trash;
			double coef;
			ok = bool(in >> e >> v >> coef >> trash) && e < m->eqns.size() && v < m->vars.size();
			if (ok) addNZ(m, m->eqns[e], m->vars[v], coef)->trash = trash;
		} else if (tag == "NL") {
			NL *n = &m->nlStore.emplace_back();
			size_t e;
			in >> n->type >> e >> n->c >> n->index >> s1 >> s2 >> n->trash;
			n->name = unesc(s1); n->text = unesc(s2); n->added = 1;
			for (auto *list : { &n->k, &n->a1, &n->a2, &n->vals }) {
				size_t count;
				double d;
				in >> count;
				for (size_t i = 0; i < count && in >> d; i++) list->push_back(d);
			}
			ok = in && e < m->eqns.size() && refs(m->vars, n->vars);
			if (ok) { n->e = m->eqns[e]; m->nls.push_back(n); }
		} else if (tag == "SOS") {
			SOS *s = &m->sosStore.emplace_back();
			in >> s1 >> s->type;
			s->name = unesc(s1); s->added = 1;
			ok = refs(m->vars, s->vars);
			m->sets.push_back(s);
		} else if (tag == "COLL") {
			VarColl *c = &m->collStore.emplace_back();
			in >> s1 >> c->dir;
			c->m = m; c->name = unesc(s1);
			ok = refs(m->vars, c->own);
			m->colls.push_back(c);
		} else ok = false;
		if (!ok || in.fail()) return false;
	}
	m->nextVar = nextVar; m->nextEqn = nextEqn;
	return true;
}
static bool readFile(const char *path, Model *m) {
	std::ifstream f(path ? path : "", std::ios::binary);
	std::stringstream text;
	text << f.rdbuf();
	return f && parse(text.str(), m);
}
int writeText(const char *path, const std::string &text) {
	std::ofstream f(path ? path : "", std::ios::binary);
	f << text;
	return f ? OK : BADFILE;
}

// A copy of the source's item under that name: a new one, or without replace the target's item of that name.
template <class T> T *copyItem(Model *t, T *o, const std::string &name, bool replace, T *(*find)(Model *, const char *),
	T *(*make)(Model *, const std::string &)) {
	T *n = replace ? nullptr : find(t, name.c_str());
	if (!n) n = make(t, name);
	int index = n->index;
	*n = *o;
	n->name = name;
	if (!replace) n->index = index;
	return n;
}

// The source's live contents copied into the target, each item name as pre + name + post. With replace the
// target's contents are given up first (their memory stays until the model is released) and indices are kept;
// else a variable or equation whose name is already there is reused.
static void merge(Model *t, Model *s, const std::string &pre, const std::string &post, bool replace) {
	if (replace) {
		for (Var *v : t->vars) v->gone = 1;
		for (Eqn *e : t->eqns) e->gone = 1;
		for (NZ *z : t->nzs) z->gone = 1;
		for (NL *n : t->nls) n->gone = 1;
		for (SOS *o : t->sets) o->gone = 1;
		for (VarColl *c : t->colls) c->gone = 1;
		t->vars.clear(); t->eqns.clear(); t->nzs.clear(); t->nls.clear(); t->sets.clear(); t->colls.clear();
		t->name = s->name; t->hybrid = s->hybrid; t->options = s->options;
	} else for (auto &op : s->options) PutOptionTable(t, op.first.c_str(), op.second.c_str());
	std::map<const void *, void *> to;
	for (Var *v : s->vars) to[v] = copyItem(t, v, pre + v->name + post, replace, findVar, newVar);
	for (Eqn *e : s->eqns) to[e] = copyItem(t, e, pre + e->name + post, replace, findEqn, newEqn);
	if (replace) { t->nextVar = s->nextVar; t->nextEqn = s->nextEqn; }
	for (NZ *z : s->nzs) addNZ(t, (Eqn *)to[z->e], (Var *)to[z->v], z->coef)->trash |= z->trash;
	for (NL *n : s->nls) {
		NL *c = &t->nlStore.emplace_back(*n);
		c->e = (Eqn *)to[n->e];
		for (Var *&v : c->vars) v = (Var *)to[v];
		t->nls.push_back(c);
	}
	for (SOS *o : s->sets) {
		SOS *c = &t->sosStore.emplace_back(*o);
		c->name = pre + o->name + post;
		for (Var *&v : c->vars) v = (Var *)to[v];
		t->sets.push_back(c);
	}
	for (VarColl *o : s->colls) {
		void *c;
		MakeAddReturnNamedVarCollection(t, (pre + o->name + post).c_str(), &c);
		((VarColl *)c)->dir = o->dir;
		for (Var *v : o->own) AddVariableToNamedVarCollection(t, c, to[v]);
	}
}

API int CreateXLPStream(void *p) {
	Model *m = as<Model>(p);
	return m && !render(m).empty() ? OK : BADHANDLE;
}
API int WriteXLPFile(void *p, const char *path) {
	Model *m = as<Model>(p);
	return m ? writeText(path, render(m)) : BADHANDLE;
}
static int readInto(void *p, const char *path, bool replace) {
	Model *m = as<Model>(p), file;
	if (!m) return BADHANDLE;
	if (!readFile(path, &file)) return BADFILE;
	merge(m, &file, "", "", replace);
	return OK;
}
API int RestoreFromXLPFile(void *p, const char *path) { return readInto(p, path, true); }
API int AppendFromXLPFile(void *p, const char *path) { return readInto(p, path, false); }
API int AppendFromXLP(void *target, void *source, const char *post, const char *pre) {
	Model *t = as<Model>(target), *s = as<Model>(source);
	if (!t || !s) return BADHANDLE;
	Model copy;
	if (t == s && parse(render(s), &copy)) s = &copy;
	merge(t, s, pre ? pre : "", post ? post : "", false);
	return OK;
}
API int CopyFromXLP(void *target, void *source) {
	Model *t = as<Model>(target), *s = as<Model>(source);
	if (!t || !s) return BADHANDLE;
	if (t != s) merge(t, s, "", "", true);
	return OK;
}

API int WriteXLPSummary(void *p, const char *path) {
	Model *m = as<Model>(p);
	if (!m) return BADHANDLE;
	std::ostringstream o;
	o << "XLP model " << m->name << "\nHybrid: " << (m->hybrid ? "yes" : "no") << "\nVariables: " << m->vars.size()
	  << "\nEquations: " << m->eqns.size() << "\nEntries: " << m->nzs.size() << "\nNonlinear terms: " << m->nls.size()
	  << "\nSpecial ordered sets: " << m->sets.size() << "\nNamed variable collections: " << m->colls.size()
	  << "\nNonlinear blocks: " << m->blocks.size() << '\n';
	for (Block *b : m->blocks) o << "  " << b->manifest->inst << '\n';
	o << "Options: " << m->options.size() << '\n';
	for (auto &op : m->options) o << "  " << op.first << " = " << op.second << '\n';
	return writeText(path, o.str());
}

// Free-format MPS of the linear part.
API int WriteXMPSFile(void *p, const char *path) {
	Model *m = as<Model>(p);
	if (!m) return BADHANDLE;
	std::ostringstream o;
	o.precision(17);
	o << "NAME " << m->name << "\nROWS\n";
	for (Eqn *e : m->eqns) o << ' ' << "?NELGN"[e->type < 1 || e->type > 5 ? 0 : e->type] << ' ' << e->name << '\n';
	o << "COLUMNS\n";
	bool integer = false;
	for (Var *v : m->vars) {
		bool discrete = v->type == 2 || v->type == 3;
		if (discrete != integer) o << "    MARKER 'MARKER' " << (discrete ? "'INTORG'\n" : "'INTEND'\n");
		integer = discrete;
		for (NZ *z : m->nzs) if (z->v == v) o << "    " << v->name << ' ' << z->e->name << ' ' << z->coef << '\n';
	}
	if (integer) o << "    MARKER 'MARKER' 'INTEND'\n";
	o << "RHS\n";
	for (Eqn *e : m->eqns) if (e->rhs != 0) o << "    RHS " << e->name << ' ' << e->rhs << '\n';
	o << "RANGES\n";
	for (Eqn *e : m->eqns) if (e->range != 0) o << "    RNG " << e->name << ' ' << e->range << '\n';
	o << "BOUNDS\n";
	for (Var *v : m->vars) {
		std::string b = " BND " + v->name;
		if (v->type == 2) o << " BV" << b << '\n';
		else if (v->lo == v->up) o << " FX" << b << ' ' << v->lo << '\n';
		else {
			if (v->lo <= INFLO) o << " MI" << b << '\n';
			else if (v->lo != 0) o << " LO" << b << ' ' << v->lo << '\n';
			if (v->up < INFUP) o << (v->type == 4 ? " SC" : " UP") << b << ' ' << v->up << '\n';
		}
	}
	o << "ENDATA\n";
	return writeText(path, o.str());
}

API int CheckDuplicateNames(void *p, const char *dir, const char *file) {
	Model *m = as<Model>(p);
	if (!m) return 0;
	std::map<std::string, int> vars, eqns;
	for (Var *v : m->vars) vars[v->name]++;
	for (Eqn *e : m->eqns) eqns[e->name]++;
	std::ostringstream o;
	int count = 0;
	for (auto *names : { &vars, &eqns })
		for (auto &n : *names) if (n.second > 1) {
			o << (names == &vars ? "Variable " : "Equation ") << n.first << " occurs " << n.second << " times\n";
			count++;
		}
	writeText((std::string(dir ? dir : "") + (file ? file : "")).c_str(), o.str());
	return count;
}

// Each item of the model by name, with the values that a comparison looks at.
static std::map<std::string, std::string> items(Model *m) {
	std::map<std::string, std::string> r;
	auto text = [](std::initializer_list<double> values) {
		std::ostringstream o;
		o.precision(17);
		for (double d : values) o << d << ' ';
		return o.str();
	};
	for (Var *v : m->vars) r["variable " + v->name] = text({ v->value, v->lo, v->up, (double)v->type });
	for (Eqn *e : m->eqns) r["equation " + e->name] = text({ (double)e->type, e->rhs, e->range });
	for (NZ *z : m->nzs) r["entry " + z->e->name + " " + z->v->name] = text({ z->coef });
	return r;
}
API int CompareXLPtoBasis(void *p, const char *basisPath, const char *logPath, int trace) {
	Model *m = as<Model>(p), basis;
	if (!m || !readFile(basisPath, &basis)) return -1;
	auto mine = items(m), theirs = items(&basis);
	std::ostringstream o;
	int count = 0;
	for (auto &i : mine) {
		auto t = theirs.find(i.first);
		if (t != theirs.end() && t->second == i.second) continue;
		count++;
		if (trace > 0) o << i.first << ": model " << i.second << "basis " << (t == theirs.end() ? "none" : t->second) << '\n';
	}
	for (auto &t : theirs) if (!mine.count(t.first)) {
		count++;
		if (trace > 0) o << t.first << ": model none basis " << t.second << '\n';
	}
	writeText(logPath, "Differences: " + std::to_string(count) + '\n' + o.str());
	return count;
}

API int AddSoftBounds(void *p) {
	Model *m = as<Model>(p);
	int count = 0;
	for (Var *v : m ? m->vars : std::vector<Var *>())
		if ((v->lo > INFLO || v->up < INFUP) && v->lo != v->up) { v->soft = 1; count++; }
	return count;
}
API int WritePenaltyFile(void *p, const char *path) {
	Model *m = as<Model>(p);
	if (!m) return 0;
	std::ostringstream o;
	o.precision(10);
	o << "Variable Lower Upper Value Violation\n";
	for (Var *v : m->vars) if (v->soft)
		o << v->name << ' ' << v->lo << ' ' << v->up << ' ' << v->value << ' '
		  << std::max(0.0, std::max(v->lo - v->value, v->value - v->up)) << '\n';
	return writeText(path, o.str()) == OK;
}
// Stand-in: the flow update itself is the engine's and is not rebuilt; true when both equations are there.
API int UpdateEflo(void *p, const char *en, const char *balance) {
	Model *m = as<Model>(p);
	return findEqn(m, en) && findEqn(m, balance);
}
