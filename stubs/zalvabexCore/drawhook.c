/* Stand-in for the native engine zalvabexCore.dll: draw hooks, command buffers and framebuffers
 * (SharpZalvabexGfx.GameViewDrawHook, InternalCommandBuffer, Framebuffer, GameView.addDrawHook and
 * addDrawCommand). A command buffer keeps its commands and carries them out when it runs:
 * framebuffer binds, clears and copies act on the framebuffers' textures, draws are kept and
 * rasterise nothing. When a view draws, each of its hooks is called at every hook point in turn
 * with a new command buffer that runs when the hook returns, and the command buffers added to the
 * view run once, at their draw event. */
#include "zalvabex.h"
#include <stdlib.h>

enum { KIND_HOOK = 0x484f4f4b, KIND_CMDS = 0x434d4453, KIND_FB = 0x46425546, KIND_VBO = 0x56424f21, MAX_LIST = 32, STACK = 8 };
enum { OP_DRAW, OP_BIND, OP_REVERT, OP_PUSH, OP_POP, OP_CLEAR, OP_COPY };

typedef void (*HookCallback)(void *body, Obj *cmds, int point);
typedef BOOL32 (*FilterCallback)(void *id, void *geometry);
typedef struct { HookCallback cb; void *body; } Hook;
typedef struct { int op; void *p; float f[4]; int i[4]; } Cmd;
typedef struct { int n; Cmd c[]; } Cmds;
typedef struct { int n; Obj *p[MAX_LIST]; } List;

static Obj *g_drawing;

/* The geometry part calls fn for each geometry instance shown in view (every one for NULL). */
__attribute__((weak)) void view_each_geometry(Obj *view, void (*fn)(void *gi, void *arg), void *arg) {}

/* ---- framebuffers: a colour and a depth texture, freed with the last reference ---- */

API Obj *zalvabexGfxFramebufferGetTemporaryFramebuffer(int colorfmt, int depthfmt, int w, int h)
{
    Obj *f = obj_new(KIND_FB);
    void *t[2] = { colorfmt >= 0 ? zalvabexGfxTextureCreateWithFormat(w, h, colorfmt, 1) : NULL,
                   depthfmt >= 0 ? zalvabexGfxTextureCreateWithFormat(w, h, depthfmt, 1) : NULL };
    obj_set(f, "textures", t, sizeof t);
    return f;
}

static void fb_change(Obj *f, int d)
{
    void *t[2];
    if (obj_live(f) && (f->refs += d) <= 0) {
        obj_get(f, "textures", t, sizeof t);
        tex_unref(t[0]);
        tex_unref(t[1]);
        obj_free(f);
    }
}

API void zalvabexGfxFramebufferAddRef(Obj *f) { fb_change(f, 1); }
API void zalvabexGfxFramebufferRemoveRef(Obj *f) { fb_change(f, -1); }
API void zalvabexGfxFramebufferReleaseTemporaryFramebuffer(Obj *f) { fb_change(f, -1); }

API void *zalvabexGfxFramebufferGetTexture(Obj *f, int index)
{
    void *t[2];
    obj_get(f, "textures", t, sizeof t);
    return index == 0 || index == 1 ? t[index] : NULL;
}

/* The w x h window at x, y of an attachment (0 outside it); the caller frees it. */
static uint32_t *fb_read(Obj *f, int index, int x, int y, int w, int h)
{
    void *t = zalvabexGfxFramebufferGetTexture(f, index);
    int tw = zalvabexGfxTextureGetWidth(t), th = zalvabexGfxTextureGetHeight(t);
    uint32_t *all = calloc((size_t)tw * th + 1, 4), *out = calloc((size_t)w * h + 1, 4);
    zalvabexGfxTextureGetPixels(t, all, 0);
    for (int j = 0; j < h; j++)
        for (int i = 0; i < w; i++)
            if (x + i >= 0 && x + i < tw && y + j >= 0 && y + j < th)
                out[j * w + i] = all[(y + j) * tw + x + i];
    free(all);
    return out;
}

