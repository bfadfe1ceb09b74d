/* Stand-in for zalvabexCore.dll: SpriteBatch. It draws nothing: queued sprites, rectangles, text and
 * command buffer makers are kept as records (texture, matrix, colour, clip) in the batch's ext until
 * zalvabexGfxSpriteBatchDraw drops them with clearItems set. */
#include "zalvabex.h"
#include <math.h>
#include <stdlib.h>

enum { KIND_SPRITEBATCH = 0x53505254, MAXCLIP = 64 };
enum { REC_SPRITE, REC_SPRITE_VR, REC_FILL_RECT, REC_LINE_RECT, REC_TEXT, REC_MAKER };

typedef struct { float x1, y1, x2, y2; } Rect;
typedef struct {
    int32_t kind, zorder, clip, masked;
    void *tex;      /* the texture; the font of a text, the maker of a maker */
    Mat4 mtx;
    Vec2 ofs, size, uv0, uv1;
    Color color;
    Rect cliprect;  /* the innermost pushed clip rectangle in screen space, when clip is set */
    void *shader;
} Rec;
typedef struct {
    int n, cap, depth, masked;
    Rec mask;
    Rect clips[MAXCLIP];
    Rec recs[];
} Batch;

static Rec *queue(void *sb, int kind, Mat4 mtx, void *tex, Vec2 ofs, Vec2 size, Color color, int zorder, int clip)
{
    Obj *o = sb;
    if (!obj_live(o))
        return NULL;
    Batch *b = o->ext;
    if (b->n == b->cap) {
        b->cap = b->cap ? b->cap * 2 : 16;
        o->ext = b = realloc(b, sizeof *b + b->cap * sizeof(Rec));
    }
    Rec *r = &b->recs[b->n++];
    *r = (Rec){ kind, zorder, clip != 0, b->masked, tex, mtx, ofs, size, { 0, 0 }, { 0, 0 }, color };
    if (clip && b->depth)
        r->cliprect = b->clips[(b->depth < MAXCLIP ? b->depth : MAXCLIP) - 1];
    return r;
}

API void *zalvabexGfxSpriteBatchCreate(void)
{
    Obj *o = obj_new(KIND_SPRITEBATCH);
    o->ext = calloc(1, sizeof(Batch));
    return o;
}

API void zalvabexGfxSpriteBatchRemoveRef(void *sb) { obj_release(sb); }

/* pivot, then scale, then rotation about X, Y and Z (radians), then position; row vectors. */
API Mat4 zalvabexGfxSpriteBatchMakeMatrix(Vec2 pos, Vec3 rot, Vec2 scale, Vec2 pivot)
{
    float cx = cosf(rot.x), sx = sinf(rot.x), cy = cosf(rot.y), sy = sinf(rot.y), cz = cosf(rot.z), sz = sinf(rot.z);
    Mat4 m = { { scale.x, 0, 0, 0, 0, scale.y, 0, 0, 0, 0, 1, 0, -pivot.x * scale.x, -pivot.y * scale.y, 0, 1 } };
    m = zalvabexMathMatrix4Mul(m, (Mat4){ { 1, 0, 0, 0, 0, cx, sx, 0, 0, -sx, cx, 0, 0, 0, 0, 1 } });
    m = zalvabexMathMatrix4Mul(m, (Mat4){ { cy, 0, -sy, 0, 0, 1, 0, 0, sy, 0, cy, 0, 0, 0, 0, 1 } });
    m = zalvabexMathMatrix4Mul(m, (Mat4){ { cz, sz, 0, 0, -sz, cz, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 } });
    m.m[12] += pos.x;
    m.m[13] += pos.y;
    return m;
}

API void zalvabexGfxSpriteBatchDrawSprite(void *sb, Mat4 mtx, void *tex, Vec2 ofs, Vec2 size, Vec2 uv0, Vec2 uv1,
                                          Color color, int zorder, BOOL32 clip, void *shader, void *uniform, int uniformSize)
{
    Rec *r = queue(sb, REC_SPRITE, mtx, tex, ofs, size, color, zorder, clip);
    if (r)
        r->uv0 = uv0, r->uv1 = uv1, r->shader = shader;
}

API void zalvabexGfxSpriteBatchDrawSpriteVr(void *sb, Mat4 mtx, void *tex, Vec2 ofs, Vec2 size, Vec2 uv0, Vec2 uv1, Color color, int zorder)
{
    Rec *r = queue(sb, REC_SPRITE_VR, mtx, tex, ofs, size, color, zorder, 0);
    if (r)
        r->uv0 = uv0, r->uv1 = uv1;
}

API void zalvabexGfxSpriteBatchDrawFillRect(void *sb, Mat4 mtx, Vec2 ofs, Vec2 size, Color color, int zorder, BOOL32 clip)
{
    queue(sb, REC_FILL_RECT, mtx, NULL, ofs, size, color, zorder, clip);
}

API void zalvabexGfxSpriteBatchDrawLineRect(void *sb, Mat4 mtx, Vec2 ofs, Vec2 size, Color color, int zorder, BOOL32 clip)
{
    queue(sb, REC_LINE_RECT, mtx, NULL, ofs, size, color, zorder, clip);
}

