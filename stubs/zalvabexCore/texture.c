/* Stand-in for zalvabexCore.dll: textures (SharpZalvabexGfx.Texture, the GfxDriver texture calls,
 * the plugin loader's list of loadable image files). A texture keeps its size, format and settings
 * as props and its level-0 RGBA pixels (one uint32 each, R in the low byte) in ext. Image files are
 * not decoded, except uncompressed 24/32-bit BMP: the pixel size is read from the PNG, JPEG or BMP
 * header. Textures loaded from files are shared by path. */
#include "zalvabex.h"
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <strings.h>

enum { KIND_TEXTURE = 0x54455854, FMT_RGBA = 0, FMT_SRGBA8 = 11, FMT_SRGB8 = 12, FMT_RGB10_A2 = 13 };

static Obj **g_files;
static int g_nfiles;
static char *g_dirs[64];
static int g_ndirs, g_serial;

int ref_change(void *o, int ex, int d)
{
    Obj *p = o;
    if (!obj_live(p))
        return -1;
    int e = obj_geti(p, "exref") + (ex ? d : 0);
    obj_seti(p, "exref", e);
    p->refs += ex ? 0 : d;
    return p->refs + e;
}

static void tex_change(void *t, int ex, int d)
{
    zlock();
    if (ref_change(t, ex, d) == 0) {
        for (int i = 0; i < g_nfiles; i++)
            if (g_files[i] == t)
                g_files[i] = g_files[--g_nfiles];
        obj_free(t);
    }
    zunlock();
}

void tex_unref(void *t) { tex_change(t, 0, -1); }

static uint32_t be32(const uint8_t *b) { return (uint32_t)b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]; }
static int32_t le32(const uint8_t *b) { return (int32_t)(b[0] | b[1] << 8 | b[2] << 16 | (uint32_t)b[3] << 24); }

/* Reads the pixel size from a PNG, BMP or JPEG header; 0 when the data is none of them. */
static int img_size(const uint8_t *b, size_t n, int *w, int *h)
{
    if (n >= 24 && !memcmp(b, "\x89PNG", 4)) {
        *w = (int)be32(b + 16), *h = (int)be32(b + 20);
        return 1;
    }
    if (n >= 30 && b[0] == 'B' && b[1] == 'M') {
        *w = le32(b + 18), *h = abs(le32(b + 22));
        return 1;
    }
    for (size_t i = 2; n > 2 && b[0] == 0xFF && b[1] == 0xD8 && i + 9 < n && b[i] == 0xFF; i += 2 + (b[i + 2] << 8 | b[i + 3])) {
        uint8_t m = b[i + 1];
        if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) {
            *h = b[i + 5] << 8 | b[i + 6], *w = b[i + 7] << 8 | b[i + 8];
            return 1;
        }
    }
    return 0;
}

/* The pixels of an uncompressed 24- or 32-bit BMP; NULL for anything else. */
static uint32_t *bmp_pixels(const uint8_t *b, size_t n, int w, int h)
{
    if (n < 34 || b[0] != 'B' || b[1] != 'M' || (b[28] != 24 && b[28] != 32) || b[30] != 0)
        return NULL;
    int bpp = b[28] / 8, top = le32(b + 22) < 0;
    size_t off = (size_t)le32(b + 10), stride = ((size_t)w * bpp + 3) / 4 * 4;
    if (off + stride * h > n)
        return NULL;
    uint32_t *px = malloc((size_t)w * h * 4 + 4);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            const uint8_t *s = b + off + stride * (top ? y : h - 1 - y) + x * bpp;
            px[y * w + x] = s[2] | s[1] << 8 | s[0] << 16 | (uint32_t)(bpp == 4 ? s[3] : 255) << 24;
        }
    return px;
}

/* The file a texture path names: as given (backslashes read as slashes), else found under the
 * pushed base directories, innermost first. */