API void zalvabexGfxFramebufferReadPixelsRGBAU8(Obj *f, int target, int x, int y, int w, int h, uint32_t *buf)
{
    uint32_t *p = fb_read(f, target, x, y, w, h);
    memcpy(buf, p, (size_t)w * h * 4);
    free(p);
}

API void zalvabexGfxFramebufferReadPixelsRGBAF32(Obj *f, int target, int x, int y, int w, int h, float *buf)
{
    uint32_t *p = fb_read(f, target, x, y, w, h);
    for (int i = 0; i < w * h * 4; i++)
        buf[i] = (p[i / 4] >> (i % 4 * 8) & 0xff) / 255.0f;
    free(p);
}

API void zalvabexGfxFramebufferReadPixelsDepthF32(Obj *f, int x, int y, int w, int h, float *buf)
{
    uint32_t *p = fb_read(f, 1, x, y, w, h);
    memcpy(buf, p, (size_t)w * h * 4);
    free(p);
}

API void zalvabexGfxFramebufferReadPixelsRU16(Obj *f, int target, int x, int y, int w, int h, uint16_t *buf)
{
    uint32_t *p = fb_read(f, target, x, y, w, h);
    for (int i = 0; i < w * h; i++)
        buf[i] = (uint16_t)p[i];
    free(p);
}

/* ---- command buffers ---- */

API Obj *zalvabexGfxGfxDriverCreateGameViewDrawCommandBuffer(void) { return obj_new(KIND_CMDS); }

static void rec(Obj *b, Cmd c)
{
    if (!obj_live(b))
        return;
    Cmds *s = b->ext;
    int n = s ? s->n : 0;
    s = realloc(s, sizeof(Cmds) + (n + 1) * sizeof(Cmd));
    s->c[n] = c;
    s->n = n + 1;
    b->ext = s;
}

/* Frees a command buffer with the transient vertex memory its draws read. */
static void cmds_free(Obj *b)
{
    Cmds *s = obj_live(b) ? b->ext : NULL;
    for (int i = 0; s && i < s->n; i++)
        if (s->c[i].op == OP_DRAW && obj_live(s->c[i].p) && ((Obj *)s->c[i].p)->kind == KIND_VBO)
            obj_free(s->c[i].p);
    obj_free(b);
}

/* Copies the w x h window at x, y of the target (a framebuffer, or the view) into tex. */
static void copy(Obj *target, Obj *view, void *tex, int x, int y, int w, int h)
{
    void *src = target ? zalvabexGfxFramebufferGetTexture(target, 0) : NULL;
    int tw = src ? zalvabexGfxTextureGetWidth(src) : w, th = src ? zalvabexGfxTextureGetHeight(src) : h;
    uint32_t *p = calloc((size_t)tw * th + 1, 4);
    if (src)
        zalvabexGfxTextureGetPixels(src, p, 0);
    for (int i = 0; !src && i < w * h; i++)
        p[i] = view_rgba(view);
    if (!src)
        x = y = 0;
    zalvabexGfxTextureEnableWrite(tex);
    zalvabexGfxTextureStoreSubImage2DUInt32(tex, 0, 0, x + w > tw ? tw - x : w, y + h > th ? th - y : h, p, 0, x, y, tw, 0);
    zalvabexGfxTextureApply(tex);
    free(p);
}

