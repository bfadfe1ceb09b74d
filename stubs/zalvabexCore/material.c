/* Stand-in for zalvabexCore.dll: materials, material instances and infos, shaders, ICB uniforms and
 * render-state handles. No shader is compiled; of a definition text only its "shader NAME" line is
 * read, which sets the shader: a material's slots are the ones given parameters or textures, kept
 * by slot name and channel; shaders are registered by name (the file name without folder and
 * extension) with reference counts. A live material is found by its GUID. */
#include "zalvabex.h"
#include <stdio.h>
#include <stdlib.h>

enum { KIND_MATERIAL = 0x4D41544C, KIND_MTLINST = 0x4D494E53, KIND_SHADER = 0x53484452 };
enum { T_VEC4 = 3, T_INT = 7, T_BOOL = 10, T_TEXTURE = 14, T_INVALID = 15, TEXTURE_MAX = 16, UNIFORM_MAX = 256 };

typedef void (*CompileProgress)(int current, int total, const char *name);
static CompileProgress g_progress;
static Obj **g_shaders;
static int g_nshaders;
static int g_outline;
static float g_outline_width;
static Color g_outline_color;

static Obj *shader_find(const char *name)
{
    for (int i = 0; i < g_nshaders; i++)
        if (!strcmp(obj_gets(g_shaders[i], "name"), name))
            return g_shaders[i];
    return NULL;
}

/* The shader registered under the name of path, with a reference added; made (and "compiled",
 * reported to the progress callback) when there is none. */
static Obj *shader_get(const char *path)
{
    const char *base = strrchr(path, '/') ? strrchr(path, '/') + 1 : path, *dot = strrchr(base, '.');
    char name[256];
    snprintf(name, sizeof name, "%.*s", (int)(dot ? dot - base : (long)strlen(base)), base);
    zlock();
    Obj *s = shader_find(name);
    int made = !s;
    if (s)
        s->refs++;
    else {
        s = obj_new(KIND_SHADER);
        obj_sets(s, "name", name);
        obj_sets(s, "path", path);
        g_shaders = realloc(g_shaders, (g_nshaders + 1) * sizeof(Obj *));
        g_shaders[g_nshaders++] = s;
    }
    zunlock();
    if (made && g_progress)
        g_progress(1, 1, name);
    return s;
}

static void shader_unref(void *s)
{
    zlock();
    if (ref_change(s, 0, -1) == 0) {
        for (int i = 0; i < g_nshaders; i++)
            if (g_shaders[i] == s)
                g_shaders[i] = g_shaders[--g_nshaders];
        obj_free(s);
    }
    zunlock();
}

/* ---- Shader ---- */

API void *zalvabexGfxShaderCreateByPath(const char *path) { return shader_get(path); }
API void *zalvabexGfxShaderLoadShader(const char *path) { return shader_get(path); }
API void *zalvabexGfxShaderFindByName(const char *name)
{
    zlock();
    void *s = shader_find(name);
    zunlock();
    return s;
}
API void zalvabexGfxShaderDelete(void *s) { shader_unref(s); }

API void *zalvabexGfxShaderLoadFromSource(const char *name, const char *source)
{
    Obj *s = shader_get(name);
    obj_sets(s, "source", source);
    return s;
}

API void zalvabexGfxShaderSetCompileProgressCallback(CompileProgress cb) { g_progress = cb; }

/* Nothing is read from shader files, so none is ever modified; no program is bound. */
API void zalvabexGfxShaderReloadModified(void) {}
API void zalvabexGfxShaderBeginUse(void *s) {}
/* No cache files are written, as nothing is compiled. */
API RBOOL zalvabexGfxShaderGetCacheFileNames(void *s, const char **names, int *len) { return 0; }

API int zalvabexGfxShaderGetDrawPass(void *s) { return obj_geti(s, "pass"); }
API RBOOL zalvabexGfxShaderIsSrgbTexture(void *s, const char *slot) { return obj_geti(s, keyf("srgb:%s", slot)) != 0; }
API void zalvabexGfxShaderGetGuid(void *s, uint8_t *g) { obj_get(s, "guid", g, 16); }
API uint32_t zalvabexGfxShaderGetLocalUniformBufferSize(void *s) { return (uint32_t)obj_geti(s, "ubsize"); }

