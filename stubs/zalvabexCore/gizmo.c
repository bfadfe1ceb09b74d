/* Stand-in for the native engine zalvabexCore.dll: the editor gizmo of a game view
 * (SharpZalvabexGfx.Manipulator, GameView.addManipulator/getManipulator) and RefCapture. The
 * gizmo keeps its state and gives it back: mode, space, origin, the axis highlighted or dragged
 * (its handles are picked by their axis number, Manipulator.TransformAxis), the point dragged to,
 * visibility and scale step. Nothing is drawn, so a drag leaves the transforms as they are and a
 * reflection capture writes no file: the view keeps the request. */
#include "zalvabex.h"

enum { KIND_MANIPULATOR = 0x4d414e49, AXIS_SCR = 6 };
typedef struct { Vec3 translate, rotate, scale; } TransformSTR;

/* A view has one gizmo, kept for as long as the engine runs. */
API void zalvabexGfxGameViewAddManipulator(Obj *v)
{
    if (obj_live(v) && !obj_getp(v, "manipulator"))
        obj_setp(v, "manipulator", obj_new(KIND_MANIPULATOR));
}

API Obj *zalvabexGfxGameViewGetManipulator(Obj *v) { return obj_getp(v, "manipulator"); }

/* The origin: the centre of the transforms, or the first one's position. */
API void zalvabexGfxManipulatorSetOrigin(Obj *m, int mode, BOOL32 global, BOOL32 center, const TransformSTR *list, int count)
{
    Vec3 o = { 0 };
    int n = center ? count : count > 0;
    for (int i = 0; i < n; i++)
        o.x += list[i].translate.x / n, o.y += list[i].translate.y / n, o.z += list[i].translate.z / n;
    obj_set(m, "origin", &o, sizeof o);
    obj_seti(m, "mode", mode);
    obj_seti(m, "global", global);
}

API Vec3 zalvabexGfxManipulatorGetOrigin(Obj *m)
{
    Vec3 o;
    obj_get(m, "origin", &o, sizeof o);
    return o;
}

API void zalvabexGfxManipulatorHilight(Obj *m, int id) { obj_seti(m, "axis", id); }

/* A drag takes the forced handle, else the highlighted one. */
API void zalvabexGfxManipulatorBegin(Obj *m, float x, float y, uint16_t forced)
{
    if (forced <= AXIS_SCR)
        obj_seti(m, "axis", forced);
    obj_seti(m, "dragging", 1);
    obj_set(m, "point", (float[2]){ x, y }, sizeof(float[2]));
}

API void zalvabexGfxManipulatorProc(Obj *m, float x, float y, TransformSTR *list, int count)
{
    obj_set(m, "point", (float[2]){ x, y }, sizeof(float[2]));
}

API void zalvabexGfxManipulatorEnd(Obj *m) { obj_seti(m, "dragging", 0); }
API int zalvabexGfxManipulatorGetTransformAxis(Obj *m) { return obj_geti(m, "axis"); }
API void zalvabexGfxManipulatorSetScalePerWidth(Obj *m, BOOL32 up) { obj_seti(m, "scaleUp", up); }
API void zalvabexGfxManipulatorHide(Obj *m) { obj_seti(m, "hidden", 1); }
API void zalvabexGfxManipulatorSetVisibility(Obj *m, BOOL32 visible) { obj_seti(m, "hidden", !visible); }

API void zalvabexGfxRefCaptureCapture(const char *path, Obj *v, Vec3 pos, int size)
{
    obj_sets(v, "refCapturePath", path);
    obj_set(v, "refCapturePosition", &pos, sizeof pos);
    obj_seti(v, "refCaptureSize", size);
    zlog(0, "reflection capture %dpx at (%g, %g, %g) to %s", size, pos.x, pos.y, pos.z, path);
}