static void run(Obj *b, Obj *view)
{
    Cmds *s = obj_live(b) ? b->ext : NULL;
    Obj *target = NULL, *stack[STACK];
    int sp = 0;
    for (int i = 0; s && i < s->n; i++) {
        Cmd *c = &s->c[i];
        if ((c->op == OP_BIND || c->op == OP_PUSH) && sp < STACK)
            stack[sp++] = target;
        if (c->op == OP_BIND)
            target = c->p;
        else if ((c->op == OP_REVERT || c->op == OP_POP) && sp > 0)
            target = stack[--sp];
        else if (c->op == OP_CLEAR && obj_live(target)) {
            void *t[2];
            obj_get(target, "textures", t, sizeof t);
            if (c->i[0] && t[0])
                tex_fill(t[0], color_rgba((Color){ c->f[0], c->f[1], c->f[2], c->f[3] }));
            if (c->i[1] && t[1])
                tex_fill(t[1], FAR_DEPTH);
        } else if (c->op == OP_COPY && obj_live(c->p))
            copy(obj_live(target) ? target : NULL, view, c->p, c->i[0], c->i[1], c->i[2], c->i[3]);
    }
}

API void zalvabexGfxGfxDriverExecImmediate(Obj *b, Obj *view)
{
    run(b, view);
    cmds_free(b);
}

/* Transient vertex memory of size bytes, freed with the command buffer that draws from it. */
API void *zalvabexGfxDriverGetVertexBuffer(int size, Obj **vbo, int *offset)
{
    *vbo = obj_new(KIND_VBO);
    (*vbo)->ext = calloc((size_t)size + 1, 1);
    *offset = 0;
    return (*vbo)->ext;
}

API void zalvabexGfxGameViewDrawCommandBufferSetViewport(Obj *b, uint16_t x, uint16_t y, uint16_t w, uint16_t h)
{
    obj_set(b, "viewport", (int[4]){ x, y, w, h }, sizeof(int[4]));
}

API void zalvabexGfxGameViewDrawCommandBufferStoreSystemParameter(Obj *b, Mat4 proj, Mat4 view)
{
    obj_set(b, "proj", &proj, sizeof proj);
    obj_set(b, "view", &view, sizeof view);
}

API void zalvabexGfxGameViewDrawCommandBufferClearFramebuffer(Obj *b, float r, float g, float bl, float a, BOOL32 color, BOOL32 depth, BOOL32 stencil)
{
    rec(b, (Cmd){ OP_CLEAR, NULL, { r, g, bl, a }, { color, depth, stencil } });
}

API void zalvabexGfxGameViewDrawCommandBufferBindFramebuffer(Obj *b, Obj *fb) { rec(b, (Cmd){ OP_BIND, fb }); }
API void zalvabexGfxGameViewDrawCommandBufferRevertFramebuffer(Obj *b) { rec(b, (Cmd){ OP_REVERT }); }
API void zalvabexGfxGameViewDrawCommandBufferPushFramebuffer(Obj *b) { rec(b, (Cmd){ OP_PUSH }); }
API void zalvabexGfxGameViewDrawCommandBufferPopFramebuffer(Obj *b) { rec(b, (Cmd){ OP_POP }); }

API void zalvabexGfxGameViewDrawCommandBufferCopyFramebuffer(Obj *b, void *tex, int x, int y, int w, int h)
{
    rec(b, (Cmd){ OP_COPY, tex, { 0 }, { x, y, w, h } });
}

API void zalvabexGfxGameViewDrawCommandBufferDrawVertices(Obj *b, int prim, void *shader, int pass, int flags, int vd, int count, void *tex,
    int state, int polygon, Mat4 m, Obj *vbo, int vboffset, const uint8_t *uniform, uint32_t uniformSize, float lineWidth)
{
    rec(b, (Cmd){ OP_DRAW, vbo, { lineWidth }, { prim, count, vboffset } });
}

API void zalvabexGfxGameViewDrawCommandBufferDrawScreen(Obj *b, void *mtl, int pass) { rec(b, (Cmd){ OP_DRAW, mtl, { 0 }, { pass } }); }

API void zalvabexGfxGameViewDrawCommandBufferDrawModelInstance(Obj *b, void *model, void *mtl, int pass, BOOL32 dither)
{
    rec(b, (Cmd){ OP_DRAW, model, { 0 }, { pass } });
}

