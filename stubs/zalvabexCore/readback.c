/* Stand-in for the native engine zalvabexCore.dll: what a game view gives back (SharpZalvabexGfx.
 * GameView read-back, capture, screenshots, picking, ground hits; ViewVolume). Nothing is drawn,
 * so a view's image is its background colour everywhere and its depth the far plane (1.0); the
 * ground is the plane y = 0. Every object registered for pick-up counts as covering the whole
 * view, the one registered last on top. Points on the view are u, v from 0 to 1, from its top left. */
#include "zalvabex.h"
#include <math.h>
#include <stdlib.h>

enum { NO_ID = 0xffff, MAX_PICK = 256, MAX_IDS = 64, KIND_VOLUME = 0x564f4c55, FMT_R16 = 3, FMT_DEPTH = 9 };
typedef struct { int n; uint16_t id[MAX_IDS]; } Ids;
typedef struct { Vec3 start, end; } Segment;

Obj *g_drawn;
static struct { void *obj; int id; } g_pick[MAX_PICK];
static int g_npick;
static uint32_t *g_buf[2];
static uint16_t g_ids[MAX_PICK];
static Vec3 g_pos[MAX_PICK];
static float g_depth[MAX_PICK];
static void *g_pick_tex, *g_depth_tex;

static uint32_t *fill(uint32_t *b, size_t n, uint32_t v) { while (n--) b[n] = v; return b; }

static uint32_t byte(float c) { return (uint32_t)lroundf((c < 0 ? 0 : c > 1 ? 1 : c) * 255); }
uint32_t color_rgba(Color c) { return byte(c.r) | byte(c.g) << 8 | byte(c.b) << 16 | byte(c.a) << 24; }
uint32_t view_rgba(Obj *v)
{
    Color c;
    obj_get(v, "background", &c, sizeof c);
    return color_rgba(c);
}

void tex_fill(void *t, uint32_t v)
{
    int w = zalvabexGfxTextureGetWidth(t), h = zalvabexGfxTextureGetHeight(t);
    uint32_t *b = fill(malloc((size_t)w * h * 4 + 4), (size_t)w * h, v);
    zalvabexGfxTextureEnableWrite(t);
    zalvabexGfxTextureStoreSubImage2DUInt32(t, 0, 0, w, h, b, 0, 0, 0, w, 0);
    zalvabexGfxTextureApply(t);
    free(b);
}

static void *tex_filled(int w, int h, int fmt, uint32_t v)
{
    void *t = zalvabexGfxTextureCreateWithFormat(w, h, fmt, 1);
    tex_fill(t, v);
    return t;
}

/* A texture the engine hands out anew each time; the one before stays while wrappers hold it. */
static void *renew(void **slot, void *t)
{
    tex_unref(*slot);
    return *slot = t;
}

/* ---- read-back, capture, screenshots ---- */

API void zalvabexGfxGameViewGetImage(Obj *v, int x, int y, int w, int h, uint32_t *b) { fill(b, (size_t)w * h, view_rgba(v)); }
API void zalvabexGfxGameViewGetNormal(Obj *v, int x, int y, int w, int h, uint32_t *b) { fill(b, (size_t)w * h, view_rgba(v)); }
API void zalvabexGfxGameViewGetDepth(Obj *v, int x, int y, int w, int h, float *b) { fill((uint32_t *)b, (size_t)w * h, FAR_DEPTH); }
API void zalvabexGfxGameViewAddCapturFrame(Obj *v, int w, int h) { obj_set(v, "captureFrame", (int[2]){ w, h }, sizeof(int[2])); }

API void zalvabexGfxGameViewRemoveCaptureFrame(Obj *v)
{
    obj_set(v, "captureFrame", (int[2]){ 0, 0 }, sizeof(int[2]));
    tex_unref(obj_getp(v, "captureColor"));
    tex_unref(obj_getp(v, "captureDepth"));
    obj_setp(v, "captureColor", NULL);
    obj_setp(v, "captureDepth", NULL);
}

/* The capture frame's pixels as of now, in buffers the engine keeps until the next call. */
API int zalvabexGfxGameViewGetCaptureFrame(Obj *v, uint32_t **color, uint32_t **depth)
{
    int s[2];
    obj_get(v, "captureFrame", s, sizeof s);
    size_t n = (size_t)s[0] * s[1];
    *color = fill(g_buf[0] = realloc(g_buf[0], n * 4 + 4), n, view_rgba(v));
    *depth = fill(g_buf[1] = realloc(g_buf[1], n * 4 + 4), n, FAR_DEPTH);
    return (int)n;
}

static void *capture(Obj *v, const char *key, int fmt, uint32_t px)
{
    int s[2];
    if (!obj_get(v, "captureFrame", s, sizeof s) || !s[0] || !s[1])
        return NULL;
    void *t = tex_filled(s[0], s[1], fmt, px);
    tex_unref(obj_getp(v, key));
    obj_setp(v, key, t);
    return t;
}

