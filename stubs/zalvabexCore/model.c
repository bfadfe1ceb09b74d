/* Stand-in for zalvabexCore.dll: model data, model instances and their nodes (SharpZalvabexGfx.
 * ModelData, ModelInstance, NodeInstance). No model file (FBX, VRM) is parsed: a model keeps its
 * path, and the model's description comes from its .def text, the file beside the model that the
 * managed code itself reads and writes, else from the model file's own text. "mtl NAME" lines
 * start the sections that give the material infos ("anim" and "preview" lines end one); in a
 * section "SLOT [GUID] FILE" lines name images (the texture names: DifMap and AMap the diffuse,
 * NMap and NormalMap the normal, RMMap the specular, EmiMap the emission texture) and the other
 * lines, such as "shader NAME", go with them into the material's definition text; "anim NAME
 * START END" lines give the motions. Its nodes are a root ("_root", "_root_" for VRM) and the
 * nodes that instances are given matrices for. A material is the one made under the GUID set on
 * the model, else one made from its material info. Instances keep their materials, motions,
 * morphs and node matrices; the played motion runs on the clock. */
#include "zalvabex.h"
#include <stdio.h>
#include <stdlib.h>
#include <strings.h>

enum { KIND_MODEL = 0x4D444C44, KIND_MINST = 0x4D494E54, KIND_NODE = 0x4E4F4445, KIND_INFO = 0x4D494E46, MAX_LIST = 4096 };

typedef struct { char name[64]; float start, end; } Anim;
typedef struct { char slot[64], file[256]; } Image;
typedef struct { char name[64], stack[64]; void *data; float start, end; int loop, combine; } Motion;
typedef struct { char name[64]; float blend, speed; int force; double t0; } Play;
/* A list handed out (motion entities, name lists, instance lists): items of size bytes. */
typedef struct { int n; size_t size; char items[]; } List;

static Obj *g_models[MAX_LIST], *g_insts[MAX_LIST];
static int g_nmodels, g_ninsts;

static void reg(Obj **tab, int *n, Obj *o, int add)
{
    zlock();
    for (int i = 0; i < *n; i++)
        if (tab[i] == o)
            tab[i] = tab[--*n];
    if (add && *n < MAX_LIST)
        tab[(*n)++] = o;
    zunlock();
}

/* Path.ChangeExtension(path, ".def"). */
static const char *def_path(Obj *m)
{
    static __thread char s[1024];
    const char *p = obj_gets(m, "path"), *slash = strrchr(p, '/'), *bs = strrchr(p, '\\'), *dot = strrchr(p, '.');
    if (bs > slash)
        slash = bs;
    int n = dot && dot > (slash ? slash : p) ? (int)(dot - p) : (int)strlen(p);
    snprintf(s, sizeof s, "%.*s.def", n, p);
    return s;
}

/* A file named in the description: beside the model. */
static const char *beside(Obj *m, const char *name)
{
    static __thread char s[1024];
    const char *p = obj_gets(m, "path"), *slash = strrchr(p, '/'), *bs = strrchr(p, '\\');
    if (bs > slash)
        slash = bs;
    snprintf(s, sizeof s, "%.*s%s", slash ? (int)(slash - p + 1) : 0, p, name);
    return s;
}

/* A section's image: kept with its slot, and the material info's texture name its slot gives. */
static void info_image(Obj *info, const char *slot, const char *file)
{
    static const char *const names[][2] = { { "DifMap", "diffuse" }, { "AMap", "diffuse" }, { "NMap", "normal" },
        { "NormalMap", "normal" }, { "RMMap", "specular" }, { "EmiMap", "emission" } };
    Image im;
    snprintf(im.slot, sizeof im.slot, "%.63s", slot);
    snprintf(im.file, sizeof im.file, "%s", file);
    obj_push(info, "nimg", "img%d", &im, sizeof im);
    for (size_t i = 0; i < sizeof names / sizeof *names; i++)
        if (!strcmp(names[i][0], slot))
            obj_sets(info, names[i][1], file);
}

static int64_t files_time(Obj *m) { return file_mtime(obj_gets(m, "path")) + file_mtime(def_path(m)); }

static void drop_infos(Obj *m)
{
    for (int i = obj_geti(m, "ninfo"); i-- > 0;)
        obj_free(obj_getp(m, keyf("info%d", i)));
    obj_seti(m, "ninfo", 0);
    obj_seti(m, "ntex", 0);
    obj_seti(m, "nanim", 0);
}