API void zalvabexGfxGameViewDrawCommandBufferDrawGeometry(Obj *b, void *gi, void *mtl, int pass, BOOL32 dither)
{
    rec(b, (Cmd){ OP_DRAW, gi, { 0 }, { pass } });
}

typedef struct { Obj *b; FilterCallback cb; void *id; int pass; } Filter;

static void filter_one(void *gi, void *arg)
{
    Filter *f = arg;
    if (f->cb(f->id, gi))
        rec(f->b, (Cmd){ OP_DRAW, gi, { 0 }, { f->pass } });
}

/* The filter is asked inside the call about each geometry of the view being drawn. */
API void zalvabexGfxGameViewDrawCommandBufferDrawGeometries(Obj *b, FilterCallback cb, void *id, void *mtl, int pass, BOOL32 dither)
{
    Filter f = { b, cb, id, pass };
    view_each_geometry(g_drawing, filter_one, &f);
}

/* ---- hooks and draw commands of a view ---- */

API Obj *zalvabexGfxGameViewCreateNativeDrawHook(HookCallback cb, void *body)
{
    Obj *h = obj_new(KIND_HOOK);
    h->ext = malloc(sizeof(Hook));
    *(Hook *)h->ext = (Hook){ cb, body };
    return h;
}

API void zalvabexGfxGameViewDeleteNativeDrawHook(Obj *h) { obj_free(h); }

static void list_add(Obj *v, const char *key, Obj *p)
{
    List l;
    obj_get(v, key, &l, sizeof l);
    for (int i = 0; i < l.n; i++)
        if (l.p[i] == p)
            return;
    if (l.n < MAX_LIST) {
        l.p[l.n++] = p;
        obj_set(v, key, &l, sizeof l);
    }
}

API void zalvabexGfxGameViewAddDrawHook(Obj *v, Obj *h) { list_add(v, "drawHooks", h); }
API void zalvabexGfxGameViewClearDrawHook(Obj *v) { obj_seti(v, "drawHooks", 0); }

API void zalvabexGfxGameViewRemoveDrawHook(Obj *v, Obj *h)
{
    List l;
    obj_get(v, "drawHooks", &l, sizeof l);
    for (int i = 0; i < l.n; i++)
        if (l.p[i] == h) {
            memmove(&l.p[i], &l.p[i + 1], (size_t)(--l.n - i) * sizeof(Obj *));
            obj_set(v, "drawHooks", &l, sizeof l);
        }
}

/* The view takes the command buffer over. */
API void zalvabexGfxGameViewAddDrawCommand(Obj *v, int event, Obj *b)
{
    obj_seti(b, "event", event);
    list_add(v, "drawCommands", b);
}

void view_draw_callbacks(Obj *v)
{
    /* The draw in order: hook points as -(point + 1), draw events (DrawEvent) as themselves. */
    static const signed char order[] = { -1, -2, 0, 1, 2, 3, -3, -4, 4, -5, -6 };
    List hooks, cmds;
    obj_get(v, "drawHooks", &hooks, sizeof hooks);
    obj_get(v, "drawCommands", &cmds, sizeof cmds);
    obj_seti(v, "drawCommands", 0);
    g_drawing = g_drawn = v;
    for (size_t s = 0; s < sizeof order; s++)
        for (int i = 0; i < (order[s] < 0 ? hooks.n : cmds.n); i++)
            if (order[s] >= 0 && obj_geti(cmds.p[i], "event") == order[s])
                run(cmds.p[i], v);
            else if (order[s] < 0 && obj_live(hooks.p[i])) {
                Hook *h = hooks.p[i]->ext;
                Obj *b = obj_new(KIND_CMDS);
                h->cb(h->body, b, -order[s] - 1);
                run(b, v);
                cmds_free(b);
            }
    for (int i = 0; i < cmds.n; i++)
        cmds_free(cmds.p[i]);
    g_drawing = NULL;
}
