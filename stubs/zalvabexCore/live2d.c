/* Stand-in for zalvabexCore.dll: Live2D (SharpZalvabexGfx.Live2DInstance). The runtime is not
 * there and nothing is drawn. The model's settings (.model3.json) are read for the files it uses,
 * its motions (named GROUP_INDEX, as the Cubism framework names them) and expressions; the display
 * info (.cdi3.json) for its parameters and a motion's file (.motion3.json) for its duration. The
 * .moc3 is not read: the parameters have no ranges, and the canvas takes the pixel size of the
 * model's first texture (from its image header), one unit as wide as the canvas. Parameters given
 * by the calls (lip, blink, breath, expression, motion) are kept; a played motion runs with update. */
#include "zalvabex.h"
#include <stdio.h>
#include <stdlib.h>

enum { KIND_LIVE2D = 0x4C324449 };

typedef void (*StringCallback)(const char *s);
typedef void (*ParameterCallback)(const char *id, const char *name, float min, float max, float def);
typedef void (*JsonVisit)(Obj *o, const char *path, const char *str, double num);
typedef struct { char id[64]; float center, amplitude, frequency; } Breath;
typedef struct { char name[64]; int loop; float time, duration; } Motion;

static int push(Obj *o, const char *count, const char *fmt, const char *s) { return obj_push(o, count, fmt, s, strlen(s) + 1); }

/* ---- a JSON reader that reports each string, number and literal with its path of keys and
 * indexes, e.g. "FileReferences/Motions/Idle/0/File" ---- */

static const char *ws(const char *p)
{
    while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n')
        p++;
    return p;
}

static const char *jstr(const char *p, char *out, size_t n)
{
    size_t i = 0;
    for (p++; *p && *p != '"'; p++) {
        char c = *p;
        if (c == '\\' && p[1]) {
            c = *++p == 'n' ? '\n' : *p == 't' ? '\t' : *p;
            if (c == 'u' && strlen(p) > 4)
                c = '?', p += 4;
        }
        if (i + 1 < n)
            out[i++] = c;
    }
    out[i] = 0;
    return *p ? p + 1 : NULL;
}

static const char *jval(const char *p, char *path, JsonVisit f, Obj *o)
{
    size_t l = strlen(path);
    char s[1024];
    p = ws(p);
    if (*p == '{' || *p == '[') {
        char close = *p == '{' ? '}' : ']';
        for (int i = 0; p && *(p = ws(p + 1)) != close; i++) {
            if (close == '}') {
                if (*p != '"' || !(p = jstr(p, s, 128)) || *(p = ws(p)) != ':')
                    return NULL;
                p++;
            } else
                snprintf(s, sizeof s, "%d", i);
            snprintf(path + l, 512 - l, "%s%s", l ? "/" : "", s);
            p = jval(p, path, f, o);
            path[l] = 0;
            if (p && *(p = ws(p)) != ',' && *p != close)
                return NULL;
            if (p && *p == close)
                break;
        }
        return p ? p + 1 : NULL;
    }
    if (*p == '"') {
        p = jstr(p, s, sizeof s);
        if (p)
            f(o, path, s, 0);
        return p;
    }
    char *e;
    double d = strtod(p, &e);
    if (e == p && !strncmp(p, "true", 4))
        d = 1, e = (char *)p + 4;
    else if (e == p && !strncmp(p, "false", 5))
        e = (char *)p + 5;
    else if (e == p && !strncmp(p, "null", 4))
        e = (char *)p + 4;
    else if (e == p)
        return NULL;
    f(o, path, NULL, d);
    return e;
}

/* Reads a JSON file beside the model; 0 when it is missing or not JSON. */
static int read_json(Obj *o, const char *file, JsonVisit f)
{
    char path[1024] = "", *text;
    snprintf(path, sizeof path, "%s%s", obj_gets(o, "dir"), file);
    text = read_file(path, NULL);
    path[0] = 0;
    int ok = text && jval(text, path, f, o);
    free(text);
    return ok;
}

static void on_model(Obj *o, const char *path, const char *s, double num)
{
    char group[64], key[16];
    int i;
    const char *last = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
    if (!s || strncmp(path, "FileReferences/", 15))
        return;
    path += 15;
    if (!strcmp(path, "Moc"))
        obj_sets(o, "moc", s);
    if (!strcmp(path, "DisplayInfo"))
        obj_sets(o, "displayinfo", s);
    if (!strcmp(path, "Textures/0"))
        obj_sets(o, "texture", s);
    if (sscanf(path, "Motions/%63[^/]/%d/%15s", group, &i, key) == 3 && !strcmp(key, "File")) {
        char name[80];
        snprintf(name, sizeof name, "%s_%d", group, i);
        obj_sets(o, keyf("motf%d", push(o, "nmot", "mot%d", name)), s);
    }
    if (sscanf(path, "Expressions/%d/%15s", &i, key) == 2 && !strcmp(key, "Name"))
        push(o, "nexp", "exp%d", s);
    else if (!strcmp(last, "File") || !strcmp(last, "Sound") || !strncmp(path, "Textures/", 9) || !strchr(path, '/'))
        push(o, "nused", "used%d", s);
}