/* Reads the model's description from def text (kept for saveDefFile). */
static void read_def(Obj *m, const char *text)
{
    drop_infos(m);
    obj_sets(m, "def", text);
    obj_setf(m, "start", 0);
    obj_setf(m, "end", 0);
    Obj *info = NULL;
    for (const char *p = text; p && *p;) {
        const char *e = strchr(p, '\n');
        char line[512], w[3][256] = { "", "", "" };
        snprintf(line, sizeof line, "%.*s", (int)(e ? e - p : (long)strlen(p)), p);
        p = e ? e + 1 : NULL;
        line[strcspn(line, "\r")] = 0;
        int n = sscanf(line, "%255s %255s %255s", w[0], w[1], w[2]);
        const char *last = strrchr(line, ' ') ? strrchr(line, ' ') + 1 : line, *ext = strrchr(last, '.');
        if (n >= 2 && !strcmp(w[0], "mtl")) {
            info = obj_new(KIND_INFO);
            const char *name = line + 4;
            while (*name == ' ')
                name++;
            obj_sets(info, "name", name);
            obj_push(m, "ninfo", "info%d", &info, sizeof info);
            continue;
        }
        if (!strcmp(w[0], "anim") || !strcmp(w[0], "preview"))
            info = NULL;
        else if (info)
            obj_appendf(info, "def", "%s\n", line);
        if (n >= 1 && !strcmp(w[0], "anim")) {
            Anim a = { "", 0, 0 };
            if (sscanf(line, "anim %63s %f %f", a.name, &a.start, &a.end) < 1)
                continue;
            if (!obj_geti(m, "nanim") || a.start < obj_getf(m, "start"))
                obj_setf(m, "start", a.start);
            if (!obj_geti(m, "nanim") || a.end > obj_getf(m, "end"))
                obj_setf(m, "end", a.end);
            obj_push(m, "nanim", "anim%d", &a, sizeof a);
        } else if (n >= 2 && ext && (!strcasecmp(ext, ".png") || !strcasecmp(ext, ".bmp") || !strcasecmp(ext, ".jpg") || !strcasecmp(ext, ".tga") || !strcasecmp(ext, ".dds"))) {
            if (obj_geti(m, "ntex") < 64)
                obj_push(m, "ntex", "tex%d", last, strlen(last) + 1);
            if (info)
                info_image(info, w[0], last);
        }
    }
    obj_set(m, "mtime", &(int64_t){ files_time(m) }, sizeof(int64_t));
}

/* Without the .def, the model file's own text is its description. */
static void read_def_file(Obj *m, const char *path)
{
    char *text = read_file(path, NULL);
    if (!text)
        text = read_file(obj_gets(m, "path"), NULL);
    read_def(m, text ? text : "");
    free(text);
}

static int model_vrm(Obj *m)
{
    const char *p = obj_gets(m, "path"), *dot = strrchr(p, '.');
    return dot && !strcasecmp(dot, ".vrm");
}

static int node_add(Obj *m, const char *name, int parent)
{
    int n = obj_push(m, "nnode", "node%d", name, strlen(name) + 1);
    obj_seti(m, keyf("parent%d", n), parent);
    return n;
}

static int node_find(Obj *m, const char *name)
{
    for (int i = 0, n = obj_geti(m, "nnode"); i < n; i++)
        if (!strcmp(obj_gets(m, keyf("node%d", i)), name))
            return i;
    return -1;
}

/* ---- ModelData ---- */

API Obj *zalvabexGfxModelDataConstruct(const char *path, const uint8_t *guid, BOOL32 compress, BOOL32 addexref)
{
    Obj *m = obj_new(KIND_MODEL);
    m->refs = 0;
    if (addexref)
        ref_change(m, 1, 1);
    obj_sets(m, "path", path);
    obj_set(m, "guid", guid, 16);
    obj_seti(m, "compress", compress != 0);
    obj_setf(m, "skinscale", 1);
    node_add(m, model_vrm(m) ? "_root_" : "_root", -1);
    read_def_file(m, def_path(m));
    reg(g_models, &g_nmodels, m, 1);
    return m;
}

static void material_drop(Obj *m, int i)
{
    zalvabexGfxMaterialRemoveRef(obj_getp(m, keyf("mtl%d", i)));
    obj_setp(m, keyf("mtl%d", i), NULL);
}