/* Each uniform name gets the next 16 bytes of the local uniform buffer on first use; the four
 * values are written there in the caller's buffer (256 bytes, as ICBMaterial makes it). */
API void zalvabexGfxShaderSetParameterF(void *s, const char *slot, uint8_t *buf, float f0, float f1, float f2, float f3)
{
    int off;
    if (!obj_live(s))
        return;
    if (!obj_get(s, keyf("u:%s", slot), &off, sizeof off)) {
        off = obj_geti(s, "ubsize");
        if (off + 16 > UNIFORM_MAX)
            return;
        obj_seti(s, keyf("u:%s", slot), off);
        obj_seti(s, "ubsize", off + 16);
    }
    memcpy(buf + off, (float[4]){ f0, f1, f2, f3 }, 16);
}

/* ---- Material ---- */

void *material_new(const uint8_t *guid, const char *name)
{
    Obj *m = obj_new(KIND_MATERIAL);
    obj_set(m, "guid", guid, 16);
    obj_sets(m, "name", name);
    obj_seti(m, "udiv", 1);
    obj_seti(m, "vdiv", 1);
    obj_seti(m, "uvframes", 1);
    obj_setf(m, "uvinterval", 1);
    obj_set(m, "uvscale", &(Vec2){ 1, 1 }, sizeof(Vec2));
    obj_set(m, "outlinecolor", &(Color){ 1, 1, 1, 1 }, sizeof(Color));
    obj_seti(m, "castshadow", 1);
    return m;
}

/* The live material made last under guid, found among the live objects. */
void *material_find(const uint8_t *guid)
{
    uint8_t g[16];
    void *m = NULL;
    zlock();
    for (size_t i = obj_count(); !m && i-- > 0;)
        if (obj_at(i)->kind == KIND_MATERIAL && obj_get(obj_at(i), "guid", g, 16) && !memcmp(g, guid, 16))
            m = obj_at(i);
    zunlock();
    return m;
}

static const char *slot_name(void *m, int i) { return obj_gets(m, keyf("slot%d", i)); }

/* Registers a slot the first time it is given a value. */
static void slot_add(void *m, const char *slot, int type)
{
    int t;
    if (!obj_live(m) || obj_get(m, keyf("type:%s", slot), &t, sizeof t))
        return;
    obj_push(m, "nslot", "slot%d", slot, strlen(slot) + 1);
    obj_seti(m, keyf("type:%s", slot), type);
}

/* At zero references the material lets go of its shader and textures. */
static void material_change(void *m, int ex, int d)
{
    if (ref_change(m, ex, d) != 0)
        return;
    shader_unref(obj_getp(m, "shader"));
    for (int i = obj_geti(m, "nslot"); i-- > 0;)
        tex_unref(obj_getp(m, keyf("tex:%s", slot_name(m, i))));
    obj_free(m);
}

API void *zalvabexGfxMaterialCreate(const uint8_t *guid, const char *name) { return material_new(guid, name); }
API void zalvabexGfxMaterialAddRef(void *m) { material_change(m, 0, 1); }
API void zalvabexGfxMaterialRemoveRef(void *m) { material_change(m, 0, -1); }
API void zalvabexGfxMaterialAddExRef(void *m) { material_change(m, 1, 1); }
API void zalvabexGfxMaterialRemoveExRef(void *m) { material_change(m, 1, -1); }

API void zalvabexGfxMaterialGetName(void *m, const char **s, int *len) { out_str(obj_gets(m, "name"), s, len); }
API void zalvabexGfxMaterialSetName(void *m, const char *name) { obj_sets(m, "name", name); }

/* The caller gives its buffer's size in *len. */
API void zalvabexGfxMaterialGetDefText(void *m, char *buf, int *len)
{
    const char *s = obj_gets(m, "deftext");
    size_t size = *len > 0 ? (size_t)*len : 0;
    *len = (int)(strlen(s) < size ? strlen(s) : size);
    memcpy(buf, s, (size_t)*len);
}

API void *zalvabexGfxMaterialGetShader(void *m) { return obj_getp(m, "shader"); }

API void zalvabexGfxMaterialSetShader(void *m, const char *name)
{
    if (!obj_live(m))
        return;
    void *old = obj_getp(m, "shader");
    obj_setp(m, "shader", shader_get(name));
    shader_unref(old);
}

