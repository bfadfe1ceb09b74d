/* Stand-in for the native engine zalvabexCore.dll: the game view of SharpZalvabexGfx.GameView
 * (create, camera, viewport, the main view, sub views, pre-draw and draw). A view is an Obj that
 * keeps what is set on it; other files of the stand-in add its lights, effects and hooks.
 * Wrappers made by getMainGameView/getTaskGameView do not own the view: the pointers are handed
 * out as they are, and only the wrapper that created a view deletes it. */
#include "zalvabex.h"

enum { KIND_GAMEVIEW = 0x47564557, MAX_SUBS = 16, PERIOD_FIXED_UPDATE = 1, PERIOD_DRAW_CALL = 13 };
typedef void (*FixedUpdateCallback)(float delta, void *param, int type);
typedef struct { int count; Obj *view[MAX_SUBS]; int trigger[MAX_SUBS]; } Subs;

static Obj *g_main, *g_current;

/* The graphics part of the stand-in runs the view's hooks and draw commands here. */
__attribute__((weak)) void view_draw_callbacks(Obj *view) { (void)view; }

API Obj *zalvabexGfxGameViewCreate(void) { return obj_new(KIND_GAMEVIEW); }

API void zalvabexGfxGameViewDelete(Obj *v)
{
    if (obj_live(v) && obj_release(v) <= 0) {
        if (g_main == v)
            g_main = NULL;
        if (g_current == v)
            g_current = NULL;
    }
}

API void zalvabexGfxGameViewSetMainGameView(Obj *v) { g_main = v; }
API Obj *zalvabexGfxGameViewGetMainGameView(void) { return g_main; }
/* The task system draws the main view. */
API Obj *zalvabexBaseTaskGetGameView(void) { return g_main; }

static void block(Obj *v, int type, double start) { obj_setf(v, keyf("block%d", type), (float)(znow() - start)); }
API float zalvabexGfxGameViewGetBlockElapsed(Obj *v, int type) { return obj_getf(v, keyf("block%d", type)); }

/* Draws the view, then its sub views that draw always. */
static void execute(Obj *v)
{
    Subs s;
    double start = znow();
    g_current = v;
    view_draw_callbacks(v);
    obj_seti(v, "drawCount", obj_geti(v, "drawCount") + 1);
    block(v, PERIOD_DRAW_CALL, start);
    obj_get(v, "subs", &s, sizeof s);
    for (int i = 0; i < s.count; i++)
        if (s.trigger[i] == 1 && obj_live(s.view[i]))
            execute(s.view[i]);
}

API void zalvabexGfxGameViewDraw(Obj *v, BOOL32 swapbuffer, float timeScale) { execute(v); }

/* One fixed-update step a frame, with the frame's real elapsed time times timescale. */
API void zalvabexGfxGameViewPreDraw(Obj *v, float timescale, FixedUpdateCallback cb, void *body, BOOL32 pausable)
{
    double start = znow();
    float delta = obj_getf(zsys(), "frameElapsed") * timescale;
    for (int type = 0; type < 3; type++)
        cb(delta, body, type);
    obj_seti(v, "fixedSteps", 1);
    block(v, PERIOD_FIXED_UPDATE, start);
}

API void zalvabexGfxGameViewPostDraw(Obj *v, BOOL32 swapbuffer, BOOL32 pausable) { execute(v); }
API int zalvabexGfxGameViewGetFixedUpdateStepCount(Obj *v) { return obj_geti(v, "fixedSteps"); }

API void zalvabexGfxGameViewAddSubGameView(Obj *v, Obj *sub, int trigger)
{
    Subs s;
    obj_get(v, "subs", &s, sizeof s);
    if (s.count < MAX_SUBS) {
        s.view[s.count] = sub;
        s.trigger[s.count++] = trigger;
        obj_set(v, "subs", &s, sizeof s);
    }
}

API void zalvabexGfxGameViewRemoveSubGameView(Obj *v, Obj *sub)
{
    Subs s;
    obj_get(v, "subs", &s, sizeof s);
    for (int i = 0; i < s.count; i++)
        if (s.view[i] == sub) {
            s.view[i] = s.view[--s.count];
            s.trigger[i] = s.trigger[s.count];
            obj_set(v, "subs", &s, sizeof s);
            break;
        }
}

API void zalvabexGfxGameViewEnableAsSubGameView(Obj *v, BOOL32 flg) { obj_seti(v, "subView", flg); }

API void zalvabexGfxGameViewSetCamera(Obj *v, Mat4 proj, Mat4 view)
{
    obj_set(v, "proj", &proj, sizeof proj);
    obj_set(v, "view", &view, sizeof view);
}

API void zalvabexGfxGameViewSetViewport(Obj *v, int x, int y, int width, int height)
{
    int r[4] = { x, y, width, height };
    obj_set(v, "viewport", r, sizeof r);
}

API void zalvabexGfxGameViewSetViewportSize(Obj *v, int width, int height)
{
    int r[2] = { width, height };
    obj_set(v, "viewportSize", r, sizeof r);
}

void view_size(Obj *v, int *w, int *h)
{
    int s[2], r[4];
    if (obj_get(v, "viewportSize", s, sizeof s))
        *w = s[0], *h = s[1];
    else if (obj_get(v, "viewport", r, sizeof r))
        *w = r[2], *h = r[3];
    else
        *w = (int)zalvabexNonameGetMainWindowWidth(), *h = (int)zalvabexNonameGetMainWindowHeight();
}

/* The 3D screen of the view drawn last. */
static int screen(int i)
{
    int s[2];
    view_size(g_current, &s[0], &s[1]);
    return s[i];
}

API int zalvabexGfxGameViewGetCurrentGameView3DScreenWidth(void) { return screen(0); }
API int zalvabexGfxGameViewGetCurrentGameView3DScreenHeight(void) { return screen(1); }
API uint32_t zalvabexGfxGameViewGetDisplayID(Obj *v) { return obj_geti(v, "displayID"); }
API void zalvabexGfxGameViewSetDisplayID(Obj *v, uint32_t id) { obj_seti(v, "displayID", id); }
API void zalvabexGfxGameViewSetBackGroundColor(Obj *v, Color c) { obj_set(v, "background", &c, sizeof c); }
API void zalvabexGfxGameViewEnableDynamicResolution(Obj *v, BOOL32 flg) { obj_seti(v, "dynamicResolution", flg); }
API void zalvabexGfxGameViewResetQualityAdjus(Obj *v) { obj_setf(v, "qualityAdjust", 0); }
API void zalvabexGfxGameViewBootProgressMessage(const char *text) { zlog(0, "%s", text); }
/* Drawing is done when the draw call returns. */
API void zalvabexGfxGameViewWaitPreviousDrawingFinished(void) {}
API void zalvabexGfxGameViewUseAsyncCommandExec(void) { obj_seti(zsys(), "asyncCommandExec", 1); }
API void zalvabexGfxGameViewGlobalEnablePostFX(BOOL32 flg) { obj_seti(zsys(), "postFX", flg); }
API void zalvabexGfxGameViewEnableLimitFPS(BOOL32 flg) { obj_seti(zsys(), "limitFps", flg); }
API void zalvabexGfxGameViewSetMaximumFPS(int fps) { obj_seti(zsys(), "maxFps", fps); }
API void zalvabexGfxGameViewSetMaximumPhysicsUpdatCount(int count) { obj_seti(zsys(), "maxPhysicsUpdates", count); }