static void model_change(Obj *m, int ex, int d)
{
    if (ref_change(m, ex, d) != 0)
        return;
    reg(g_models, &g_nmodels, m, 0);
    drop_infos(m);
    for (int i = obj_geti(m, "nmguid"); i-- > 0;)
        material_drop(m, i);
    obj_free(m);
}

API void zalvabexGfxModelDataRemoveExRef(Obj *m) { model_change(m, 1, -1); }
API void zalvabexGfxModelDataLoad(Obj *m)
{
    read_def_file(m, def_path(m));
    obj_seti(m, "loaded", obj_geti(m, "loaded") + 1);
}
API void zalvabexGfxModelDataUnload(Obj *m) { obj_seti(m, "loaded", obj_geti(m, "loaded") - 1); }
/* The import-test form holds no external reference: its load holds the model until undone. */
API void zalvabexGfxModelDataLoadforImportTest(Obj *m)
{
    zalvabexGfxModelDataLoad(m);
    ref_change(m, 0, 1);
}
API void zalvabexGfxModelDataUnloadForImportTest(Obj *m)
{
    zalvabexGfxModelDataUnload(m);
    model_change(m, 0, -1);
}
API void zalvabexGfxModelDataReconstruct(Obj *m) { read_def_file(m, def_path(m)); }
API void zalvabexGfxModelDataInitializeByDef(Obj *m, const char *path) { read_def_file(m, path); }
API void zalvabexGfxModelDataRenamePath(Obj *m, const char *path) { obj_sets(m, "path", path); }
API void zalvabexGfxModelDataGetPath(Obj *m, const char **s, int *len) { out_str(obj_gets(m, "path"), s, len); }
API RBOOL zalvabexGfxModelDataIsModified(Obj *m)
{
    int64_t t;
    return obj_get(m, "mtime", &t, sizeof t) && t != files_time(m);
}

/* Re-reads the description of every model whose files changed since they were read. */
API void zalvabexGfxModelDataReloadModified(void)
{
    Obj *tab[MAX_LIST];
    zlock();
    int n = g_nmodels;
    memcpy(tab, g_models, sizeof tab);
    zunlock();
    for (int i = 0; i < n; i++)
        if (zalvabexGfxModelDataIsModified(tab[i]))
            zalvabexGfxModelDataReconstruct(tab[i]);
}

API void zalvabexGfxModelDataSaveDefFile(Obj *m, const char *path)
{
    FILE *f = obj_live(m) ? fopen(path, "wb") : NULL;
    if (f) {
        fputs(obj_gets(m, "def"), f);
        fclose(f);
    }
}

API Obj *zalvabexGfxModelDataGetMaterialInfo(Obj *m, int i) { return i >= 0 && i < obj_geti(m, "ninfo") ? obj_getp(m, keyf("info%d", i)) : NULL; }

API int zalvabexGfxModelDataGetMaterialInfoIndex(Obj *m, const char *name)
{
    for (int i = 0, n = obj_geti(m, "ninfo"); i < n; i++)
        if (!strcmp(obj_gets(obj_getp(m, keyf("info%d", i)), "name"), name))
            return i;
    return -1;
}

API void zalvabexGfxModelDataSetMaterialInfoBlendType(Obj *m, const char *name, int type) { obj_seti(m, keyf("blend:%s", name), type); }

static int material_count(Obj *m)
{
    int a = obj_geti(m, "ninfo"), b = obj_geti(m, "nmguid");
    return a > b ? a : b;
}

/* The material at index i: the one made under the GUID set there, else one made under it from
 * the material info: its name, its section's text (and so its shader), its images in their slots. */
API void *zalvabexGfxModelDataGetMaterial(Obj *m, uint32_t i)
{
    uint8_t guid[16] = { 0 };
    Image im;
    if (!obj_live(m) || i >= (uint32_t)material_count(m))
        return NULL;
    void *mtl = obj_getp(m, keyf("mtl%d", i)), *made = NULL;
    if (obj_get(m, keyf("mguid%d", i), guid, 16) && memcmp(guid, (uint8_t[16]){ 0 }, 16))
        made = material_find(guid);
    if (made && made != mtl) {
        material_drop(m, (int)i);
        zalvabexGfxMaterialAddRef(made);
        obj_setp(m, keyf("mtl%d", i), mtl = made);
    } else if (!mtl) {
        Obj *info = zalvabexGfxModelDataGetMaterialInfo(m, (int)i);
        obj_setp(m, keyf("mtl%d", i), mtl = material_new(guid, obj_gets(info, "name")));
        zalvabexGfxMaterialSetDefText(mtl, obj_gets(info, "def"));
        for (int j = 0, n = obj_geti(info, "nimg"); j < n; j++) {
            obj_get(info, keyf("img%d", j), &im, sizeof im);
            zalvabexGfxMaterialSetTextureFileName(mtl, im.slot, beside(m, im.file));
        }
    }
    return mtl;
}