static const char *resolve(const char *path, char *buf, size_t size)
{
    char p[2048];
    snprintf(p, sizeof p, "%s", path);
    for (char *c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    for (int i = g_ndirs; file_mtime(p) < 0 && i-- > 0;) {
        snprintf(buf, size, "%s/%s", g_dirs[i], p);
        if (file_mtime(buf) >= 0)
            return buf;
    }
    snprintf(buf, size, "%s", p);
    return buf;
}

/* Loaded textures are shared by the file itself: one relative path may name other files elsewhere. */
static void full_path(const char *path, char *full)
{
    if (!realpath(path, full))
        snprintf(full, PATH_MAX, "%s", path);
}

static void set_path(Obj *t, const char *path)
{
    char full[PATH_MAX];
    full_path(path, full);
    obj_sets(t, "path", path);
    obj_sets(t, "full", full);
}

static Obj *tex_new(int w, int h, int fmt, int srgb, int mips)
{
    Obj *t = obj_new(KIND_TEXTURE);
    obj_seti(t, "w", w);
    obj_seti(t, "h", h);
    obj_seti(t, "fmt", fmt);
    obj_seti(t, "srgb", srgb);
    obj_seti(t, "mip", mips);
    return t;
}

/* Takes size and (for BMP) pixels from an image file's bytes; 0 when they are no image. */
static int tex_image(Obj *t, const uint8_t *b, size_t n)
{
    int w, h;
    if (!b || !img_size(b, n, &w, &h))
        return 0;
    obj_seti(t, "w", w);
    obj_seti(t, "h", h);
    free(t->ext);
    t->ext = bmp_pixels(b, n, w, h);
    return 1;
}

static int tex_read(Obj *t)
{
    size_t n = 0;
    const char *path = obj_gets(t, "path");
    uint8_t *b = read_file(path, &n);
    int ok = tex_image(t, b, n);
    free(b);
    obj_set(t, "mtime", &(int64_t){ file_mtime(path) }, sizeof(int64_t));
    return ok;
}

/* The texture of an image file, shared by path: a plain reference is added to one already loaded. */
void *tex_load(const char *path, int srgb)
{
    char buf[4096], full[PATH_MAX];
    Obj *t = NULL;
    resolve(path, buf, sizeof buf);
    full_path(buf, full);
    zlock();
    for (int i = 0; i < g_nfiles && !t; i++)
        if (!strcmp(obj_gets(g_files[i], "full"), full))
            (t = g_files[i])->refs++;
    if (!t) {
        t = tex_new(0, 0, FMT_RGBA, srgb, 1);
        set_path(t, buf);
        if (tex_read(t)) {
            g_files = realloc(g_files, (g_nfiles + 1) * sizeof(Obj *));
            g_files[g_nfiles++] = t;
        } else {
            obj_free(t);
            t = NULL;
        }
    }
    zunlock();
    return t;
}

static uint32_t *pixels(Obj *t)
{
    if (!t->ext)
        t->ext = calloc((size_t)obj_geti(t, "w") * obj_geti(t, "h") + 1, 4);
    return t->ext;
}

/* Level 0 only, and only between EnableWrite and Apply. */
static void store(Obj *t, int x, int y, int w, int h, const uint32_t *src, int sx, int sy, int stride, int level)
{
    if (!obj_live(t) || !obj_geti(t, "write") || level != 0)
        return;
    int tw = obj_geti(t, "w"), th = obj_geti(t, "h");
    uint32_t *px = pixels(t);
    for (int j = 0; j < h; j++)
        for (int i = 0; i < w; i++)
            if (x + i >= 0 && x + i < tw && y + j >= 0 && y + j < th)
                px[(y + j) * tw + x + i] = src[(sy + j) * stride + sx + i];
    g_serial++;
}

API void *zalvabexGfxTextureCreateRGBA(int w, int h, BOOL32 srgb, int mips) { return tex_new(w, h, FMT_RGBA, srgb != 0, mips); }
API void *zalvabexGfxTextureCreateWithFormat(int w, int h, int fmt, int mips) { return tex_new(w, h, fmt, fmt == FMT_SRGBA8 || fmt == FMT_SRGB8, mips); }

API void *zalvabexGfxTextureLoad(const char *path, BOOL32 srgb, int shape, int usage)
{
    Obj *t = tex_load(path, srgb != 0);
    obj_seti(t, "shape", shape);
    obj_seti(t, "usage", usage);
    return t;
}

API void *zalvabexGfxGfxDriverCreateTexture(const char *path, int type, const uint8_t *guid, BOOL32 srgb, BOOL32 genmip, int usage, BOOL32 compress)
{
    Obj *t = tex_load(path, srgb != 0);
    obj_seti(t, "type", type);
    obj_set(t, "guid", guid, 16);
    obj_seti(t, "genmip", genmip != 0);
    obj_seti(t, "usage", usage);
    obj_seti(t, "compress", compress != 0);
    return t;
}

API void *zalvabexGfxGfxDriverCreateTextureByFileImage(const uint8_t *b, int n, BOOL32 srgb, BOOL32 genmip, int shape, int usage)
{
    Obj *t = tex_new(0, 0, FMT_RGBA, srgb != 0, 1);
    if (!tex_image(t, b, (size_t)n)) {
        obj_free(t);
        return NULL;
    }
    obj_seti(t, "genmip", genmip != 0);
    obj_seti(t, "shape", shape);
    obj_seti(t, "usage", usage);
    return t;
}

API void zalvabexGfxTextureAddRef(void *t) { tex_change(t, 0, 1); }
API void zalvabexGfxTextureRemoveRef(void *t) { tex_change(t, 0, -1); }
API void zalvabexGfxTextureAddExRef(void *t) { tex_change(t, 1, 1); }
API void zalvabexGfxTextureRemoveExRef(void *t) { tex_change(t, 1, -1); }
API int zalvabexGfxTextureGetRefCount(void *t) { return obj_live(t) ? ((Obj *)t)->refs + obj_geti(t, "exref") : 0; }

/* The stand-in stores every texture at its own size. */
API int zalvabexGfxTextureGetWidth(void *t) { return obj_geti(t, "w"); }
API int zalvabexGfxTextureGetHeight(void *t) { return obj_geti(t, "h"); }
API int zalvabexGfxTextureGetStoredWidth(void *t) { return obj_geti(t, "w"); }
API int zalvabexGfxTextureGetStoredHeight(void *t) { return obj_geti(t, "h"); }
API int zalvabexGfxTextureGetFormat(void *t) { return obj_geti(t, "fmt"); }
API RBOOL zalvabexGfxTextureIsSrgb(void *t) { return obj_geti(t, "srgb") != 0; }

#define SETI(name, key) API void zalvabexGfxTextureSet##name(void *t, int v) { obj_seti(t, key, v); }
SETI(MagFilter, "mag") SETI(MinFilter, "min") SETI(UWrap, "uwrap") SETI(VWrap, "vwrap") SETI(WWrap, "wwrap")
SETI(Type, "type") SETI(Usage, "usage") SETI(PreMultiplied, "premul")
API void zalvabexGfxTextureSetCompress(void *t, BOOL32 v) { obj_seti(t, "compress", v != 0); }
API void zalvabexGfxTextureSetSrgb(void *t, BOOL32 v) { obj_seti(t, "srgb", v != 0); }
API void zalvabexGfxTextureSetGenMipmap(void *t, BOOL32 v) { obj_seti(t, "genmip", v != 0); }
API void zalvabexGfxTextureSetAnisotropy(void *t, float v) { obj_setf(t, "aniso", v); }
API void zalvabexGfxTexturSetGuid(void *t, const uint8_t *g) { obj_set(t, "guid", g, 16); }
API void zalvabexGfxTextureGetGuid(void *t, uint8_t *g) { obj_get(t, "guid", g, 16); }

API void zalvabexGfxTextureGetFilePath(void *t, const char **s, int *len) { out_str(obj_gets(t, "path"), s, len); }

API void zalvabexGfxTextureGetFileName(void *t, const char **s, int *len)
{
    const char *p = obj_gets(t, "path"), *slash = strrchr(p, '/');
    out_str(slash ? slash + 1 : p, s, len);
}

API void zalvabexGfxTextureRenamePath(void *t, const char *path) { set_path(t, path); }

API RBOOL zalvabexGfxTextureIsReloadRequired(void *t)
{
    int64_t was;
    return obj_get(t, "mtime", &was, sizeof was) && file_mtime(obj_gets(t, "path")) != was;
}

API void zalvabexGfxTextureReloadIfLoaded(void *t)
{
    if (obj_live(t) && *obj_gets(t, "path"))
        tex_read(t);
}

API void zalvabexGfxTextureForceReloadFileTextures(void)
{
    zlock();
    for (int i = 0; i < g_nfiles; i++)
        tex_read(g_files[i]);
    zunlock();
}

API void zalvabexGfxTexturePushFindTextureBaseDirectory(const char *dir)
{
    if (g_ndirs < 64)
        g_dirs[g_ndirs++] = strdup(dir);
}

API void zalvabexGfxTexturePopFindTextureBaseDirectory(void)
{
    if (g_ndirs > 0)
        free(g_dirs[--g_ndirs]);
}

API void zalvabexGfxTextureEnableWrite(void *t) { obj_seti(t, "write", 1); }
API void zalvabexGfxTextureApply(void *t) { obj_seti(t, "write", 0); }

API void zalvabexGfxTextureStoreSubImage2DUInt32(void *t, int x, int y, int w, int h, const uint32_t *b, int fmt, int sx, int sy, int stride, int level)
{
    store(t, x, y, w, h, b, sx, sy, stride, level);
}

/* Only the 4-byte formats are kept; other formats leave the pixels as they are. */
API void zalvabexGfxTextureStoreSubImage2D(void *t, int x, int y, int w, int h, const uint8_t *b, int fmt, int sx, int sy, int stride, int level)
{
    if (fmt == FMT_RGBA || fmt == FMT_SRGBA8 || fmt == FMT_RGB10_A2)
        store(t, x, y, w, h, (const uint32_t *)b, sx, sy, stride, level);
}

/* Level L reads every 2^L-th pixel of level 0; a texture with no stored pixels leaves buf alone. */
API void zalvabexGfxTextureGetPixels(void *t, uint32_t *buf, int level)
{
    Obj *o = t;
    if (!obj_live(o) || !o->ext)
        return;
    int w = obj_geti(o, "w"), h = obj_geti(o, "h");
    uint32_t *px = o->ext;
    for (int y = 0; y < h >> level; y++)
        for (int x = 0; x < w >> level; x++)
            buf[y * (w >> level) + x] = px[(y << level) * w + (x << level)];
}

API int zalvabexGfxGfxDriverGetMaxTexture2DSize(void) { return 16384; }

/* No delayed store queue: no staging memory is given, so the caller stores at once. */
API void *zalvabexGfxGfxDriverStoreTexture2DDelay(void *t, int x, int y, int w, int h, int fmt, int sx, int sy, int stride, int level) { return NULL; }

API void zalvabexGfxGfxDriverCopyTexture2DDelay(void *t, int x, int y, int w, int h, int dlevel, int sx, int sy, int slevel, void *src)
{
    Obj *s = src;
    if (!obj_live(t) || !obj_live(s) || !s->ext || slevel != 0)
        return;
    int was = obj_geti(t, "write");
    obj_seti(t, "write", 1);
    store(t, x, y, w, h, s->ext, sx, sy, obj_geti(s, "w"), dlevel);
    obj_seti(t, "write", was);
}

/* Stores run at once, so every job up to the last serial has finished. */
API int zalvabexGfxTextureGetTextureStoreJobSerial(void) { return g_serial; }
API RBOOL zalvabexGfxTextureTextureStorJobFinished(int serial) { return serial <= g_serial; }

typedef struct { int w, h; uint32_t px[]; } RawImage;

API void *zalvabexGfxTextureLoadRawImageFromFile(const char *path, int *w, int *h)
{
    char buf[4096];
    size_t n = 0;
    uint8_t *b = read_file(resolve(path, buf, sizeof buf), &n);
    uint32_t *px = NULL;
    RawImage *r = NULL;
    *w = *h = 0;
    if (b && img_size(b, n, w, h) && (px = bmp_pixels(b, n, *w, *h))) {
        r = malloc(sizeof *r + (size_t)*w * *h * 4);
        r->w = *w, r->h = *h;
        memcpy(r->px, px, (size_t)*w * *h * 4);
    }
    free(px);
    free(b);
    return r;
}

API void zalvabexGfxTextureRawImageStoreToUInt32Buffer(RawImage *r, uint32_t *buf) { memcpy(buf, r->px, (size_t)r->w * r->h * 4); }
API void zalvabexGfxTextureDeleteRawImage(RawImage *r) { free(r); }

/* The image files in a folder whose type the loader knows (by extension); no list when none. */
API void *zalvabexPluginLoaderPluginDescCreateLoadableFileList(const char *dir, int *count)
{
    DIR *d = opendir(dir);
    Obj *l = NULL;
    char path[4096];
    *count = 0;
    for (struct dirent *e; d && (e = readdir(d));) {
        const char *ext = strrchr(e->d_name, '.');
        if (!ext || (strcasecmp(ext, ".png") && strcasecmp(ext, ".jpg") && strcasecmp(ext, ".jpeg") && strcasecmp(ext, ".bmp")))
            continue;
        if (!l)
            l = obj_new(0);
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        obj_sets(l, keyf("%d", (*count)++), path);
    }
    if (d)
        closedir(d);
    return l;
}

API void zalvabexPluginLoaderPluginGetFileName(void *l, int i, const char **s, int *len) { out_str(obj_gets(l, keyf("%d", i)), s, len); }

API void zalvabexPluginLoaderPluginDescDeleteLoadableFileList(void *l) { obj_free(l); }
