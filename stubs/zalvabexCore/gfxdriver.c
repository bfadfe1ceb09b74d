/* Stand-in for the native engine zalvabexCore.dll: the graphics driver (SharpZalvabexGfx.GfxDriver)
 * and the engine-wide graphics calls of Entry. Nothing is drawn, so there is no GPU work to wait for. */
#define _GNU_SOURCE
#include "zalvabex.h"
#include <pthread.h>
#include <string.h>

static pthread_mutex_t g_render_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

API void zalvabexGfxGfxDriverInitialize(const char *name)
{
    obj_sets(zsys(), "driver", name);
    zlog(0, "graphics driver %s", name);
}

API RBOOL zalvabexGfxGfxDriverIsEnableCopyTextureToTexture(void) { return 1; }

/* OpenGL puts the render target's Y origin at the bottom, Direct3D at the top. */
API RBOOL zalvabexGfxGfxDriverIsRenderAxisYBottomOrigin(void)
{
    return strcasestr(obj_gets(zsys(), "driver"), "gl") != NULL;
}

/* Textures are freed at once here, so the trash box is always empty. */
API void zalvabexGfxGfxDriverFlushTextureTrasnBox(void) {}

API void zalvabexGfxGameViewStaticsRenderResouceLock(void) { pthread_mutex_lock(&g_render_lock); }
API void zalvabexGfxGameViewStaticsRenderResouceUnlock(void) { pthread_mutex_unlock(&g_render_lock); }
API RBOOL zalvabexGfxGfxObjectSync(void) { return 1; }
API void zalvabexGfxGfxObjectBeginAssetCleanup(void) { obj_seti(zsys(), "assetCleanup", 1); }
API void zalvabexGfxGfxObjectEndAssetCleanup(void) { obj_seti(zsys(), "assetCleanup", 0); }

API void zalvabexGfxGfxObjectSharedResourceLeakCheck(void)
{
    zlog(0, "%d engine objects live", (int)obj_count());
}