API void zalvabexGfxModelDataSetMaterialGUID(Obj *m, int i, const uint8_t *guid)
{
    if (!obj_live(m) || i < 0)
        return;
    material_drop(m, i);
    obj_set(m, keyf("mguid%d", i), guid, 16);
    if (i >= obj_geti(m, "nmguid"))
        obj_seti(m, "nmguid", i + 1);
}

API void zalvabexGfxModelDataClearMaterialGUID(Obj *m)
{
    for (int i = obj_geti(m, "nmguid"); i-- > 0;) {
        material_drop(m, i);
        obj_set(m, keyf("mguid%d", i), (uint8_t[16]){ 0 }, 16);
    }
    obj_seti(m, "nmguid", 0);
}

/* Every material info has its material GUID. */
API RBOOL zalvabexGfxModelDataEvalMaterialCount(Obj *m) { return obj_geti(m, "nmguid") >= obj_geti(m, "ninfo"); }

API int zalvabexGfxModelDataGetMotionNameCount(Obj *m) { return obj_geti(m, "nanim"); }

/* The caller's buffer holds 256 bytes. */
API void zalvabexGfxModelDataGetMotionName(Obj *m, int i, char *buf, int *len)
{
    Anim a;
    obj_get(m, keyf("anim%d", i), &a, sizeof a);
    *len = (int)strlen(a.name);
    memcpy(buf, a.name, (size_t)*len);
}

static List *list_new(int n, size_t size)
{
    List *l = calloc(1, sizeof(List) + (size_t)n * size);
    l->n = n;
    l->size = size;
    return l;
}

static void *list_at(List *l, int i) { return l && i >= 0 && i < l->n ? l->items + (size_t)i * l->size : NULL; }

API List *zalvabexGfxModelDataLoadMotionEntity(Obj *m)
{
    if (!obj_live(m))
        return NULL;
    List *l = list_new(obj_geti(m, "nanim"), sizeof(Anim));
    for (int i = 0; i < l->n; i++)
        obj_get(m, keyf("anim%d", i), list_at(l, i), sizeof(Anim));
    return l;
}

API int zalvabexGfxModelDataMotionEntityGetCount(List *l) { return l ? l->n : 0; }

API Vec2 zalvabexGfxModelDataMotionEntityGetItem(List *l, int i, const char **s, int *len)
{
    Anim *a = list_at(l, i);
    out_str(a ? a->name : "", s, len);
    return a ? (Vec2){ a->start, a->end } : (Vec2){ 0, 0 };
}

API void zalvabexGfxModelDataDeleteMotionEntity(List *l) { free(l); }

/* Up to 64 names (the caller's arrays hold 64), pointing into the model. */
API void zalvabexGfxModelDataGetTextureNameList(Obj *m, const char **str, int *len, int *count)
{
    *count = obj_geti(m, "ntex");
    for (int i = 0; i < *count; i++)
        out_str(obj_gets(m, keyf("tex%d", i)), &str[i], &len[i]);
}

API int zalvabexGfxModelDataGetNodeCount(Obj *m) { return obj_geti(m, "nnode"); }
API void zalvabexGfxModelDataGetNodeName(Obj *m, int i, const char **s, int *len) { out_str(obj_gets(m, keyf("node%d", i)), s, len); }

#define PROP(get, set, T, AT, RT, key) \
    API RT zalvabexGfxModelData##get(Obj *m) { T v; obj_get(m, key, &v, sizeof v); return (RT)v; } \
    API void zalvabexGfxModelData##set(Obj *m, AT v) { T x = (T)v; obj_set(m, key, &x, sizeof x); }