/* The text is kept; its first "shader NAME" line sets the material's shader. */
API void zalvabexGfxMaterialSetDefText(void *m, const char *text)
{
    char name[256];
    obj_sets(m, "deftext", text);
    for (const char *p = text; p; p = strchr(p, '\n') ? strchr(p, '\n') + 1 : NULL)
        if (!strncmp(p, "shader ", 7) && sscanf(p + 7, "%255s", name) == 1) {
            zalvabexGfxMaterialSetShader(m, name);
            break;
        }
}

API RBOOL zalvabexGfxMaterialGetShaderFileName(void *m, const char **s, int *len)
{
    void *sh = obj_getp(m, "shader");
    if (!obj_live(sh))
        return 0;
    out_str(obj_gets(sh, "path"), s, len);
    return 1;
}

API void zalvabexGfxMaterialPrepareShaderPrograms(void *m) { obj_seti(m, "prepared", 1); }

API void zalvabexGfxMaterialSetParameterF(void *m, const char *slot, float f0, float f1, float f2, float f3)
{
    slot_add(m, slot, T_VEC4);
    obj_set(m, keyf("f:%s", slot), (float[4]){ f0, f1, f2, f3 }, 16);
}

API void zalvabexGfxMaterialSetParameterI(void *m, const char *slot, int i0, int i1, int i2, int i3)
{
    slot_add(m, slot, T_INT);
    obj_set(m, keyf("i:%s", slot), (int[4]){ i0, i1, i2, i3 }, 16);
}

API void zalvabexGfxMaterialSetParameterB(void *m, const char *slot, BOOL32 b)
{
    slot_add(m, slot, T_BOOL);
    obj_seti(m, keyf("b:%s", slot), b != 0);
}

API float zalvabexGfxMaterialGetParameterF(void *m, const char *slot, int ch)
{
    float v[4];
    obj_get(m, keyf("f:%s", slot), v, sizeof v);
    return ch >= 0 && ch < 4 ? v[ch] : 0;
}

API int zalvabexGfxMaterialGetParameterI(void *m, const char *slot, int ch)
{
    int v[4];
    obj_get(m, keyf("i:%s", slot), v, sizeof v);
    return ch >= 0 && ch < 4 ? v[ch] : 0;
}

API RBOOL zalvabexGfxMaterialGetParameterB(void *m, const char *slot) { return obj_geti(m, keyf("b:%s", slot)) != 0; }

/* Ranges and enumerations come from shader definitions, which the stand-in does not read. */
API float zalvabexGfxMaterialGetParameterMin(void *m, const char *slot, int ch) { return 0; }
API float zalvabexGfxMaterialGetParameterMax(void *m, const char *slot, int ch) { return 0; }
API int zalvabexGfxMaterialGetEnumCount(void *m, const char *slot) { return 0; }
API RBOOL zalvabexGfxMaterialGetEnumString(void *m, const char *slot, int i, const char **s, int *len) { return 0; }

API RBOOL zalvabexGfxMaterialGetSlotName(void *m, int i, int *type, int32_t *hide, const char **s, int *len)
{
    if (!obj_live(m) || i < 0 || i >= obj_geti(m, "nslot"))
        return 0;
    out_str(slot_name(m, i), s, len);
    *type = obj_geti(m, keyf("type:%s", *s));
    *hide = 0;
    return 1;
}

API int zalvabexGfxMaterialGetSlotType(void *m, const char *slot)
{
    int t;
    return obj_get(m, keyf("type:%s", slot), &t, sizeof t) ? t : T_INVALID;
}

/* The material holds a plain reference on each texture it is given. */
static void set_texture(void *m, const char *slot, void *tex)
{
    if (!obj_live(m)) {
        tex_unref(tex);
        return;
    }
    slot_add(m, slot, T_TEXTURE);
    void *old = obj_getp(m, keyf("tex:%s", slot));
    obj_setp(m, keyf("tex:%s", slot), tex);
    tex_unref(old);
}

API void zalvabexGfxMaterialSetTexture(void *m, const char *slot, void *tex)
{
    if (obj_live(tex))
        ref_change(tex, 0, 1);
    set_texture(m, slot, obj_live(tex) ? tex : NULL);
}