static void on_display(Obj *o, const char *path, const char *s, double num)
{
    char key[16];
    int i;
    if (s && sscanf(path, "Parameters/%d/%15s", &i, key) == 2 && (!strcmp(key, "Id") || !strcmp(key, "Name"))) {
        if (!strcmp(key, "Id"))
            obj_seti(o, "nparam", i + 1);
        obj_sets(o, keyf(strcmp(key, "Id") ? "pname%d" : "pid%d", i), s);
    }
}

static void on_motion(Obj *o, const char *path, const char *s, double num)
{
    if (!s && !strcmp(path, "Meta/Duration"))
        obj_setf(o, "duration", (float)num);
}

API void zalvabexGfxLive2DInitialize(const uint16_t *dll) { obj_seti(zsys(), "live2d", 1); }

API Obj *zalvabexGfxLive2DInstanceCreate(const char *path)
{
    Obj *o = obj_new(KIND_LIVE2D);
    const char *slash = strrchr(path, '/') > strrchr(path, '\\') ? strrchr(path, '/') : strrchr(path, '\\');
    char dir[1024];
    snprintf(dir, sizeof dir, "%.*s", slash ? (int)(slash - path + 1) : 0, path);
    obj_sets(o, "path", path);
    obj_sets(o, "dir", dir);
    obj_setf(o, "canvasScale", 1);
    obj_seti(o, "setting", read_json(o, path + strlen(dir), on_model) && *obj_gets(o, "moc"));
    return o;
}

API void *zalvabexGfxLive2DInstanceRemoveRef(Obj *o)
{
    obj_release(o);
    return NULL;
}

/* The model is valid when its .moc3 is there; its parameters come from the display info, its
 * canvas from its first texture. */
API void zalvabexGfxLive2DInstanceLoadModel(Obj *o)
{
    char moc[1024], tex[1024];
    snprintf(moc, sizeof moc, "%s%s", obj_gets(o, "dir"), obj_gets(o, "moc"));
    obj_seti(o, "model", obj_geti(o, "setting") && file_mtime(moc) >= 0);
    snprintf(tex, sizeof tex, "%s%s", obj_gets(o, "dir"), obj_gets(o, "texture"));
    void *t = obj_geti(o, "model") && *obj_gets(o, "texture") ? tex_load(tex, 0) : NULL;
    obj_set(o, "canvas", (float[2]){ t ? zalvabexGfxTextureGetWidth(t) : 0, t ? zalvabexGfxTextureGetHeight(t) : 0 }, 8);
    tex_unref(t);
    obj_seti(o, "nparam", 0);
    if (*obj_gets(o, "displayinfo"))
        read_json(o, obj_gets(o, "displayinfo"), on_display);
    obj_seti(o, "ready", obj_live(o));
}

API void zalvabexGfxLive2DInstanceLoadAll(Obj *o) { zalvabexGfxLive2DInstanceLoadModel(o); }
API int32_t zalvabexGfxLive2DIsSettingValid(Obj *o) { return obj_geti(o, "setting"); }
API int32_t zalvabexGfxLive2DIsModelValid(Obj *o) { return obj_geti(o, "model"); }
API int32_t zalvabexGfxLive2DIsReady(Obj *o) { return obj_geti(o, "ready"); }

static void each(Obj *o, const char *count, const char *fmt, StringCallback cb)
{
    for (int i = 0, n = obj_geti(o, count); i < n; i++)
        cb(obj_gets(o, keyf(fmt, i)));
}

API void zalvabexGfxLive2DGetMotionNames(Obj *o, StringCallback cb) { each(o, "nmot", "mot%d", cb); }
API void zalvabexGfxLive2DGetExpressionNames(Obj *o, StringCallback cb) { each(o, "nexp", "exp%d", cb); }

/* The array lives with the instance. */
API void zalvabexGfxLive2DGetUsedFileNames_2(Obj *o, const char ***strings, int *count)
{
    *count = obj_live(o) ? obj_geti(o, "nused") : 0;
    *strings = NULL;
    if (!obj_live(o))
        return;
    free(o->ext);
    const char **a = o->ext = calloc((size_t)*count + 1, sizeof(char *));
    for (int i = 0; i < *count; i++)
        a[i] = obj_gets(o, keyf("used%d", i));
    *strings = a;
}

API void zalvabexGfxLive2DGetParameters(Obj *o, ParameterCallback cb)
{
    for (int i = 0, n = obj_geti(o, "ready") ? obj_geti(o, "nparam") : 0; i < n; i++)
        cb(obj_gets(o, keyf("pid%d", i)), obj_gets(o, keyf("pname%d", i)), 0, 0, 0);
}

API void zalvabexGfxLive2DGetCanvasPixelSize(Obj *o, float *w, float *h)
{
    float c[2];
    obj_get(o, "canvas", c, sizeof c);
    *w = c[0], *h = c[1];
}