PROP(GetVertexCompressMode, SetVertexCompressMode, int, BOOL32, RBOOL, "compress")
PROP(GetInheritScale, SetInheritScale, int, BOOL32, RBOOL, "inherit")
PROP(GetSkinnedBoundSphereRadiusScale, SetSkinnedBoundSphereRadiusScale, float, float, float, "skinscale")
API void zalvabexGfxModelDataSetVrmSpringBoneLimit(Obj *m, float v) { obj_setf(m, "springlimit", v); }
API float zalvabexGfxModelDataGetStartTime(Obj *m) { return obj_getf(m, "start"); }
API float zalvabexGfxModelDataGetEndTime(Obj *m) { return obj_getf(m, "end"); }
API void zalvabexGfxModelDataValidateVertexDescriptor(Obj *m) { obj_seti(m, "validated", 1); }

/* Without the model file there is no geometry: no size, meshes, clusters, collision vertices or
 * extra LOD levels, and nothing to read from a VRM. */
API Vec3 zalvabexGfxModelDataGetSize(Obj *m) { return (Vec3){ 0, 0, 0 }; }
API Vec3 zalvabexGfxModelDataGetCenter(Obj *m) { return (Vec3){ 0, 0, 0 }; }
API Vec3 zalvabexGfxModelDataGetPreviewOffset(Obj *m) { return (Vec3){ 0, 0, 0 }; }
API Vec3 zalvabexGfxModelDataGetPreviewAngle(Obj *m) { return (Vec3){ 0, 0, 0 }; }
API int zalvabexGfxModelDataGetMeshClusterMaterialIndex(Obj *m, int i) { return -1; }
API int zalvabexGfxModelDataGetGeomInfoIndexCount(Obj *m, int i) { return 0; }
API RBOOL zalvabexGfxModelDataIsOverInfluenceCount(Obj *m, int i) { return 0; }
API RBOOL zalvabexGfxModelDataHasUnTriangulateMesh(Obj *m) { return 0; }
API int zalvabexGfxModelDataGetMeshCollisionVerticesCount(Obj *m) { return 0; }
API void zalvabexGfxModelDataGetMeshCollisionVertices(Obj *m, Vec3 *out) {}
API int zalvabexGfxModelDataGetLODLevelCount(Obj *m) { return 1; }
API RBOOL zalvabexGfxModelDataIsVrm(Obj *m) { return obj_live(m) && model_vrm(m); }
API int zalvabexGfxModelDataVrmGetTextureNum(Obj *m) { return 0; }
API void zalvabexGfxModelDataVrmGetTextureName(Obj *m, int i, char *buf, int *len) { *len = 0; }
API void zalvabexGfxModelDataVrmStoreTextureToFile(Obj *m, int i, const char *path) {}
API int zalvabexGfxModelDataVrmGetImageArraySize(Obj *m, int i) { return 0; }
API void zalvabexGfxModelDataVrmGetImageArray(Obj *m, int i, uint8_t *buf) {}
API void zalvabexGfxModelDataVrmGetMaterialDef(Obj *m, int i, char *buf, int *len) { *len = 0; }
API int zalvabexGfxModelDataVrmGetLookAtType(Obj *m) { return 0; }

/* ---- ModelInstance: a plain reference on its model, one material instance a material ---- */

API Obj *zalvabexGfxModelInstanceConstruct(Obj *m, void **mtls, int n, const uint8_t *stamp)
{
    if (!obj_live(m))
        return NULL;
    Obj *o = obj_new(KIND_MINST);
    ref_change(m, 0, 1);
    obj_setp(o, "model", m);
    obj_set(o, "stamp", stamp, 16);
    if (!mtls)
        n = material_count(m);
    for (int i = 0; i < n; i++) {
        void *mi = mtlinst_new(mtls ? mtls[i] : zalvabexGfxModelDataGetMaterial(m, (uint32_t)i));
        obj_setp(o, keyf("mi%d", i), mi);
    }
    obj_seti(o, "nmi", n);
    reg(g_insts, &g_ninsts, o, 1);
    return o;
}

API void zalvabexGfxModelInstanceAddRef(Obj *o)
{
    if (obj_live(o))
        o->refs++;
}