API void zalvabexGfxMaterialSetTextureFileName(void *m, const char *slot, const char *file) { set_texture(m, slot, tex_load(file, 0)); }
API void *zalvabexGfxMaterialGetTextureBySlotName(void *m, const char *slot) { return obj_getp(m, keyf("tex:%s", slot)); }
API int zalvabexGfxMaterialGetMaterialTextureNumMax(void) { return TEXTURE_MAX; }

/* The index counts texture slots only, in the order they were first set. */
API void *zalvabexGfxMaterialGetTextureByIndex(void *m, int index)
{
    for (int i = 0, n = obj_geti(m, "nslot"); i < n; i++)
        if (obj_geti(m, keyf("type:%s", slot_name(m, i))) == T_TEXTURE && index-- == 0)
            return obj_getp(m, keyf("tex:%s", slot_name(m, i)));
    return NULL;
}

#define PROP(get, set, T, RT, AT, k) \
    API RT zalvabexGfxMaterial##get(void *m) { T v; obj_get(m, k, &v, sizeof v); return (RT)v; } \
    API void zalvabexGfxMaterial##set(void *m, AT v) { T x = (T)v; obj_set(m, k, &x, sizeof x); }
#define PROPB(get, set, k) \
    API RBOOL zalvabexGfxMaterial##get(void *m) { return obj_geti(m, k) != 0; } \
    API void zalvabexGfxMaterial##set(void *m, BOOL32 v) { obj_seti(m, k, v != 0); }
PROP(GetSortIndex, SetSortIndex, int, int, int, "sort")
PROP(GetCullType, SetCullType, int, int, int, "cull")
PROP(GetOutlineWidth, SetOutlineWidth, float, float, float, "outlinewidth")
PROP(GetOutlineColor, SetOutlineColor, Color, Color, Color, "outlinecolor")
PROP(GetUScrollSpeed, SetUScrollSpeed, float, float, float, "uscroll")
PROP(GetVScrollSpeed, SetVScrollSpeed, float, float, float, "vscroll")
PROP(GetUDiv, SetUDiv, int, uint32_t, uint32_t, "udiv")
PROP(GetVDiv, SetVDiv, int, uint32_t, uint32_t, "vdiv")
PROP(GetUVStepInterval, SetUVStepInterval, float, float, float, "uvinterval")
PROP(GetUVStepFrameCount, SetUVStepFrameCount, int, uint32_t, uint32_t, "uvframes")
PROP(GetEmissiveBlinkSpeed, SetEmissiveBlinkSpeed, float, float, float, "blinkspeed")
PROP(GetUVOffset, SetUVOffset, Vec2, Vec2, Vec2, "uvoffset")
PROP(GetUVScale, SetUVScale, Vec2, Vec2, Vec2, "uvscale")
PROPB(GetDrawOutlineEnable, SetDrawOutlineEnable, "outline")
PROPB(GetOverrideOutlineSetting, SetOverrideOutlineSetting, "overrideoutline")
PROPB(GetDistanceFadeEnable, SetDistanceFadeEnable, "distancefade")
PROPB(GetReceiveDecal, SetReceiveDecal, "receivedecal")
PROPB(GetCastShadow, SetCastShadow, "castshadow")
PROPB(GetUVStepUseModelUVOrigin, SetUVStepUseModelUVOrigin, "uvorigin")
PROPB(IsEnableUScrollAnim, EnableUScrollAnim, "uscrollanim")
PROPB(IsEnableVScrollAnim, EnableVScrollAnim, "vscrollanim")
PROPB(IsEnableUVStepAnim, EnableUVStepAnim, "uvstepanim")
PROPB(IsEnableEmissiveBlink, EnableEmissiveBlink, "blink")
PROPB(IsEnableEmissiveLinkBuildingLight, EnableEmissiveLinkBuildingLight, "buildinglight")

/* Every material of the stand-in's shaders may set its shadow casting and sort order. */
API RBOOL zalvabexGfxMaterialIsEnableSetCastShadow(void *m) { return obj_live(m); }
API RBOOL zalvabexGfxMaterialIsEnableSetSortIndex(void *m) { return obj_live(m); }

