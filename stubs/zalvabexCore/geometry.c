/* Stand-in for zalvabexCore.dll: vertex buffers and descriptors, geometry infos and instances,
 * primitives (Plane, Grid, LineCube) and local lights (SharpZalvabexGfx.VertexBuffer,
 * VertexDescriptor, GeomCluster, GeometryInstance, Primitive, LocalLight). Nothing is drawn: a
 * buffer is memory, its handle pointing at its bytes first; a descriptor's stride is the sum of its
 * formats' sizes, so the managed code's vertex structs fit the memory it is given. A primitive is
 * its own geometry instance and material instance, over a material the caller keeps alive;
 * primitives and lights are released as physics objects (an Obj's last reference). */
#include "zalvabex.h"
#include <stdlib.h>

enum { KIND_GEOM = 0x47454F4D, KIND_GINST = 0x47494E53, KIND_PRIM = 0x5052494D, KIND_LIGHT = 0x4C494748, MAX_VD = 64, MAX_ITEMS = 16, MAX_GEOMS = 1024 };

typedef struct { uint8_t *data; int64_t size; int refs, type; } Buffer;
typedef struct { int32_t attr, fmt; } VDItem;
typedef struct { int count; VDItem items[MAX_ITEMS]; } VD;
typedef struct { int16_t material; uint32_t start, count; } SubMesh;
/* Plane's vertex: position, colour, uv, normal. */
typedef struct { Vec3 pos; Color color; Vec2 uv; Vec3 normal; } PNTC;

static VD g_vds[MAX_VD];
static int g_nvds;
/* Geometry instances and primitives made, freed ones dropped when met. */
static Obj *g_geoms[MAX_GEOMS];
static int g_ngeoms;
/* Bytes of VertexDescriptor.Format, in its order: SN8_4 .. INT_4. */
static const int g_fmt_size[] = { 4, 4, 8, 8, 16, 16, 8, 16, 12, 12, 12, 2, 2, 4, 4, 8, 8, 4, 8, 1, 1, 2, 2, 4, 4, 2, 4, 4, 4, 16 };

/* ---- VertexDescriptor: equal item lists share a handle ---- */

API int zalvabexGfxVertexDescriptorCreate(const VDItem *items, int count)
{
    VD vd = { count < MAX_ITEMS ? count : MAX_ITEMS, { { 0, 0 } } };
    memcpy(vd.items, items, (size_t)vd.count * sizeof(VDItem));
    zlock();
    int i = 0;
    while (i < g_nvds && memcmp(&g_vds[i], &vd, sizeof vd))
        i++;
    if (i == g_nvds && g_nvds < MAX_VD)
        g_vds[g_nvds++] = vd;
    zunlock();
    return i < MAX_VD ? i : -1;
}

API int zalvabexGfxVertexDescriptorGetByteSize(int h)
{
    int size = 0;
    for (int i = 0; h >= 0 && h < g_nvds && i < g_vds[h].count; i++)
        size += g_vds[h].items[i].fmt >= 0 && g_vds[h].items[i].fmt < (int)(sizeof g_fmt_size / sizeof *g_fmt_size) ? g_fmt_size[g_vds[h].items[i].fmt] : 0;
    return size;
}

/* ---- Buffer ---- */

API Buffer *zalvabexGfxBufferCreate(void)
{
    Buffer *b = calloc(1, sizeof(Buffer));
    b->refs = 1;
    return b;
}

static void buffer_unref(Buffer *b)
{
    if (b && --b->refs <= 0) {
        free(b->data);
        free(b);
    }
}

API void zalvabexGfxBufferRemoveRef(Buffer *b) { buffer_unref(b); }

API void zalvabexGfxBufferInitialize(Buffer *b, int type, int64_t size)
{
    free(b->data);
    b->data = calloc(1, (size_t)size);
    b->size = size;
    b->type = type;
}

API void zalvabexGfxBufferUpload(Buffer *b, int offset, int size, const void *src)
{
    if (offset >= 0 && offset < b->size)
        memcpy(b->data + offset, src, (size_t)(size < b->size - offset ? size : b->size - offset));
}

/* Room for count vertices of the descriptor, filled by the caller and uploaded from. */
API void *zalvabexGfxBufferAllocUploadTemporaryBuffer(int vdh, int count) { return calloc(1, (size_t)zalvabexGfxVertexDescriptorGetByteSize(vdh) * (size_t)(count > 0 ? count : 0) + 1); }
API void zalvabexGfxBufferFreeUploadTemporaryBuffer(void *p) { free(p); }

/* ---- geometry info (GeomCluster): primitive, submeshes, a vertex buffer it holds, bounds ---- */