API void zalvabexGfxModelInstanceRemoveRef(Obj *o)
{
    if (!obj_live(o) || --o->refs > 0)
        return;
    reg(g_insts, &g_ninsts, o, 0);
    for (int i = obj_geti(o, "nmi"); i-- > 0;)
        zalvabexGfxMaterialInstanceDelete(obj_getp(o, keyf("mi%d", i)));
    for (int i = obj_geti(o, "nnodeobj"); i-- > 0;)
        obj_free(obj_getp(o, keyf("nodeobj%d", i)));
    model_change(obj_getp(o, "model"), 0, -1);
    obj_free(o);
}

API int zalvabexGfxModelInstanceGetMaterialCount(Obj *o) { return obj_geti(o, "nmi"); }
API void *zalvabexGfxModelInstanceGetMaterialInstance(Obj *o, uint32_t i) { return i < (uint32_t)obj_geti(o, "nmi") ? obj_getp(o, keyf("mi%d", i)) : NULL; }

API void zalvabexGfxModelInstanceSetMaterial(Obj *o, int i, void *mtl)
{
    if (!obj_live(o) || i < 0 || i >= obj_geti(o, "nmi"))
        return;
    zalvabexGfxMaterialInstanceDelete(obj_getp(o, keyf("mi%d", i)));
    obj_setp(o, keyf("mi%d", i), mtlinst_new(mtl));
}

static int motion_find(Obj *o, const char *name, Motion *mo)
{
    for (int i = 0, n = obj_geti(o, "nmot"); i < n; i++) {
        obj_get(o, keyf("mot%d", i), mo, sizeof *mo);
        if (!strcmp(mo->name, name))
            return i;
    }
    return -1;
}

/* A motion added again under its name replaces the earlier one. */
API void zalvabexGfxModelInstanceAddMotion(Obj *o, const char *name, void *data, float start, float end, BOOL32 loop, BOOL32 combine, const char *stack)
{
    Motion mo;
    if (!obj_live(o))
        return;
    int i = motion_find(o, name, &mo);
    memset(&mo, 0, sizeof mo);
    snprintf(mo.name, sizeof mo.name, "%s", name);
    snprintf(mo.stack, sizeof mo.stack, "%s", stack);
    mo.data = data, mo.start = start, mo.end = end, mo.loop = loop != 0, mo.combine = combine != 0;
    if (i < 0)
        obj_push(o, "nmot", "mot%d", &mo, sizeof mo);
    else
        obj_set(o, keyf("mot%d", i), &mo, sizeof mo);
}

API RBOOL zalvabexGfxModelInstanceContainsMotion(Obj *o, const char *name)
{
    Motion mo;
    return motion_find(o, name, &mo) >= 0;
}

API void zalvabexGfxModelInstanceClearMotion(Obj *o)
{
    obj_seti(o, "nmot", 0);
    obj_set(o, "play", &(Play){ "", 0, 0, 0, 0 }, sizeof(Play));
}

/* A registered motion starts playing; the one playing already goes on unless forced. */
API void zalvabexGfxModelInstancePlayMotion(Obj *o, const char *name, float blend, float speed, BOOL32 force)
{
    Motion mo;
    Play p;
    obj_get(o, "play", &p, sizeof p);
    if (motion_find(o, name, &mo) < 0 || (!force && !strcmp(p.name, name)))
        return;
    snprintf(p.name, sizeof p.name, "%s", name);
    p.blend = blend, p.speed = speed, p.force = force != 0, p.t0 = znow();
    obj_set(o, "play", &p, sizeof p);
}

/* The ends the playing motion has reached: once for a single play, once a cycle for a loop. */
API int zalvabexGfxModelInstanceGetEndPointCount(Obj *o)
{
    Motion mo;
    Play p;
    obj_get(o, "play", &p, sizeof p);
    if (!p.name[0] || motion_find(o, p.name, &mo) < 0)
        return 0;
    double t = (znow() - p.t0) * p.speed, len = mo.end - mo.start;
    if (mo.loop)
        return len > 0 ? (int)(t / len) : 0;
    return t >= len;
}

API void zalvabexGfxModelInstanceRemoveAnimatedTransform(Obj *o, BOOL32 clear)
{
    if (clear)
        zalvabexGfxModelInstanceClearMotion(o);
    else
        obj_set(o, "play", &(Play){ "", 0, 0, 0, 0 }, sizeof(Play));
}

static List *names_list(Obj *o, const char *count, const char *fmt, size_t off, size_t size)
{
    if (!obj_live(o))
        return NULL;
    List *l = list_new(obj_geti(o, count), 64);
    char item[sizeof(Motion)];
    for (int i = 0; i < l->n; i++) {
        obj_get(o, keyf(fmt, i), item, size);
        memcpy(list_at(l, i), item + off, 64);
    }
    return l;
}

