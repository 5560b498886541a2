// Replacement of the XLP engine (xlpxmps.dll) written for this project: nonlinear blocks and BML correlations.
// Both are stand-ins: the external block host (ACM, AMF, ...) and the blending model library are not rebuilt.
#include "xlpxmps.h"
#include <cmath>
#include <cstdint>
#include <fstream>

API int CreateNonLinearBlockManifest(void *p, void **out) {
	Model *m = as<Model>(p);
	return setOut<void *>(out, m ? &m->manifestStore.emplace_back() : nullptr, m ? OK : BADHANDLE);
}
#define TEXT(Fn, field) \
	API int Fn##Set(void *p, const char *x) { Manifest *f = as<Manifest>(p); if (!f || !x) return BADHANDLE; f->field = x; return OK; } \
	API int Fn##Get(void *p, char *buf) { Manifest *f = as<Manifest>(p); put(f ? f->field : "", buf, 300); return f ? OK : BADHANDLE; }
#define NUMBER(Fn, field) \
	API int Fn##Set(void *p, int x) { Manifest *f = as<Manifest>(p); if (!f) return BADHANDLE; f->field = x; return OK; } \
	API int Fn##Get(void *p, int *x) { Manifest *f = as<Manifest>(p); return setOut(x, f ? f->field : 0, f ? OK : BADHANDLE); }
TEXT(NLBlkManifestBlockInstanceName, inst)
TEXT(NLBlkManifestSourceFileSpec, file)
TEXT(NLBlkManifestSourceDirSpec, dir)
TEXT(NLBlkManifestInitScriptSpec, script)
TEXT(NLBlkManifestAPPdfFileSpec, appdf)
TEXT(NLBlkManifestAMFModelType, amf)
TEXT(NLBlkManifestPerioModelTags, tags)
NUMBER(NLBlkManifestModelSourceType, type)
NUMBER(NLBlkManifestDelayLoad, delay)
NUMBER(NLBlkManifestInputOutputMap, iomap)
NUMBER(NLBlkManifestSolver, solver)

enum { NO_INSTANCE_NAME = 11, BAD_SOURCE_TYPE, NO_SOURCE_FILE, SOURCE_FILE_MISSING };
API int NLBlkManifestVerify(void *p) {
	Manifest *f = as<Manifest>(p);
	if (!f) return BADHANDLE;
	if (f->inst.empty()) return NO_INSTANCE_NAME;
	if (f->type < 101 || f->type > 110) return BAD_SOURCE_TYPE;
	if (f->file.empty()) return NO_SOURCE_FILE;
	std::string path = f->dir.empty() ? f->file : f->dir + "/" + f->file;
	return f->delay || std::ifstream(path).good() ? (int)OK : SOURCE_FILE_MISSING;
}

API int CreateNonLinearBlock(void *p, void *manifest, void **out) {
	Model *m = as<Model>(p);
	Manifest *f = as<Manifest>(manifest);
	if (!m || !f) return setOut<void *>(out, nullptr, BADHANDLE);
	Block *b = &m->blockStore.emplace_back();
	b->manifest = f;
	return setOut<void *>(out, b, OK);
}
// Stand-in for the block host: it verifies the manifest and marks the block initialized when that passes.
API int NLBlkInitializeBlockHost(void *p) {
	Block *b = as<Block>(p);
	int st = b ? NLBlkManifestVerify(b->manifest) : BADHANDLE;
	if (!st) b->initialized = 1;
	return st;
}
API int NLBlkConstructBlock(void *p) {
	Block *b = as<Block>(p);
	if (!b || !b->initialized) return BADHANDLE;
	b->constructed = 1;
	return OK;
}
API int AddNonLinearBlock(void *p, void *block) {
	Model *m = as<Model>(p);
	Block *b = as<Block>(block);
	if (!m || !b) return BADHANDLE;
	if (std::find(m->blocks.begin(), m->blocks.end(), b) == m->blocks.end()) m->blocks.push_back(b);
	return OK;
}