/* The text itself is not laid out (the stand-in has no glyphs); its origin is kept as the offset. */
API void zalvabexGfxSpriteBatchDrawText(void *sb, Mat4 mtx, void *font, const char *text, Vec2 origin, Color color,
                                        int zorder, int halign, int valign, BOOL32 italic, BOOL32 clip)
{
    queue(sb, REC_TEXT, mtx, font, origin, (Vec2){ 0, 0 }, color, zorder, clip);
}

API void zalvabexGfxSpriteBatchAddCommandBufferMaker(void *sb, void *maker)
{
    queue(sb, REC_MAKER, IDENTITY, maker, (Vec2){ 0, 0 }, (Vec2){ 0, 0 }, (Color){ 1, 1, 1, 1 }, 0, 0);
}

/* Sprites queued after this are marked as masked until ResetMask. */
API void zalvabexGfxSpriteBatchSetMask(void *sb, Mat4 mtx, void *tex, Vec2 ofs, Vec2 size, Vec2 uv0, Vec2 uv1, Color color)
{
    Obj *o = sb;
    if (!obj_live(o))
        return;
    Batch *b = o->ext;
    b->mask = (Rec){ REC_SPRITE, 0, 0, 0, tex, mtx, ofs, size, uv0, uv1, color };
    b->masked = 1;
}

API void zalvabexGfxSpriteBatchResetMask(void *sb)
{
    if (obj_live(sb))
        ((Batch *)((Obj *)sb)->ext)->masked = 0;
}

/* The rectangle is taken to screen space by mtx; a recursive clip is cut to the one it is pushed in. */
API void zalvabexGfxSpriteBatchPushClipRect(void *sb, Rect r, Mat4 m, BOOL32 recursive)
{
    Obj *o = sb;
    if (!obj_live(o))
        return;
    Batch *b = o->ext;
    float x1 = r.x1 * m.m[0] + r.y1 * m.m[4] + m.m[12], y1 = r.x1 * m.m[1] + r.y1 * m.m[5] + m.m[13];
    float x2 = r.x2 * m.m[0] + r.y2 * m.m[4] + m.m[12], y2 = r.x2 * m.m[1] + r.y2 * m.m[5] + m.m[13];
    Rect c = { fminf(x1, x2), fminf(y1, y2), fmaxf(x1, x2), fmaxf(y1, y2) };
    if (recursive && b->depth) {
        Rect p = b->clips[(b->depth < MAXCLIP ? b->depth : MAXCLIP) - 1];
        c = (Rect){ fmaxf(c.x1, p.x1), fmaxf(c.y1, p.y1), fminf(c.x2, p.x2), fminf(c.y2, p.y2) };
    }
    if (b->depth < MAXCLIP)
        b->clips[b->depth] = c;
    b->depth++;
}

API void zalvabexGfxSpriteBatchPopClipRect(void *sb)
{
    if (obj_live(sb) && ((Batch *)((Obj *)sb)->ext)->depth > 0)
        ((Batch *)((Obj *)sb)->ext)->depth--;
}

API void zalvabexGfxSpriteBatchSetCameraMatrix(void *sb, float fovy, float xangle, float yangle)
{
    obj_set(sb, "camera", &(Vec3){ fovy, xangle, yangle }, sizeof(Vec3));
}
API void zalvabexGfxSpriteBatchSetProjectionMatrix(void *sb, Mat4 m) { obj_set(sb, "proj", &m, sizeof m); }
API void zalvabexGfxSpriteBatchSetViewMatrix(void *sb, Mat4 m) { obj_set(sb, "view", &m, sizeof m); }
API void zalvabexGfxSpriteBatchSetScreenSize(void *sb, float w, float h) { obj_set(sb, "screen", &(Vec2){ w, h }, sizeof(Vec2)); }

/* Nothing is rasterised and no pick-up ids are drawn; the queue is consumed when clearItems is set. */
API void zalvabexGfxSpriteBatchDraw(void *sb, void *icb, BOOL32 pickup, int *pickupid, void *fb, int vx, int vy, int vw, int vh, BOOL32 clearItems)
{
    Obj *o = sb;
    *pickupid = -1;
    if (!obj_live(o))
        return;
    Batch *b = o->ext;
    obj_seti(o, "drawn", b->n);
    obj_set(o, "viewport", (int[4]){ vx, vy, vw, vh }, sizeof(int[4]));
    if (clearItems)
        b->n = 0;
}

API void zalvabexGfxGameViewSetSpriteBatch(void *view, void *sb) { obj_setp(view, "spritebatch", sb); }

/* For tests only (the engine has no such call): copies queued record i into out when there is one
 * and returns how many records are queued. */
API int zalvabexGfxSpriteBatchTestGetRecord(void *sb, int i, Rec *out)
{
    Obj *o = sb;
    if (!obj_live(o))
        return 0;
    Batch *b = o->ext;
    if (i >= 0 && i < b->n)
        *out = b->recs[i];
    return b->n;
}
