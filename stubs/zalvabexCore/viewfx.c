/* Stand-in for the native engine zalvabexCore.dll: a game view's lighting, shadows, sky, fog and
 * post-effects, and its editor and debug switches (SharpZalvabexGfx.GameView). Each setter keeps
 * its values on the view under its own name ("SetFogColor" ...; several values as one record);
 * copying a view's rendering environment copies every lighting, sky, fog and effect value. */
#include "zalvabex.h"

typedef struct { float f[2]; } F2;
typedef struct { float f[3]; } F3;
typedef struct { float radius; int32_t samples; float apply; } Sssss;
typedef struct { float radius, minLimit, maxLimit, shadowScale; int32_t samples; float contrast; Color color; int32_t algorithm, blur; float linearThreshold, fadeDistance; } Ssao;
typedef struct { BOOL32 enabled; float f[38]; } Grading;
typedef struct { void *texture; float interpolateTime; } Map;
typedef struct { uint8_t guid[16]; float interpolateTime; } Lut;
typedef uint8_t Guid[16];

/* The rendering environment: setters of one value (made below), then those of several. */
#define ENV1(X) X(EnableAutoExposure, BOOL32) X(EnableBloom, BOOL32) X(EnableCascadeVisualize, BOOL32) \
    X(EnableChromaticAberration, BOOL32) X(EnableDof, BOOL32) X(EnableFxaa, BOOL32) X(EnableSSSSS, BOOL32) \
    X(EnableSharpen, BOOL32) X(EnableVignette, BOOL32) X(SetAmbientLight, Color) X(SetBillboardLightModulation, float) \
    X(SetBuildingLightBrightness, float) X(SetCascadeCount, int32_t) X(SetChromaticAberrationParam, float) \
    X(SetCloudShadowColor0, Color) X(SetCloudShadowColor1, Color) X(SetCloudShadowDirection0, float) \
    X(SetCloudShadowDirection1, float) X(SetCloudShadowIntensity0, float) X(SetCloudShadowIntensity1, float) \
    X(SetCloudShadowScale0, float) X(SetCloudShadowScale1, float) X(SetCloudShadowVelocity0, float) \
    X(SetCloudShadowVelocity1, float) X(SetDirectionalLightColor, Color) X(SetDirectionalLightPosture, Mat4) \
    X(SetDirectionalLightShadowBias, float) X(SetDirectionalLightShadowColor, Color) \
    X(SetDirectionalLightShadowDistance, float) X(SetDirectionalLightShadowVolumeMargin, float) \
    X(SetDistanceFadeEnable, BOOL32) X(SetDistanceFadeStart, float) X(SetFogColor, Color) X(SetHiddenStencilColor, Color) \
    X(SetIBLIntensity, float) X(SetPointShadowMaxCount, int32_t) X(SetReflectionIntensity, float) \
    X(SetShadowMapScale, float) X(SetSpotShadowMaxCount, int32_t) X(SetUseCloudShadow, BOOL32) X(SetVignette, float) \
    X(UseDeferredLighting, BOOL32)
#define ENVN(X) X(SetAutoExposureParam, F3) X(SetBoolParam, F2) X(SetCascadeStep, F3) X(SetDofParam, F3) \
    X(SetFogParam, F3) X(SetSharpenParam, F2) X(SetSSSSSParam, Sssss) X(SetSSAOParam, Ssao) X(SetColorGrading, Grading) \
    X(SetReflectionMap, Map) X(SetLutMap, Lut) X(SetSkyBoxMaterial, Guid) X(SetCloudShadowTexture0, void *) \
    X(SetCloudShadowTexture1, void *)
/* Editor and debug switches, not part of the environment. */
#define VIEW1(X) X(DebugPause, BOOL32) X(EnableIconDrawer, BOOL32) X(Set3DGizmoDrawEnabled, BOOL32) \
    X(SetModelBoundSphereDrawType, int32_t) X(SetPhysicsDebugDrawConstraints, BOOL32) \
    X(SetPhysicsDebugDrawContactPoints, BOOL32) X(SetPhysicsDebugDrawEnabled, int32_t) X(SetSelectionDrawEnabled, BOOL32) \
    X(ShowDevelopHint, BOOL32) X(ShowMiniMeter, BOOL32) X(SetPhysicsProcessEnabled, BOOL32) X(BaseImageCapture, BOOL32)