/* In units, a unit being the canvas's width. */
API void zalvabexGfxLive2DGetCanvasSize(Obj *o, float *w, float *h)
{
    float c[2];
    obj_get(o, "canvas", c, sizeof c);
    *w = c[0] > 0, *h = c[0] > 0 ? c[1] / c[0] : 0;
}
API void zalvabexGfxLive2DInstanceSetCanvasScale(Obj *o, float s) { obj_setf(o, "canvasScale", s); }
API void zalvabexGfxLive2DInstanceSetModelGUID(Obj *o, const uint8_t *g) { obj_set(o, "guid", g, 16); }
/* The instance makes its own draw commands. */
API void *zalvabexGfxLive2DGetCommandBufferMakerPtr(Obj *o) { return obj_live(o) ? o : NULL; }

/* A motion of the model starts unless one that has not ended plays and the start is not forced. */
API void zalvabexGfxLive2DInstancePlayMotionWithFade(Obj *o, const char *name, BOOL32 force, BOOL32 loop, float in, float out)
{
    Motion m;
    int i = 0, n = obj_geti(o, "nmot");
    while (i < n && strcmp(obj_gets(o, keyf("mot%d", i)), name))
        i++;
    if (i == n || (obj_get(o, "motion", &m, sizeof m) && !force && (m.loop || m.time < m.duration)))
        return;
    obj_setf(o, "duration", 0);
    read_json(o, obj_gets(o, keyf("motf%d", i)), on_motion);
    memset(&m, 0, sizeof m);
    snprintf(m.name, sizeof m.name, "%s", name);
    m.loop = loop != 0, m.duration = obj_getf(o, "duration");
    obj_set(o, "motion", &m, sizeof m);
    obj_set(o, "fade", (float[2]){ in, out }, 8);
}

API void zalvabexGfxLive2DInstanceUpdate(Obj *o, float dt)
{
    Motion m;
    if (obj_get(o, "motion", &m, sizeof m)) {
        m.time += dt;
        obj_set(o, "motion", &m, sizeof m);
    }
    obj_setf(o, "time", obj_getf(o, "time") + dt);
}

/* Loops of the playing motion done; a single play counts one when it has ended. */
API int zalvabexGfxLive2DInstanceGetMotionCycleCount(Obj *o)
{
    Motion m;
    if (!obj_get(o, "motion", &m, sizeof m))
        return 0;
    if (m.loop)
        return m.duration > 0 ? (int)(m.time / m.duration) : 0;
    return m.time >= m.duration;
}

static void context(Obj *o, Mat4 proj, void *fb, int x, int y, int w, int h, int clear, Color c)
{
    obj_set(o, "proj", &proj, sizeof proj);
    obj_setp(o, "framebuffer", fb);
    obj_set(o, "viewport", (int[4]){ x, y, w, h }, 16);
    obj_seti(o, "clear", clear);
    obj_set(o, "clearColor", &c, sizeof c);
}

API void zalvabexGfxLive2DInstanceSetDrawContext(Obj *o, Mat4 proj, void *fb, int x, int y, int w, int h, int clear, Color c) { context(o, proj, fb, x, y, w, h, clear, c); }

API void zalvabexGfxLive2DInstanceDraw(Obj *o, void *cb, Mat4 proj, void *fb, int x, int y, int w, int h, int clear, Color c)
{
    context(o, proj, fb, x, y, w, h, clear, c);
    obj_setp(o, "commandBuffer", cb);
    obj_seti(o, "draws", obj_geti(o, "draws") + 1);
}

API void zalvabexGfxLive2DInstanceSetExpression(Obj *o, const char *name) { obj_sets(o, "expression", name); }
API void zalvabexGfxLive2DInstanceSetExpressionWithFade(Obj *o, const char *name, float in, float out)
{
    obj_sets(o, "expression", name);
    obj_set(o, "expressionFade", (float[2]){ in, out }, 8);
}
API void zalvabexGfxLive2DInstanceSetLipRatio(Obj *o, float v) { obj_setf(o, "lip", v); }
API void zalvabexGfxLive2DInstanceSetBlinkRate(Obj *o, float v) { obj_setf(o, "blinkRate", v); }
API void zalvabexGfxLive2DInstanceSetBlinkInterval(Obj *o, float v) { obj_setf(o, "blinkInterval", v); }

/* Breath parameters are gathered, then applied together. */
API void zalvabexGfxLive2DInstanceClearBreathParameters(Obj *o) { obj_seti(o, "nbreath", 0); }
API void zalvabexGfxLive2DInstanceAddBreathParameter(Obj *o, const char *id, float center, float amplitude, float frequency)
{
    Breath b = { "", center, amplitude, frequency };
    snprintf(b.id, sizeof b.id, "%s", id);
    obj_push(o, "nbreath", "breath%d", &b, sizeof b);
}
API void zalvabexGfxLive2DInstanceApplyBreathParameters(Obj *o) { obj_seti(o, "breathApplied", obj_geti(o, "nbreath")); }
