/* Stand-in for the native engine zalvabexCore.dll: engine and platform lifecycle, the main window
 * (a handle that keeps its size; no real window is opened), the plugin scan and the platform
 * settings of SharpZalvabex.Entry. The frame loop is in task.c. */
#include "zalvabex.h"
#include <dirent.h>
#include <errno.h>
#include <strings.h>

enum { KIND_SYS = 0x53595354, KIND_WINDOW = 0x57494E44, WM_SIZE = 5, WM_ACTIVATE = 6, WM_CLOSE = 0x10 };

unsigned g_platform_error;

Obj *zsys(void)
{
    static Obj *o;
    zlock();
    if (!o)
        o = obj_new(KIND_SYS);
    zunlock();
    return o;
}

static Obj *window(void) { return obj_getp(zsys(), "window"); }

API void zalvabexNonameEntryPlatformInitialize(void) { obj_seti(zsys(), "platform", 1); }

API void zalvabexNonameEntryPlatformFinalize(void)
{
    obj_free(window());
    obj_setp(zsys(), "window", NULL);
    obj_seti(zsys(), "platform", 0);
}

API Obj *zalvabexPlatformPlatformCreateWindow(int x, int y, int w, int h, BOOL32 useEnglish)
{
    Obj *o = obj_new(KIND_WINDOW);
    int rect[4] = { x, y, w, h };
    obj_set(o, "rect", rect, sizeof rect);
    obj_seti(o, "english", useEnglish);
    obj_seti(o, "active", 1);
    obj_setp(zsys(), "window", o);
    zlog(0, "window %dx%d at %d,%d", w, h, x, y);
    return o;
}

API RBOOL zalvabexNonameEntryInitialize(const char *name)
{
    obj_sets(zsys(), "name", name);
    obj_seti(zsys(), "initialized", 1);
    return 1;
}

API void zalvabexNonameEntryFinalize(void)
{
    obj_seti(zsys(), "initialized", 0);
    job_thread_end();
}
API void zalvabexPlatformPlatformAddMessageTask(void) { obj_seti(zsys(), "messageTask", 1); }

/* Lists the plugin libraries (*.dll) of a folder; a missing folder has none (its errno is kept for
 * popLastError). A null path scans nothing beyond the folders given. */
API void zalvabexPluginPluginMgrScanPlugin(const char *path)
{
    if (!path)
        return;
    DIR *d = opendir(path);
    if (!d) {
        g_platform_error = errno;
        return;
    }
    int n = obj_geti(zsys(), "plugins");
    for (struct dirent *e; (e = readdir(d));) {
        size_t l = strlen(e->d_name);
        if (l > 4 && !strcasecmp(e->d_name + l - 4, ".dll")) {
            zlog(0, "plugin %s/%s", path, e->d_name);
            n++;
        }
    }
    closedir(d);
    obj_seti(zsys(), "plugins", n);
}

static int rect(int i) { int r[4]; obj_get(window(), "rect", r, sizeof r); return r[i]; }
API float zalvabexNonameGetMainWindowWidth(void) { return rect(2); }
API float zalvabexNonameGetMainWindowHeight(void) { return rect(3); }

/* A fixed aspect set by setWindowAspect wins over the window's own. */
API float zalvabexNonameGetMainWindowAspect(void)
{
    float a = obj_getf(zsys(), "aspect");
    return a > 0 ? a : rect(3) ? (float)rect(2) / rect(3) : 0;
}

/* Window messages as Windows numbers them: a size change, (de)activation and a close. */
API void zalvabexGfxGameViewWindowMessageEvent(Obj *hWnd, uint32_t message, uint64_t wparam, int64_t lparam)
{
    int r[4];
    obj_get(hWnd, "rect", r, sizeof r);
    if (message == WM_SIZE) {
        r[2] = lparam & 0xFFFF, r[3] = (lparam >> 16) & 0xFFFF;
        obj_set(hWnd, "rect", r, sizeof r);
    } else if (message == WM_ACTIVATE)
        obj_seti(hWnd, "active", (wparam & 0xFFFF) != 0);
    else if (message == WM_CLOSE)
        obj_seti(zsys(), "closeRequested", 1);
}

API RBOOL zalvabexNonameIsWindowActive(void) { return obj_geti(window(), "active") != 0; }
API RBOOL zalvabexNonameGetCloseRequested(void) { return obj_geti(zsys(), "closeRequested") != 0; }
API void zalvabexNonameSetHookCloseEvent(void) { obj_seti(zsys(), "hookClose", 1); }
API void zalvabexNonameSetHookMenuEvent(void) { obj_seti(zsys(), "hookMenu", 1); }
/* No menu is ever chosen here: MenuType.Unknown. */
API int zalvabexNonameGetMenuRequested(void) { return -1; }
API void zalvabexNonameSetWindowAspect(float v) { obj_setf(zsys(), "aspect", v); }
API void zalvabexNonameSetWindowIcon(int handle) { obj_seti(window(), "icon", handle); }
API void zalvabexPlatformPlatformSetWindowTitle(const char *title) { obj_sets(window(), "title", title); }
API void zalvabexPlatformPlatformFullScreenMode(BOOL32 flg) { obj_seti(zsys(), "fullScreen", flg); }
API RBOOL zalvabexPlatformPlatformIsFullScreenMode(void) { return obj_geti(zsys(), "fullScreen") != 0; }
API void zalvabexPlatformPlatformEnableVSync(BOOL32 flg) { obj_seti(zsys(), "vsync", flg); }
API const char *zalvabexPlatformPlatformGetOpenGLVersion(void) { return "4.5 zalvabexCore stand-in"; }
API const char *zalvabexPlatformPlatformGetGpuName(void) { return "zalvabexCore stand-in (no GPU)"; }
API void zalvabexPlatformPlatformSetCurrentOpenGLContext(void *w) { obj_setp(zsys(), "context", w); }

API void zalvabexPlatformPlatformRemoveOpenGLContext(void *w)
{
    if (obj_getp(zsys(), "context") == w)
        obj_setp(zsys(), "context", NULL);
}

API void zalvabexBaseWorkerThread2Initialize(void) { obj_seti(zsys(), "workerThread", 1); }
API void zalvabexBaseWorkerThread2Finalize(void) { obj_seti(zsys(), "workerThread", 0); }
API void zalvabexGfxImbSetEnableChangePreview(BOOL32 flg) { obj_seti(zsys(), "changePreview", flg); }
API void zalvabexPlatformPlatformSetEnableVirtualPad(BOOL32 flg) { obj_seti(zsys(), "enableVirtualPad", flg); }
API void zalvabexPlatformPlatformSetUseVirtualPad(BOOL32 flg) { obj_seti(zsys(), "useVirtualPad", flg); }
API void zalvabexPlatformPlatformRemoveDebugMenu(void) { obj_seti(zsys(), "noDebugMenu", 1); }
API void zalvabexPlatformPlatformRemoveSettingsMenu(void) { obj_seti(zsys(), "noSettingsMenu", 1); }
API void zalvabexPlatformPlatformRemoveMiniMeterMenu(void) { obj_seti(zsys(), "noMiniMeterMenu", 1); }
API void zalvabexPlatformPlatformSetShadowQuality(int q) { obj_seti(zsys(), "shadowQuality", q); }
API void zalvabexPlatformPlatformSetTextureQuality(int q) { obj_seti(zsys(), "textureQuality", q); }

API void zalvabexPlatformPlatformSetPostProcess(int name, BOOL32 flg) { obj_seti(zsys(), keyf("postProcess%d", name), flg); }