API Obj *zalvabexGfxGeomInfoCreate(int prim, int submeshes)
{
    Obj *g = obj_new(KIND_GEOM);
    obj_seti(g, "primitive", prim);
    obj_seti(g, "submeshes", submeshes);
    obj_seti(g, "vdh", -1);
    return g;
}

API void zalvabexGfxGeomInfoSetPrimitive(Obj *g, int prim) { obj_seti(g, "primitive", prim); }
API void zalvabexGfxGeomInfoSetSubMeshCount(Obj *g, int n) { obj_seti(g, "submeshes", n); }

API void zalvabexGfxGeomInfoSetSubMesh(Obj *g, int i, int16_t material, uint32_t start, uint32_t count)
{
    if (i >= 0 && i < obj_geti(g, "submeshes"))
        obj_set(g, keyf("submesh%d", i), &(SubMesh){ material, start, count }, sizeof(SubMesh));
}

API void zalvabexGfxGeomInfoSetVertexBuffer(Obj *g, Buffer *vb, int vdh)
{
    if (!obj_live(g))
        return;
    if (vb)
        vb->refs++;
    buffer_unref(obj_getp(g, "vb"));
    obj_setp(g, "vb", vb);
    obj_seti(g, "vdh", vdh);
}

API void zalvabexGfxGeomInfoSetMinMaxCorner(Obj *g, Vec3 min, Vec3 max)
{
    obj_set(g, "min", &min, sizeof min);
    obj_set(g, "max", &max, sizeof max);
}

API void zalvabexGfxGeometryInfoDelete(Obj *g)
{
    if (obj_live(g))
        buffer_unref(obj_getp(g, "vb"));
    obj_free(g);
}

/* ---- GeometryInstance ---- */

static int geom_live(Obj *o) { return obj_live(o) && (o->kind == KIND_GINST || o->kind == KIND_PRIM); }

static Obj *geom_add(Obj *o)
{
    zlock();
    int n = 0;
    for (int i = 0; i < g_ngeoms; i++)
        if (geom_live(g_geoms[i]))
            g_geoms[n++] = g_geoms[i];
    if (n < MAX_GEOMS)
        g_geoms[n++] = o;
    g_ngeoms = n;
    zunlock();
    return o;
}

/* The ones shown in a view: visible, with the view's display ID. */
void view_each_geometry(Obj *view, void (*fn)(void *gi, void *arg), void *arg)
{
    Obj *tab[MAX_GEOMS];
    zlock();
    int n = g_ngeoms;
    memcpy(tab, g_geoms, (size_t)n * sizeof(Obj *));
    zunlock();
    for (int i = 0; i < n; i++)
        if (geom_live(tab[i]) && obj_geti(tab[i], "visible") && (!view || obj_geti(tab[i], "displayID") == obj_geti(view, "displayID")))
            fn(tab[i], arg);
}

/* Keeps an object's pickup ID (id < 0: the one it has) and stop flag, and registers it for
 * picking as they say. */
void pickup(void *o, int id, int stop)
{
    if (id >= 0)
        obj_seti(o, "pickupID", id);
    obj_seti(o, "stopPickup", stop != 0);
    if (obj_live(o))
        pick_set(o, !stop && obj_get(o, "pickupID", &id, sizeof id) ? id : -1);
}

API Obj *zalvabexGfxGeometryInstanceCreate(Obj *geom, void *mtlinst)
{
    Obj *o = geom_add(obj_new(KIND_GINST));
    obj_setp(o, "geom", geom);
    obj_setp(o, "mtlinst", mtlinst);
    obj_seti(o, "visible", 1);
    return o;
}

API void zalvabexGfxGeometryInstanceDelete(Obj *o) { obj_free(o); }
API void *zalvabexGfxGeometryInstanceGetMaterialInstance(Obj *o) { return obj_getp(o, "mtlinst"); }
API void zalvabexGfxGeometryInstanceSetDisplayID(Obj *o, uint32_t id) { obj_seti(o, "displayID", (int)id); }
API uint32_t zalvabexGfxGeometryInstanceGetDisplayID(Obj *o) { return (uint32_t)obj_geti(o, "displayID"); }
API void zalvabexGfxGeometryInstanceSetPickupID(Obj *o, uint16_t id) { pickup(o, id, obj_geti(o, "stopPickup")); }
API uint16_t zalvabexGfxGeometryInstanceGetPickupID(Obj *o) { return (uint16_t)obj_geti(o, "pickupID"); }
API void zalvabexGfxGeometryInstanceSetVisibility(Obj *o, BOOL32 v) { obj_seti(o, "visible", v != 0); }
API RBOOL zalvabexGfxGeometryInstanceGetVisibility(Obj *o) { return obj_geti(o, "visible") != 0; }
API void zalvabexGfxGeometryInstanceStopPickup(Obj *o, BOOL32 v) { pickup(o, -1, v); }
API void zalvabexGfxGeometryInstanceUseVAO(Obj *o, BOOL32 v) { obj_seti(o, "vao", v != 0); }
API void zalvabexGfxGeometryInstanceInvalidateVAO(Obj *o) { obj_seti(o, "vaoInvalid", 1); }
API void zalvabexGfxGeometryInstanceBoundaryInvalidate(Obj *o) { obj_seti(o, "boundInvalid", 1); }
API void zalvabexGfxGeometryInstanceAddCommandBuffeMaker(Obj *o, void *maker) { obj_setp(o, "maker", maker); }