API List *zalvabexGfxModelInstanceCreateMotionNameList(Obj *o, int *count)
{
    List *l = names_list(o, "nmot", "mot%d", offsetof(Motion, name), sizeof(Motion));
    *count = l ? l->n : 0;
    return l;
}

API List *zalvabexGfxModelInstanceCreateMorphNameList(Obj *o, int *count)
{
    List *l = names_list(o, "nmorph", "morph%d", 0, 64);
    *count = l ? l->n : 0;
    return l;
}

API void zalvabexGfxModelInstanceGetMotionName(List *l, int i, const char **s, int *len) { out_str(list_at(l, i) ? list_at(l, i) : "", s, len); }
API void zalvabexGfxModelInstanceDeleteNameList(List *l) { free(l); }

/* Morph targets are the ones given a blend. */
API void zalvabexGfxModelInstanceSetMorphBlend(Obj *o, const char *name, float blend)
{
    float v;
    char item[64] = "";
    if (!obj_live(o))
        return;
    if (!obj_get(o, keyf("morph:%s", name), &v, sizeof v)) {
        snprintf(item, sizeof item, "%s", name);
        obj_push(o, "nmorph", "morph%d", item, sizeof item);
    }
    obj_setf(o, keyf("morph:%s", name), blend);
}

API float zalvabexGfxModelInstanceGetMorphBlend(Obj *o, const char *name) { return obj_getf(o, keyf("morph:%s", name)); }
API void zalvabexGfxModelInstanceGetStampGUID(Obj *o, uint8_t *g) { obj_get(o, "stamp", g, 16); }
API RBOOL zalvabexGfxModelInstanceIsVrm(Obj *o) { return zalvabexGfxModelDataIsVrm(obj_getp(o, "model")); }

/* The instances made with a stamp GUID, each pointer valid while the instance lives. */
API List *zalvabexGfxModelInstanceCreateListByStampID(const uint8_t *guid, int *count)
{
    zlock();
    List *l = list_new(g_ninsts, sizeof(Obj *));
    int n = 0;
    for (int i = 0; i < g_ninsts; i++) {
        uint8_t g[16];
        obj_get(g_insts[i], "stamp", g, 16);
        if (!memcmp(g, guid, 16))
            memcpy(list_at(l, n++), &g_insts[i], sizeof(Obj *));
    }
    zunlock();
    *count = l->n = n;
    return l;
}

API Obj *zalvabexGfxModelInstanceGetInstancePtr(List *l, int i) { return list_at(l, i) ? *(Obj **)list_at(l, i) : NULL; }
API void zalvabexGfxModelInstanceDeleteList(List *l) { free(l); }

/* ---- nodes: the model's node tree, one NodeInstance an instance and node, made on first use ---- */

static Obj *node_obj(Obj *o, int i)
{
    if (!obj_live(o) || i < 0)
        return NULL;
    Obj *n = obj_getp(o, keyf("nodeobj%d", i));
    if (!n) {
        n = obj_new(KIND_NODE);
        obj_setp(n, "inst", o);
        obj_seti(n, "index", i);
        obj_setp(o, keyf("nodeobj%d", i), n);
        if (i >= obj_geti(o, "nnodeobj"))
            obj_seti(o, "nnodeobj", i + 1);
    }
    return n;
}

API Obj *zalvabexGfxModelInstanceGetNodeInstance(Obj *o, const char *name) { return node_obj(o, node_find(obj_getp(o, "model"), name)); }
API Obj *zalvabexGfxModelInstanceGetRootNode(Obj *o) { return node_obj(o, 0); }

/* A node the model does not have yet joins it under the root. */
API void zalvabexGfxModelInstanceSetNodeMatrix(Obj *o, const char *name, Mat4 mtx)
{
    Obj *m = obj_getp(o, "model");
    int i = node_find(m, name);
    if (!obj_live(m))
        return;
    if (i < 0)
        i = node_add(m, name, 0);
    obj_set(o, keyf("matrix%d", i), &mtx, sizeof mtx);
}