API RBOOL zalvabexGfxMaterialGetCommonDrawOutlineEnable(void) { return g_outline != 0; }
API void zalvabexGfxMaterialSetCommonDrawOutlineEnable(BOOL32 v) { g_outline = v != 0; }
API float zalvabexGfxMaterialGetCommonOutlineWidth(void) { return g_outline_width; }
API void zalvabexGfxMaterialSetCommonOutlineWidth(float w) { g_outline_width = w; }
API Color zalvabexGfxMaterialGetCommonOutlineColor(void) { return g_outline_color; }
API void zalvabexGfxMaterialSetCommonOutlineColor(Color c) { g_outline_color = c; }

/* ---- MaterialInstance: values by name over a base material it holds a reference on ---- */

void *mtlinst_new(void *mtl)
{
    if (!obj_live(mtl))
        return NULL;
    Obj *i = obj_new(KIND_MTLINST);
    material_change(mtl, 0, 1);
    obj_setp(i, "base", mtl);
    return i;
}

API void *zalvabexGfxMaterialInstanceCreateFromMaterial(void *mtl) { return mtlinst_new(mtl); }
API void *zalvabexGfxMaterialInstanceGetBaseMaterial(void *i) { return obj_getp(i, "base"); }

API void zalvabexGfxMaterialInstanceDelete(void *i)
{
    if (!obj_live(i))
        return;
    material_change(obj_getp(i, "base"), 0, -1);
    obj_free(i);
}

API void zalvabexGfxMaterialInstanceSetInteger(void *i, const char *n, int v) { obj_seti(i, keyf("p:%s", n), v); }
API void zalvabexGfxMaterialInstanceSetFloat(void *i, const char *n, float v) { obj_setf(i, keyf("p:%s", n), v); }
API void zalvabexGfxMaterialInstanceSetVector2(void *i, const char *n, Vec2 v) { obj_set(i, keyf("p:%s", n), &v, sizeof v); }
API void zalvabexGfxMaterialInstanceSetVector3(void *i, const char *n, Vec3 v) { obj_set(i, keyf("p:%s", n), &v, sizeof v); }
API void zalvabexGfxMaterialInstanceSetColor(void *i, const char *n, Color v) { obj_set(i, keyf("p:%s", n), &v, sizeof v); }
API void zalvabexGfxMaterialInstanceUpdateAnimation(void *i, float delta) { obj_setf(i, "time", obj_getf(i, "time") + delta); }

/* ---- MaterialInfo: a model file's material description, made by the model loader with the
 * string props "name", "diffuse", "ambient", "emission", "normal" and "specular" ---- */

API void zalvabexGfxMaterialInfoGetName(void *p, const char **s, int *len) { out_str(obj_gets(p, "name"), s, len); }
API void zalvabexGfxMaterialInfoGetDiffuseTextureName(void *p, const char **s, int *len) { out_str(obj_gets(p, "diffuse"), s, len); }
API void zalvabexGfxMaterialInfoGetAmbientTextureName(void *p, const char **s, int *len) { out_str(obj_gets(p, "ambient"), s, len); }
API void zalvabexGfxMaterialInfoGetEimissionTextureName(void *p, const char **s, int *len) { out_str(obj_gets(p, "emission"), s, len); }
API void zalvabexGfxMaterialInfoGetNormalTextureName(void *p, const char **s, int *len) { out_str(obj_gets(p, "normal"), s, len); }
API void zalvabexGfxMaterialInfoGetSpecularTextureName(void *p, const char **s, int *len) { out_str(obj_gets(p, "specular"), s, len); }

/* ---- render-state handles: equal states share a handle ---- */

static int handle(void **tab, int *n, const void *v, size_t size)
{
    int i = 0;
    zlock();
    while (i < *n && memcmp((char *)*tab + i * size, v, size))
        i++;
    if (i == *n) {
        *tab = realloc(*tab, (*n + 1) * size);
        memcpy((char *)*tab + i * size, v, size);
        (*n)++;
    }
    zunlock();
    return i;
}

/* StateInfo: five enums, seven bools (4 bytes each), stencil ref and mask. PolygonState: cull, mode. */
typedef struct { int32_t v[14]; } StateInfo;
typedef struct { int32_t cull, mode; } PolygonState;
static void *g_states, *g_polys;
static int g_nstates, g_npolys;

API int zalvabexGfxStateInfoGetHandle(StateInfo s) { return handle(&g_states, &g_nstates, &s, sizeof s); }
API int zalvabexGfxPolygonStateGetHandle(PolygonState p) { return handle(&g_polys, &g_npolys, &p, sizeof p); }
