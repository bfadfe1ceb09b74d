/* Stand-in for zalvabexCore.dll: particles (SharpZalvabexGfx.ParticleInstance, ParticleRoot,
 * LegacyParticleRoot, LegacyParticleDef). An effect file (Effekseer, legacy .ptcl) must exist, but
 * its contents are not read, so an effect has no particles of its own: no lifetime beyond its
 * emitter, no direction, no legacy tree. An instance keeps its path, settings and posture and plays
 * from start until it is stopped. */
#include "zalvabex.h"

enum { KIND_PARTICLE = 0x5054434C };

API void zalvabexGfxGfxDriverEffekseerSetInitializeParam(int instances, int squares)
{
    obj_seti(zsys(), "particleInstances", instances);
    obj_seti(zsys(), "particleSquares", squares);
}

API void zalvabexGfxParticleInitialize(void) { obj_seti(zsys(), "particles", 1); }
API void zalvabexGfxParticleFinalize(void) { obj_seti(zsys(), "particles", 0); }
/* An effect file is being replaced between these two calls. */
API void zalvabexGfxGfxDriverEffekseerPreReimport(const char *path) { obj_sets(zsys(), "particleReimport", path); }
API void zalvabexGfxGfxDriverEffekseerPostReimport(const char *path) { obj_sets(zsys(), "particleReimport", ""); }

/* NULL when there is no such file. */
API Obj *zalvabexGfxParticleInstanceCreate(const char *path, uint32_t displayID, BOOL32 efkTransform)
{
    if (file_mtime(path) < 0)
        return NULL;
    Obj *p = obj_new(KIND_PARTICLE);
    obj_sets(p, "path", path);
    obj_seti(p, "displayID", (int)displayID);
    obj_seti(p, "efkTransform", efkTransform != 0);
    obj_seti(p, "visible", 1);
    obj_setf(p, "scale", 1);
    return p;
}

API void zalvabexGfxParticleInstanceRemoveRef(Obj *p) { obj_release(p); }

/* prewarm: frames at 60 a second. */
API void zalvabexGfxParticleInstanceStart(Obj *p, Mat4 m, float prewarm)
{
    obj_set(p, "posture", &m, sizeof m);
    obj_setf(p, "prewarm", prewarm);
    obj_seti(p, "alive", 1);
    obj_seti(p, "paused", 0);
}

/* Without particles of its own, nothing outlives the emitter: either stop ends the effect. */
API void zalvabexGfxParticleInstanceStopImmediate(Obj *p) { obj_seti(p, "alive", 0); }
API void zalvabexGfxParticleInstanceStopEmission(Obj *p) { obj_seti(p, "alive", 0); }
API void zalvabexGfxParticleInstanceReset(Obj *p) { obj_seti(p, "alive", 0); }
API RBOOL zalvabexGfxParticleInstanceIsAlive(Obj *p) { return obj_geti(p, "alive") != 0; }
API void zalvabexGfxParticleInstancePause(Obj *p, BOOL32 v) { obj_seti(p, "paused", v != 0); }
API void zalvabexGfxParticleInstanceSetVisibility(Obj *p, BOOL32 v) { obj_seti(p, "visible", v != 0); }
API void zalvabexGfxParticleInstanceSetDisplayID(Obj *p, uint32_t id) { obj_seti(p, "displayID", (int)id); }
API void zalvabexGfxParticleInstanceSetPickupID(Obj *p, uint16_t id) { pickup(p, id, obj_geti(p, "stopPickup")); }
API void zalvabexGfxParticleInstanceStopPickup(Obj *p, BOOL32 v) { pickup(p, -1, v); }
API void zalvabexGfxParticleInstanceSetColor(Obj *p, Color c) { obj_set(p, "color", &c, sizeof c); }
API void zalvabexGfxParticleInstanceSetTarget(Obj *p, Vec3 t) { obj_set(p, "target", &t, sizeof t); }

API void zalvabexGfxParticleInstanceSetPosture(Obj *p, Mat4 m, float scale)
{
    obj_set(p, "posture", &m, sizeof m);
    obj_setf(p, "scale", scale);
}

API float zalvabexGfxParticleInstanceGetMaxLifeTime(Obj *p) { return 0; }
API RBOOL zalvabexGfxParticleInstanceGetUseDirection(Obj *p) { return 0; }
API Obj *zalvabexGfxParticleInstanceGetLegacyRoot(Obj *p) { return NULL; }
/* The instance is its own scene object. */
API Obj *zalvabexGfxParticleInstanceGetPhysicsObject(Obj *p) { return obj_live(p) ? p : NULL; }

/* The effect covers the point of its emitter. */
API void zalvabexGfxParticleInstanceGetBound(Obj *p, Vec3 *min, Vec3 *max)
{
    Mat4 m = { { 0 } };
    obj_get(p, "posture", &m, sizeof m);
    *min = *max = (Vec3){ m.m[12], m.m[13], m.m[14] };
}

API void zalvabexGfxParticleInstanceGetBoundOne(Obj *p, Vec3 *min, Vec3 *max) { zalvabexGfxParticleInstanceGetBound(p, min, max); }

/* A legacy tree links its nodes by "first", "next" and "material"; none is read, none is saved. */
API void *zalvabexGfxLegacyParticleRootGetFirstChild(Obj *r) { return obj_getp(r, "first"); }
API void zalvabexGfxLegacyParticleRootSave(Obj *r) {}
API void *zalvabexGfxLegacyParticleDefGetFirstChild(Obj *d) { return obj_getp(d, "first"); }
API void *zalvabexGfxLegacyParticleDefGetNextSibling(Obj *d) { return obj_getp(d, "next"); }
API void *zalvabexGfxLegacyParticleDefGetMaterial(Obj *d) { return obj_getp(d, "material"); }