// The built-in correlations: output 0 = (sum w_i * in_i)^p, w_i the first coefficients, p the last.
struct Correlation {
	const char *id, *desc, *typeName; int type; std::vector<const char *> in, out, coef; std::vector<double> defaults;
};
static const std::vector<Correlation> catalogue = {
	{ "EPA", "VOC emissions (stand-in, not the EPA Complex Model)", "EMISSIONS", 1,
	  { "MEOH", "ETOH", "BUOH", "MTBE", "OXY", "C7V", "E100", "E150", "ARO", "C7M", "C7LVF" }, { "VOC" },
	  { "W_MEOH", "W_ETOH", "W_BUOH", "W_MTBE", "W_OXY", "W_C7V", "W_E100", "W_E150", "W_ARO", "W_C7M", "W_C7LVF", "P" },
	  { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
	{ "RVPINDEX", "RVP blending index, RVP^1.25", "BLENDINDEX", 2, { "RVP" }, { "RVPI" }, { "W_RVP", "P" }, { 1, 1.25 } },
	{ "RVP", "RVP from its blending index, RVPI^0.8", "PROPERTY", 3, { "RVPI" }, { "RVP" }, { "W_RVPI", "P" }, { 1, 0.8 } },
};
static const Correlation *entryOf(BML *b) { return b ? &catalogue[b->n] : nullptr; }

// Licence check: it always refuses, and nothing passes it.
API int InitializeBML(void *, const char *, const char *) { return 0; }
API int CreateBMLIdMap(void *p) { return as<Model>(p) != nullptr; }
API int GetBMLCorrelationCount(void *p) { return as<Model>(p) ? (int)catalogue.size() : 0; }
API char *GetBMLCorrelationId(void *p, int n, char *buf) {
	put(as<Model>(p) && n >= 0 && n < (int)catalogue.size() ? catalogue[n].id : "", buf, 256);
	return buf;
}
API int GetBMLCorrelationIndex(void *p, const char *id) {
	for (size_t i = 0; as<Model>(p) && id && i < catalogue.size(); i++) if (!strcmp(id, catalogue[i].id)) return (int)i;
	return -1;
}
// Declared twice in the C#: (model, n) gives the type's name as text, (correlation) its type code.
API intptr_t GetBMLCorrelationType(void *p, int n) {
	if (as<Model>(p)) return n >= 0 && n < (int)catalogue.size() ? (intptr_t)catalogue[n].typeName : 0;
	const Correlation *c = entryOf(as<BML>(p));
	return c ? c->type : 0;
}
API void MakeAddBMLCorrelationInstance(void *p, int n, void **out) {
	Model *m = as<Model>(p);
	BML *b = nullptr;
	if (m && n >= 0 && n < (int)catalogue.size()) {
		b = &m->bmlStore.emplace_back();
		b->n = n; b->coef = catalogue[n].defaults;
		b->in.assign(catalogue[n].in.size(), 0); b->out.assign(catalogue[n].out.size(), 0);
		m->bmls.push_back(b);
	}
	setOut<void *>(out, b, 0);
}
API void UninitializeBML(void *p) {
	Model *m = as<Model>(p);
	for (BML *b : m ? m->bmls : std::vector<BML *>()) b->gone = 1;
	if (m) m->bmls.clear();
}

API char *GetBMLCorrelationDesc(void *p, char *buf) { const Correlation *c = entryOf(as<BML>(p)); put(c ? c->desc : "", buf, 256); return buf; }
API int GetBMLCorrelationBlendIndex(void *p) { BML *b = as<BML>(p); return b ? b->n : -1; }
API int GetBMLCoefficientCount(void *p) { BML *b = as<BML>(p); return b ? (int)b->coef.size() : 0; }
API int GetBMLSlackCount(void *) { return 0; }
API int GetBMLInputPropertyCount(void *p) { BML *b = as<BML>(p); return b ? (int)b->in.size() : 0; }
API int GetBMLOutputPropertyCount(void *p) { BML *b = as<BML>(p); return b ? (int)b->out.size() : 0; }
static char *propertyId(const std::vector<const char *> *ids, int n, char *buf) {
	put(ids && n >= 0 && n < (int)ids->size() ? (*ids)[n] : "", buf, 256);
	return buf;
}
API char *GetBMLInputPropertyId(void *p, int n, char *buf) { const Correlation *c = entryOf(as<BML>(p)); return propertyId(c ? &c->in : nullptr, n, buf); }
API char *GetBMLOutputPropertyId(void *p, int n, char *buf) { const Correlation *c = entryOf(as<BML>(p)); return propertyId(c ? &c->out : nullptr, n, buf); }
API int GetBMLOutputPropertyType(void *p, int n, int *type) {
	BML *b = as<BML>(p);
	return setOut(type, 0, b && n >= 0 && n < (int)b->out.size() ? OK : NOTFOUND);
}
API int GetBMLCoefficientValue(void *p, int n, char *buf, double *value) {
	BML *b = as<BML>(p);
	bool ok = b && n >= 0 && n < (int)b->coef.size();
	put(ok ? entryOf(b)->coef[n] : "", buf, 256);
	return setOut(value, ok ? b->coef[n] : 0.0, ok ? OK : NOTFOUND);
}
API int SetBMLCoefficient(void *p, int n, double value) {
	BML *b = as<BML>(p);
	if (!b || n < 0 || n >= (int)b->coef.size()) return NOTFOUND;
	b->coef[n] = value;
	return OK;
}
API int SetBMLInputProperty(void *p, int n, double value) {
	BML *b = as<BML>(p);
	if (!b || n < 0 || n >= (int)b->in.size()) return NOTFOUND;
	b->in[n] = value;
	return OK;
}
// Copies between a caller's array and an instance's values, the length cut to the count.
static int copyValues(const std::vector<double> *from, double *to, int length) {
	if (!from || !to) return BADHANDLE;
	std::copy(from->begin(), from->begin() + std::min<size_t>(std::max(length, 0), from->size()), to);
	return OK;
}
API int SetBMLInputProperties(void *p, int length, const double *values) {
	BML *b = as<BML>(p);
	if (!b || !values) return BADHANDLE;
	std::copy(values, values + std::min<size_t>(std::max(length, 0), b->in.size()), b->in.begin());
	return OK;
}
API int GetBMLInputPropertyValues(void *p, int length, double *values) { BML *b = as<BML>(p); return copyValues(b ? &b->in : nullptr, values, length); }
API int GetBMLOutputPropertyValues(void *p, int length, double *values) { BML *b = as<BML>(p); return copyValues(b ? &b->out : nullptr, values, length); }
API int GetBMLDerivativeValues(void *p, int length, double *values) { BML *b = as<BML>(p); return copyValues(b ? &b->deriv : nullptr, values, length); }
API void SetBMLDerivativeOption(void *p, int on) { if (BML *b = as<BML>(p)) b->derivative = on; }
API void SetBMLForwardOption(void *p, int on) { if (BML *b = as<BML>(p)) b->forward = on; }
API void SetBMLMonotoneOption(void *p, double monotone) { if (BML *b = as<BML>(p)) b->monotone = monotone; }

API int BMLCalculate(void *p) {
	BML *b = as<BML>(p);
	if (!b) return BADHANDLE;
	size_t n = b->in.size();
	double sum = 0, power = b->coef[n];
	for (size_t i = 0; i < n; i++) sum += b->coef[i] * b->in[i];
	b->out.assign(b->out.size(), 0);
	b->out[0] = std::pow(sum, power);
	b->deriv.clear();
	if (b->derivative)
		for (size_t o = 0; o < b->out.size(); o++)
			for (size_t i = 0; i < n; i++) b->deriv.push_back(o ? 0 : power * std::pow(sum, power - 1) * b->coef[i]);
	return OK;
}