/* ---- primitives ---- */

static Obj *prim_new(void *mtl, const char *shape)
{
    Obj *p = geom_add(obj_new(KIND_PRIM));
    obj_sets(p, "shape", shape);
    obj_setp(p, "base", mtl);
    obj_setp(p, "mtlinst", p);
    obj_seti(p, "visible", 1);
    return p;
}

API Obj *zalvabexGfxPrimitiveCreate(void *mtl) { return prim_new(mtl, "plane"); }
API Obj *zalvabexGfxGridCreate(void *mtl) { return prim_new(mtl, "grid"); }
API Obj *zalvabexGfxLineCubeCreate(void *mtl) { return prim_new(mtl, "linecube"); }
API void zalvabexGfxPlaneSetVertices(Obj *p, const PNTC *v) { obj_set(p, "vertices", v, 4 * sizeof(PNTC)); }
API void zalvabexGfxGridSetCount(Obj *p, uint32_t h, uint32_t v) { obj_set(p, "count", (uint32_t[2]){ h, v }, 8); }
API void *zalvabexGfxPrimitiveGetMaterialInstance(Obj *p) { return obj_live(p) ? p : NULL; }
API void *zalvabexGfxPrimitiveGetGeometryInstance(Obj *p) { return obj_live(p) ? p : NULL; }
API void zalvabexGfxPrimitiveSetVisibility(Obj *p, BOOL32 v) { obj_seti(p, "visible", v != 0); }
API void zalvabexGfxPrimitiveSetPosture(Obj *p, Mat4 m) { obj_set(p, "posture", &m, sizeof m); }
API void zalvabexGfxPrimitiveSetDrawHidden(Obj *p, BOOL32 v) { obj_seti(p, "drawHidden", v != 0); }
API void zalvabexGfxPrimitiveSetOverrideColor(Obj *p, Color c) { obj_set(p, "overrideColor", &c, sizeof c); }
API void zalvabexGfxPrimitiveSetOpacityMultiplier(Obj *p, float v) { obj_setf(p, "opacity", v); }

/* ---- LocalLight ---- */

API Obj *zalvabexGfxLocalLightCreate(void) { return obj_new(KIND_LIGHT); }
API void zalvabexGfxLocalLightSetType(Obj *l, BOOL32 point) { obj_seti(l, "point", point != 0); }
API void zalvabexGfxLocalLightSetColor(Obj *l, uint8_t r, uint8_t g, uint8_t b) { obj_set(l, "color", (uint8_t[3]){ r, g, b }, 3); }
API void zalvabexGfxLocalLightSetIntensity(Obj *l, float v) { obj_setf(l, "intensity", v); }
API void zalvabexGfxLocalLightSetAngle(Obj *l, float inner, float outer) { obj_set(l, "angle", (float[2]){ inner, outer }, 8); }
API void zalvabexGfxLocalLightSetRadius(Obj *l, float v) { obj_setf(l, "radius", v); }
API void zalvabexGfxLocalLightSetPickupID(Obj *l, uint32_t id) { pickup(l, (int)(id & 0xFFFF), obj_geti(l, "stopPickup")); }
API void zalvabexGfxLocalLightStopPickup(Obj *l, BOOL32 v) { pickup(l, -1, v); }
API void zalvabexGfxLocalLightSetDisplayID(Obj *l, uint32_t id) { obj_seti(l, "displayID", (int)id); }
API void zalvabexGfxLocalLightSetSpecularScale(Obj *l, float v) { obj_setf(l, "specular", v); }
API void zalvabexGfxLocalLightSelect(Obj *l, BOOL32 v) { obj_seti(l, "selected", v != 0); }
API void zalvabexGfxLocalLightSetShadowEnabled(Obj *l, BOOL32 v) { obj_seti(l, "shadow", v != 0); }
API void zalvabexGfxLocalLightSetShadowBias(Obj *l, float v) { obj_setf(l, "shadowBias", v); }
