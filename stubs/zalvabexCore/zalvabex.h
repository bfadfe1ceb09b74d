/* Stand-in for the native engine zalvabexCore.dll (a renderer and platform layer that is not
 * rebuilt here). It draws nothing: it keeps what the managed code gives it, gives it back, calls
 * back where the managed code waits for a callback, and computes the maths it is asked for.
 * This header holds what every part of the stand-in shares. */
#ifndef ZALVABEX_STANDIN_H
#define ZALVABEX_STANDIN_H

#include <stddef.h>
#include <stdint.h>
#include <string.h>

#define API __attribute__((visibility("default")))

/* Marshalling under Mono x86_64: a C# bool parameter arrives as 4 bytes, a
 * [return: MarshalAs(UnmanagedType.I1)] bool is returned as 1 byte. */
typedef int32_t BOOL32;
typedef uint8_t RBOOL;

typedef struct { float x, y; } Vec2;
typedef struct { float x, y, z; } Vec3;
typedef struct { float x, y, z, w; } Vec4;
typedef struct { float r, g, b, a; } Color;
/* SharpZalvabexMath.Matrix4: rows m00..m03, m10..m13, ...; translation in m30..m32. */
typedef struct { float m[16]; } Mat4;

/* An engine object: a reference count and a store of named values, so a setter keeps what it is
 * given and the matching getter gives it back. kind tells what it stands for; ext may point at
 * data of its own kind, freed with the object. */
typedef struct Prop Prop;
typedef struct Obj {
    int kind;
    int refs;
    Prop *props;
    void *ext;
} Obj;

Obj *obj_new(int kind);
/* Frees a live object once; a pointer that is not (or no longer) live is ignored. */
void obj_free(void *o);
int obj_live(const void *o);
/* Drops one reference; frees the object at zero. Returns the count left. */
int obj_release(void *o);
void obj_set(void *o, const char *key, const void *data, size_t size);
/* Copies the stored value into out and returns 1; returns 0 and zeroes out when there is none. */
int obj_get(const void *o, const char *key, void *out, size_t size);
void obj_seti(void *o, const char *key, int v);
int obj_geti(const void *o, const char *key);
void obj_setf(void *o, const char *key, float v);
float obj_getf(const void *o, const char *key);
void obj_setp(void *o, const char *key, void *v);
void *obj_getp(const void *o, const char *key);
/* Strings are stored with their terminating zero; a missing one reads as "". */
void obj_sets(void *o, const char *key, const char *s);
const char *obj_gets(const void *o, const char *key);

/* A key formatted printf-style, in one of a few buffers of the calling thread that later calls
 * reuse: use it at once. Keys are cut to 63 bytes, as the store keeps them. */
const char *keyf(const char *fmt, ...);
/* Appends a value to a list kept on an object: count holds its length, fmt (with %d) names each
 * item. Returns the item's index. */
int obj_push(void *o, const char *count, const char *fmt, const void *v, size_t size);
/* Appends printf-style text to a string kept on an object. */
void obj_appendf(void *o, const char *key, const char *fmt, ...);
/* The core's (recursive) lock: held while a shared registry changes; no callback runs under it. */
void zlock(void);
void zunlock(void);
/* Hands a string out as the managed side takes it: its pointer and its length. */
void out_str(const char *s, const char **str, int *len);
/* The whole of a file, zero-terminated, to free(); NULL if unreadable. size (if not NULL) gets
 * its length. file_mtime: its modification time in nanoseconds, -1 when there is no such file. */
void *read_file(const char *path, size_t *size);
int64_t file_mtime(const char *path);

/* Writes a line to the log: stdout and every registered external logger. */
void zlog(unsigned type, const char *fmt, ...);

/* Textures and materials (texture.c, material.c), for the parts that hand them out. A texture or
 * material counts plain references (Obj.refs) and external ones apart and is freed when both are
 * gone; ref_change adds d to one of them and returns the total left (-1 for no live object). */
