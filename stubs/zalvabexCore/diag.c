/* Stand-in for the native engine zalvabexCore.dll: diagnostics of SharpZalvabexBase (DebugUI,
 * PerformanceMeter) and the error reports Entry reads. Logging itself is in core.c. */
#include "zalvabex.h"

enum { KIND_PERIOD = 0x50455244 };

/* Develop hints are shown on screen by the engine; here they are kept, one line each, and logged. */
API void zalvabexBaseDebugUIAddDevelopHint(const char *msg, Color bg, Color text)
{
    obj_appendf(zsys(), "hints", "%s\n", msg);
    zlog(0, "hint: %s", msg);
}

API void zalvabexBaseDebugUIClearDevelopHint(void) { obj_sets(zsys(), "hints", ""); }

/* A period measures the real time until it is closed; the time is added to its type's total. */
API Obj *zalvabexBasePerformanceMeterNewPeriod(const char *name, int type)
{
    Obj *o = obj_new(KIND_PERIOD);
    obj_sets(o, "name", name);
    obj_seti(o, "type", type);
    obj_set(o, "start", &(double){ znow() }, sizeof(double));
    return o;
}

API Obj *zalvabexBasePerformanceMeterClosePeriod(Obj *o)
{
    double start;
    if (!obj_get(o, "start", &start, sizeof start))
        return NULL;
    const char *key = keyf("period%d", obj_geti(o, "type"));
    obj_setf(zsys(), key, obj_getf(zsys(), key) + (float)(znow() - start));
    obj_free(o);
    return NULL;
}

/* No part of the stand-in fails in a way these flags report. */
API uint32_t zalvabexGfxGetGfxErrorState(void) { return 0; }
API uint32_t zalvabexSoundGetSndErrorState(void) { return 0; }

API uint32_t zalvabexPlatformPlatformPopLastError(void)
{
    uint32_t e = g_platform_error;
    g_platform_error = 0;
    return e;
}

API void zalvabexGfxSetGfxFileError(int type, const char *filename)
{
    obj_seti(zsys(), "fileError", type);
    obj_sets(zsys(), "fileErrorName", filename);
}

API int zalvabexGfxGetGfxFileError(const char **filename, int *length)
{
    out_str(obj_gets(zsys(), "fileErrorName"), filename, length);
    return obj_geti(zsys(), "fileError");
}

API void zalvabexNonameEntryOutputMessage(const char *str) { zlog(0, "%s", str); }