API void *zalvabexGfxGameViewGetCaptureColorTexture(Obj *v) { return capture(v, "captureColor", 0, view_rgba(v)); }
API void *zalvabexGfxGameViewGetCaptureDepthTexture(Obj *v) { return capture(v, "captureDepth", FMT_DEPTH, FAR_DEPTH); }

typedef void (*ShotCallback)(int w, int h, void *buffer, const char *path, int length);

/* The view's w x h x 4 RGBA pixels go to the callback inside the call, with the path and its length. */
API void zalvabexGfxGameViewCreateScreenShot(Obj *v, ShotCallback cb, const char *path)
{
    int w, h;
    view_size(v, &w, &h);
    uint32_t *b = fill(malloc((size_t)w * h * 4 + 4), (size_t)w * h, view_rgba(v));
    cb(w, h, b, path, (int)strlen(path));
    free(b);
}

/* ---- the camera: ground hits, view volumes ---- */

static Vec4 xform(Vec4 p, Mat4 m)
{
    float o[4];
    for (int c = 0; c < 4; c++)
        o[c] = p.x * m.m[c] + p.y * m.m[4 + c] + p.z * m.m[8 + c] + p.w * m.m[12 + c];
    return (Vec4){ o[0], o[1], o[2], o[3] };
}

/* World to clip space: view then projection (identity for a view without a camera). */
static Mat4 camera(Obj *v)
{
    Mat4 p, w;
    if (!obj_get(v, "proj", &p, sizeof p))
        return IDENTITY;
    obj_get(v, "view", &w, sizeof w);
    return zalvabexMathMatrix4Mul(w, p);
}

/* Where the ray through u, v meets the plane at height y between the near and far planes, and
 * its depth there (0..1). */
static int ground(Obj *v, float u, float vv, float y, Vec3 *hit, float *depth)
{
    Mat4 m = camera(v), inv = zalvabexMathMatrix4Inverse(m);
    Vec4 a = xform((Vec4){ 2 * u - 1, 1 - 2 * vv, -1, 1 }, inv), b = xform((Vec4){ 2 * u - 1, 1 - 2 * vv, 1, 1 }, inv);
    *hit = (Vec3){ 0 };
    if (a.w == 0 || b.w == 0)
        return 0;
    Vec3 p = { a.x / a.w, a.y / a.w, a.z / a.w }, q = { b.x / b.w, b.y / b.w, b.z / b.w };
    float t = (y - p.y) / (q.y - p.y);
    if (!(t >= 0 && t <= 1))
        return 0;
    *hit = (Vec3){ p.x + t * (q.x - p.x), y, p.z + t * (q.z - p.z) };
    Vec4 c = xform((Vec4){ hit->x, hit->y, hit->z, 1 }, m);
    *depth = (c.z / c.w + 1) / 2;
    return 1;
}

API RBOOL zalvabexGfxGameViewXZPlaneHitTest(Obj *v, float u, float vv, float y, Vec3 *hit)
{
    float d;
    return (RBOOL)ground(v, u, vv, y, hit, &d);
}

API Vec3 zalvabexGfxGameViewGetTerrainNormal(Obj *v, float x, float y) { return (Vec3){ 0, 1, 0 }; }

/* The six planes (a, b, c, d: inside where ax + by + cz + d >= 0, unit normals) of a camera. */
static void planes(Mat4 m, float pl[6][4])
{
    for (int k = 0; k < 6; k++) {
        float s = k & 1 ? -1 : 1, l = 0;
        for (int r = 0; r < 4; r++)
            pl[k][r] = m.m[r * 4 + 3] + s * m.m[r * 4 + k / 2];
        for (int r = 0; r < 3; r++)
            l += pl[k][r] * pl[k][r];
        for (int r = 0; l > 0 && r < 4; r++)
            pl[k][r] /= sqrtf(l);
    }
}

static float side(const float *pl, Vec3 p) { return pl[0] * p.x + pl[1] * p.y + pl[2] * p.z + pl[3]; }

API RBOOL zalvabexGfxGameViewViewVolumeCheck(Obj *v, float x, float y, float z, float radius)
{
    float pl[6][4];
    planes(camera(v), pl);
    for (int k = 0; k < 6; k++)
        if (side(pl[k], (Vec3){ x, y, z }) < -radius)
            return 0;
    return 1;
}

API Obj *zalvabexGfxViewVolumeCreate(void) { return obj_new(KIND_VOLUME); }
API void zalvabexGfxViewVolumeDelete(Obj *vol) { obj_free(vol); }

API void zalvabexGfxViewVolumeInitialize(Obj *vol, Mat4 proj, Mat4 view)
{
    float pl[6][4];
    planes(zalvabexMathMatrix4Mul(view, proj), pl);
    obj_set(vol, "planes", pl, sizeof pl);
}