int ref_change(void *o, int ex, int d);
/* The texture of an image file, shared by path (a plain reference added); NULL if unreadable. */
void *tex_load(const char *path, int srgb);
void tex_unref(void *t);
void *material_new(const uint8_t *guid, const char *name);
/* The material made last under guid that still lives; NULL if none. */
void *material_find(const uint8_t *guid);
/* An instance of a material, holding a plain reference on it. */
void *mtlinst_new(void *mtl);

/* Start-up, frame loop and game view (entry.c, task.c, diag.c, gameview.c). zsys() is the engine's
 * own object: the main window ("window"), the frame loop ("frameElapsed", "closeRequested",
 * "frames") and settings that have no getter. znow: seconds on a monotonic clock. */
Obj *zsys(void);
double znow(void);
/* Ends the job thread, if one runs, once its queued jobs have run (task.c; Entry.finalize). */
void job_thread_end(void);
/* The error that Entry's popLastError reads; the plugin scan sets it. */
extern unsigned g_platform_error;
/* Drops one value stored on an object; obj_count: the live objects; obj_at: the i-th of them
 * (walk them under zlock). */
void obj_unset(void *o, const char *key);
size_t obj_count(void);
Obj *obj_at(size_t i);
/* Runs a game view's draw work (hooks, commands) in zalvabexGfxGameViewDraw; gameview.c has an
 * empty weak default, the graphics part the real one. */
void view_draw_callbacks(Obj *view);
/* A view's size: its viewport size, else its viewport, else the main window's (gameview.c). */
void view_size(Obj *v, int *w, int *h);

/* Graphics read-back and draw work (readback.c, drawhook.c). g_drawn: the view drawn last;
 * color_rgba, view_rgba: a colour, a view's background colour, as one RGBA8 pixel (R in the low
 * byte); tex_fill: sets every pixel of a texture to one value; FAR_DEPTH: the depth pixel of
 * the far plane (1.0f). */
#define FAR_DEPTH 0x3f800000u
extern Obj *g_drawn;
uint32_t color_rgba(Color c);
uint32_t view_rgba(Obj *v);
void tex_fill(void *t, uint32_t v);
/* Picking (readback.c): a part whose objects take a pickup ID registers each object here with its
 * ID; StopPickup registers it with -1. */
void pick_set(void *obj, int id);
/* Keeps an object's "pickupID" (id < 0: the one it has) and "stopPickup" and calls pick_set as
 * they say (geometry.c). */
void pickup(void *o, int id, int stop);
/* The geometry part calls fn for each geometry instance shown in view (every one for NULL);
 * drawhook.c has an empty weak default. */
void view_each_geometry(Obj *view, void (*fn)(void *gi, void *arg), void *arg);

/* Exports that other parts of the stand-in call: matrices (math.c; IDENTITY is the identity),
 * textures (texture.c), the window and view (entry.c, gameview.c), materials (material.c). */
extern const Mat4 IDENTITY;
Mat4 zalvabexMathMatrix4Mul(Mat4 a, Mat4 b), zalvabexMathMatrix4Inverse(Mat4 a);
void *zalvabexGfxTextureCreateWithFormat(int w, int h, int fmt, int mips);
int zalvabexGfxTextureGetWidth(void *t), zalvabexGfxTextureGetHeight(void *t);
void zalvabexGfxTextureGetPixels(void *t, uint32_t *buf, int level);
void zalvabexGfxTextureEnableWrite(void *t), zalvabexGfxTextureApply(void *t);
void zalvabexGfxTextureStoreSubImage2DUInt32(void *t, int x, int y, int w, int h, const uint32_t *b, int fmt, int sx, int sy, int stride, int level);
float zalvabexNonameGetMainWindowWidth(void), zalvabexNonameGetMainWindowHeight(void);
int zalvabexGfxGameViewGetCurrentGameView3DScreenWidth(void), zalvabexGfxGameViewGetCurrentGameView3DScreenHeight(void);
void zalvabexGfxMaterialRemoveRef(void *m), zalvabexGfxMaterialInstanceDelete(void *i);
void zalvabexGfxMaterialAddRef(void *m), zalvabexGfxMaterialSetDefText(void *m, const char *text);
void zalvabexGfxMaterialSetTextureFileName(void *m, const char *slot, const char *file);

#endif