static Obj *node_rel(Obj *n, int rel)
{
    Obj *o = obj_getp(n, "inst"), *m = obj_getp(o, "model");
    int i = obj_geti(n, "index"), parent = obj_geti(m, keyf("parent%d", i));
    if (!obj_live(n) || !obj_live(m))
        return NULL;
    if (rel == 0)
        return node_obj(o, parent);
    for (int j = rel == 1 ? 0 : i + 1, c = obj_geti(m, "nnode"); j < c; j++)
        if (obj_geti(m, keyf("parent%d", j)) == (rel == 1 ? i : parent) && j != 0)
            return node_obj(o, j);
    return NULL;
}

API Obj *zalvabexGfxNodeInstanceGetParent(Obj *n) { return node_rel(n, 0); }
API Obj *zalvabexGfxNodeInstanceGetFirstChild(Obj *n) { return node_rel(n, 1); }
API Obj *zalvabexGfxNodeInstanceGetNextSibling(Obj *n) { return obj_geti(n, "index") ? node_rel(n, 2) : NULL; }

/* Its matrix (identity when none is set) times its parent's world matrix. */
API Mat4 zalvabexGfxNodeInstanceGetWorldMatrix(Obj *n)
{
    Mat4 w = IDENTITY, l;
    for (Obj *p = n; obj_live(p); p = zalvabexGfxNodeInstanceGetParent(p))
        if (obj_get(obj_getp(p, "inst"), keyf("matrix%d", obj_geti(p, "index")), &l, sizeof l))
            w = zalvabexMathMatrix4Mul(w, l);
    return w;
}

API void zalvabexGfxNodeInstanceSetIgnoreMotion(Obj *n, int channel, BOOL32 flg) { obj_seti(n, keyf("ignore%d", channel), flg != 0); }

/* ---- settings an instance keeps ---- */

API void zalvabexGfxModelInstanceSetVisibility(Obj *o, BOOL32 v) { obj_seti(o, "visible", v != 0); }
API void zalvabexGfxModelInstanceSetDisplayID(Obj *o, uint32_t id) { obj_seti(o, "displayID", (int)id); }
API void zalvabexGfxModelInstanceSetPickupID(Obj *o, uint16_t id) { pickup(o, id, obj_geti(o, "stopPickup")); }
API void zalvabexGfxModelInstanceStopPickup(Obj *o, BOOL32 v) { pickup(o, -1, v); }
API void zalvabexGfxModelInstanceSetOverrideColor(Obj *o, Color c) { obj_set(o, "overrideColor", &c, sizeof c); }
API void zalvabexGfxModelInstanceSetOpacityMultiplier(Obj *o, float v) { obj_setf(o, "opacity", v); }
API void zalvabexGfxModelInstanceSetDrawHidden(Obj *o, BOOL32 v) { obj_seti(o, "drawHidden", v != 0); }
API void zalvabexGfxModelInstanceSetBuildingLightOn(Obj *o, BOOL32 v) { obj_seti(o, "buildingLight", v != 0); }
API void zalvabexGfxModelInstanceEnableFrustumCulling(Obj *o, BOOL32 v) { obj_seti(o, "culling", v != 0); }
API void zalvabexGfxModelInstanceClearNodePosturePhysicsOverrideFlag(Obj *o) { obj_seti(o, "physicsOverride", 0); }
API void zalvabexGfxModelInstanceVrmTeleportRequest(Obj *o) { obj_seti(o, "teleports", obj_geti(o, "teleports") + 1); }
API void zalvabexGfxModelInstanceSetLODThreshold(Obj *o, int level, float v) { obj_setf(o, keyf("lod%d", level), v); }
API void zalvabexGfxModelInstanceSetUseLOD(Obj *o, BOOL32 v) { obj_seti(o, "useLOD", v != 0); }
/* The model has one level, drawn whenever LOD is in use. */
API int zalvabexGfxModelInstanceGetUseLODLevel(Obj *o) { return obj_geti(o, "useLOD") ? 0 : -1; }
/* The instance is its own scene object. */
API Obj *zalvabexGfxModelInstanceGetPhysicsObject(Obj *o) { return obj_live(o) ? o : NULL; }

/* The model has no geometry: the bound is the point at the root's position. */
API void zalvabexGfxModelInstanceGetBound(Obj *o, Vec3 *min, Vec3 *max)
{
    Mat4 w = zalvabexGfxNodeInstanceGetWorldMatrix(node_obj(o, 0));
    *min = *max = (Vec3){ w.m[12], w.m[13], w.m[14] };
}