#define ONE(name, T) API void zalvabexGfxGameView##name(Obj *v, T x) { obj_set(v, #name, &x, sizeof x); }
ENV1(ONE)
VIEW1(ONE)

#define SET(name, ...) obj_set(v, #name, &(__VA_ARGS__), sizeof(__VA_ARGS__))
#define FN2(name) API void zalvabexGfxGameView##name(Obj *v, float a, float b) { SET(name, (F2){ { a, b } }); }
#define FN3(name) API void zalvabexGfxGameView##name(Obj *v, float a, float b, float c) { SET(name, (F3){ { a, b, c } }); }
FN2(SetBoolParam)
FN2(SetSharpenParam)
FN3(SetAutoExposureParam)
FN3(SetCascadeStep)
FN3(SetDofParam)
FN3(SetFogParam)

API void zalvabexGfxGameViewSetSSSSSParam(Obj *v, float radius, int samples, float apply) { SET(SetSSSSSParam, (Sssss){ radius, samples, apply }); }

API void zalvabexGfxGameViewSetSSAOParam(Obj *v, float radius, float minLimit, float maxLimit, float shadowScale, int samples,
                                         float contrast, Color color, int algorithm, int blur, float linearThreshold, float fadeDistance)
{
    SET(SetSSAOParam, (Ssao){ radius, minLimit, maxLimit, shadowScale, samples, contrast, color, algorithm, blur, linearThreshold, fadeDistance });
}

API void zalvabexGfxGameViewSetColorGrading(Obj *v, BOOL32 on, float a0, float a1, float a2, float a3, float a4, float a5, float a6,
    float a7, float a8, float a9, float a10, float a11, float a12, float a13, float a14, float a15, float a16, float a17, float a18,
    float a19, float a20, float a21, float a22, float a23, float a24, float a25, float a26, float a27, float a28, float a29, float a30,
    float a31, float a32, float a33, float a34, float a35, float a36, float a37)
{
    SET(SetColorGrading, (Grading){ on, { a0, a1, a2, a3, a4, a5, a6, a7, a8, a9, a10, a11, a12, a13, a14, a15, a16, a17, a18, a19,
                                          a20, a21, a22, a23, a24, a25, a26, a27, a28, a29, a30, a31, a32, a33, a34, a35, a36, a37 } });
}

API void zalvabexGfxGameViewSetReflectionMap(Obj *v, void *tex, float time) { SET(SetReflectionMap, (Map){ tex, time }); }
API void zalvabexGfxGameViewSetSkyBoxMaterial(Obj *v, const uint8_t *guid) { obj_set(v, "SetSkyBoxMaterial", guid, 16); }

API void zalvabexGfxGameViewSetLutMap(Obj *v, const uint8_t *guid, float time)
{
    Lut l = { .interpolateTime = time };
    memcpy(l.guid, guid, 16);
    SET(SetLutMap, l);
}

API void zalvabexGfxGameViewSetCloudShadowTexture(Obj *v, int slot, void *tex)
{
    obj_setp(v, keyf("SetCloudShadowTexture%d", slot), tex);
}

API void zalvabexGfxGameViewUse2DGizmo(Obj *v) { obj_seti(v, "Use2DGizmo", 1); }
API RBOOL zalvabexGfxGameViewIsDebugPause(Obj *v) { return obj_geti(v, "DebugPause") != 0; }

#define ENTRY(name, T) { #name, sizeof(T) },
static const struct { const char *key; size_t size; } env[] = { ENV1(ENTRY) ENVN(ENTRY) };

/* Drops the rendering environment; the view's camera, sub-views, hooks and world stay. */
API void zalvabexGfxGameViewClearSettings(Obj *v)
{
    for (size_t i = 0; i < sizeof env / sizeof env[0]; i++)
        obj_unset(v, env[i].key);
}

/* Copies the values src was given; what src never had set stays as it is on v. */
API void zalvabexGfxGameViewCopyBaseRenderingEnviroment(Obj *v, Obj *src)
{
    unsigned char b[sizeof(Grading)];
    for (size_t i = 0; i < sizeof env / sizeof env[0]; i++)
        if (obj_get(src, env[i].key, b, env[i].size))
            obj_set(v, env[i].key, b, env[i].size);
}

/* Test-only: reads back a value kept on an engine object (0 when it has none). */
API int zalvabexStandInGetValue(const void *o, const char *key, void *out, int size) { return obj_get(o, key, out, (size_t)size); }