/* The part of the segment inside the volume; false when none is. */
API RBOOL zalvabexGfxViewVolumeSegmentClip(Obj *vol, Segment s, Segment *out)
{
    float pl[6][4], t0 = 0, t1 = 1;
    obj_get(vol, "planes", pl, sizeof pl);
    for (int k = 0; k < 6; k++) {
        float d0 = side(pl[k], s.start), d1 = side(pl[k], s.end);
        if (d0 < 0 && d1 < 0)
            return 0;
        if (d0 < 0 && d0 / (d0 - d1) > t0)
            t0 = d0 / (d0 - d1);
        if (d1 < 0 && d0 / (d0 - d1) < t1)
            t1 = d0 / (d0 - d1);
    }
    Vec3 a = s.start, d = { s.end.x - a.x, s.end.y - a.y, s.end.z - a.z };
    out->start = (Vec3){ a.x + t0 * d.x, a.y + t0 * d.y, a.z + t0 * d.z };
    out->end = (Vec3){ a.x + t1 * d.x, a.y + t1 * d.y, a.z + t1 * d.z };
    return t0 <= t1;
}

/* ---- picking ---- */

void pick_set(void *obj, int id)
{
    int i = 0;
    zlock();
    while (i < g_npick && g_pick[i].obj != obj)
        i++;
    if (i < g_npick)
        memmove(&g_pick[i], &g_pick[i + 1], (size_t)(--g_npick - i) * sizeof g_pick[0]);
    if (id >= 0 && g_npick < MAX_PICK) {
        g_pick[g_npick].obj = obj;
        g_pick[g_npick++].id = id;
    }
    zunlock();
}

/* The ids under any point of a view with a pickup frame, the top one first. */
static int picks(Obj *v, uint16_t *ids, int max)
{
    int n = 0;
    zlock();
    for (int i = g_npick; obj_geti(v, "pickupFrame") > 0 && i-- > 0 && n < max;)
        if (obj_live(g_pick[i].obj))
            ids[n++] = (uint16_t)g_pick[i].id;
    zunlock();
    return n;
}

API void zalvabexGfxGameViewAddPickupFrame(Obj *v, int size) { obj_seti(v, "pickupFrame", size); }

API uint16_t zalvabexGfxGameViewPickup(Obj *v, float x, float y, Vec3 *wpos)
{
    uint16_t id;
    float d;
    ground(v, x, y, 0, wpos, &d);
    return picks(v, &id, 1) ? id : NO_ID;
}

API int zalvabexGfxGameViewPickupDetail(Obj *v, float x, float y, uint16_t **ids, Vec3 **wpos, float **depth)
{
    int n = picks(v, g_ids, MAX_PICK);
    for (int i = 0; i < n; i++)
        if (!ground(v, x, y, 0, &g_pos[i], &g_depth[i]))
            g_depth[i] = 1;
    *ids = g_ids, *wpos = g_pos, *depth = g_depth;
    return n;
}

API int zalvabexGfxGameViewPickupRect(Obj *v, float l, float t, float r, float b, uint16_t *ids, int size, BOOL32 noTerrain, BOOL32 noManipulator)
{
    return picks(v, ids, size);
}

/* The pick ids and the depth of the view drawn last, at its size. */
API void *zalvabexGfxGameViewGetPickupIDTexture(void)
{
    uint16_t id = NO_ID;
    if (!obj_live(g_drawn) || obj_geti(g_drawn, "pickupFrame") <= 0)
        return NULL;
    picks(g_drawn, &id, 1);
    return renew(&g_pick_tex, tex_filled(zalvabexGfxGameViewGetCurrentGameView3DScreenWidth(),
                                         zalvabexGfxGameViewGetCurrentGameView3DScreenHeight(), FMT_R16, id));
}

API void *zalvabexGfxGameViewGetBaseDepthTexture(void)
{
    if (!obj_live(g_drawn))
        return NULL;
    return renew(&g_depth_tex, tex_filled(zalvabexGfxGameViewGetCurrentGameView3DScreenWidth(),
                                          zalvabexGfxGameViewGetCurrentGameView3DScreenHeight(), FMT_DEPTH, FAR_DEPTH));
}

static void ids_add(Obj *v, const char *key, uint16_t id)
{
    Ids s;
    obj_get(v, key, &s, sizeof s);
    for (int i = 0; i < s.n; i++)
        if (s.id[i] == id)
            return;
    if (s.n < MAX_IDS) {
        s.id[s.n++] = id;
        obj_set(v, key, &s, sizeof s);
    }
}

API void zalvabexGfxGameViewAddHilightPickupID(Obj *v, uint16_t id) { ids_add(v, "hilight", id); }
API void zalvabexGfxGameViewAddHoverHilightPickupID(Obj *v, uint16_t id) { ids_add(v, "hoverHilight", id); }
API void zalvabexGfxGameViewClearHilightPickupID(Obj *v) { obj_seti(v, "hilight", 0); }
API void zalvabexGfxGameViewClearHoverHilightPickupID(Obj *v) { obj_seti(v, "hoverHilight", 0); }
API int zalvabexGfxGameViewGetHilightPickupIDCount(Obj *v) { return obj_geti(v, "hilight"); }

API void zalvabexGfxGameViewGetHilightPickupIDs(Obj *v, uint16_t *buf, int size)
{
    Ids s;
    obj_get(v, "hilight", &s, sizeof s);
    memcpy(buf, s.id, (size_t)(s.n < size ? s.n : size) * sizeof(uint16_t));
}
