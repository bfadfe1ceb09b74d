/*
 * Wraps one native game view from zalvabexCore.dll in a SafeHandle and forwards drawing,
 * post-effect, lighting, picking, capture and debug settings to it, passing the wrapper itself so
 * the marshaller supplies the handle. Most instance methods return early when the handle is zero
 * and otherwise run the native call inside SharpZalvabex.Common.callPInvoke or callPInvokeFunc.
 * Many setters also record their arguments in the private `context` object; save copies that
 * record into `contextSaved`, and restore replays the recorded entries through the same public
 * setters. A frame runs preDraw, which drives fixed-update callbacks through a static delegate and
 * a GCHandle, then postDraw or draw; both obey the static enableDraw switch, and draw also
 * consults the shared suspend checker. Static members reach engine-wide state that is shared by
 * every view.
 */
using SharpZalvabexPhysics;
using System.Runtime.InteropServices;
using System.Collections.Generic;
namespace SharpZalvabexGfx
{
    /// <summary>
    /// The handle is the native view pointer. Only zero counts as invalid, and whether disposal
    /// deletes the native view depends on `owning`, which this class sets only in the parameterless
    /// constructor.
    /// </summary>
    public class GameView : SafeHandle
    {
        /// <summary>
        /// When true, draw skips the shared suspend checker for this view alone. This class only
        /// ever sets it to true, through ignoreSuspendChecker, so once set it stays set unless
        /// outside code clears the public field.
        /// </summary>
        public bool m_ignoreSuspendChecker;

        /// <summary>
        /// One checker for all views; null means no check is made. draw calls its drawEnable once
        /// per draw call, and isDrawSuspending reports the negation of that same call.
        /// </summary>
        static GameViewDrawSuspendChecker s_checker;

        /// <summary>
        /// Signature the native preDraw calls back with. `param` is the GCHandle pointer preDraw
        /// allocates, and `type` is used directly as an index into CallBackList.param, so only 0, 1
        /// and 2 reach a valid slot.
        /// </summary>
        delegate void FixedUpdateCallback(float delta, System.IntPtr param, int type);
        /// <summary>
        /// SizeParamIndex is zero-based, so the length of the path byte array comes from the fifth
        /// argument, pathLength; the marshaller builds a managed array of that many bytes before
        /// screenShotCallBack runs.
        /// </summary>
        delegate void ScreenShotCallback(int w, int h, System.IntPtr buffer, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] path, int pathLength);
        /// <summary>
        /// A static field keeps the delegate reachable for the life of the process, so the function
        /// pointer marshalled from it stays valid whenever native code calls back through it.
        /// </summary>
        static FixedUpdateCallback s_fixedUpdateCallback= callback;
        /// <summary>
        /// The screenshot delegate is held the same way; createScreenShot passes this single
        /// instance on every call.
        /// </summary>
        static ScreenShotCallback s_callback= screenShotCallBack;

        /// <summary>
        /// Set to true by the parameterless constructor. Wrappers built from an IntPtr leave it
        /// false, so disposing them leaves the native view alive.
        /// </summary>
        public bool owning;
        /// <summary>
        /// Marks that contextSaved holds a snapshot. save sets it and restore clears it at its end,
        /// so restore without a preceding save does nothing.
        /// </summary>
        private bool _saved;
        /// <summary>
        /// Process-wide switch read by draw and postDraw on every view; enableDraw changes it.
        /// preDraw does not read it.
        /// </summary>
        private static bool s_drawEnable = true;

        /// <summary>
        /// Record of the settings this wrapper has sent, each value paired with a flag that turns
        /// true once its setter runs. getCameraProj, getCameraView and getViewportSize answer from
        /// it, and save snapshots it.
        /// </summary>
        private settings context = new settings();
        /// <summary>
        /// Snapshot taken by save. restore reads it and resets flags as it replays them, so the
        /// snapshot is consumed by a single restore.
        /// </summary>
        private settings contextSaved = new settings();

        /// <summary>
        /// The native functions that take a GameView receive its handle through SafeHandle
        /// marshalling, which also holds a reference on the handle for the length of the call so it
        /// cannot be released while native code is using it.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern System.IntPtr zalvabexGfxGameViewCreate();
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewDelete(System.IntPtr gameview);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewDraw(GameView gameview,bool swapbuffer,float timeScale);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewPreDraw(GameView gameview,float timescale,FixedUpdateCallback callback,System.IntPtr body,bool pausable);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewPostDraw(GameView gameview,bool swapbuffer,bool pausable);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewDebugPause(GameView gameview,bool flg);
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexGfxGameViewIsDebugPause(GameView gameview);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCamera(GameView gameview, SharpZalvabexMath.Matrix4 proj, SharpZalvabexMath.Matrix4 view);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetDirectionalLightPosture(GameView gameview, SharpZalvabexMath.Matrix4 posture);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetDirectionalLightColor(GameView gameview, Color color);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetDirectionalLightShadowColor(GameView gameview, Color color);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetDirectionalLightShadowVolumeMargin(GameView gameview,float margin);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetDirectionalLightShadowBias(GameView gameview, float bias);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetDirectionalLightShadowDistance(GameView gameview, float distance);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCascadeStep(GameView gameview, float s1, float s2, float s3);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCascadeCount(GameView gameview, int num);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewEnableCascadeVisualize(GameView gameview, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetAmbientLight(GameView gameview, Color color);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetBuildingLightBrightness(GameView gameview, float value);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetViewport(GameView gameview, int x,int y, int width,int height);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetViewportSize(GameView gameview, int width, int height);
        /// <summary>
        /// getDisplayID maps an invalid view to 0 instead of calling this.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern uint zalvabexGfxGameViewGetDisplayID(GameView gameview);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetDisplayID(GameView gameview, uint displayID);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetBackGroundColor(GameView gameview, Color color);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewAddPickupFrame(GameView gameview, int size);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewAddCapturFrame(GameView gameview, int width, int height);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewRemoveCaptureFrame(GameView gameview);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewEnableBloom(GameView gameview, bool flg);
        /// <summary>
        /// setBloomParam sends the bloom apply amount and highlight threshold through this entry
        /// point.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetBoolParam(GameView gameview, float apply, float hilightThreshold);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewEnableAutoExposure(GameView gameview, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetAutoExposureParam(GameView gameview, float targetBrightness, float minScale, float maxScale);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewEnableChromaticAberration(GameView gameview, bool flg);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetChromaticAberrationParam(GameView gameview, float size);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewEnableDof(GameView gameview, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewEnableFxaa(GameView gameview, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetDofParam(GameView gameview, float focalDistance,float focalRange,float radius);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewEnableSharpen(GameView gameview, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetSharpenParam(GameView gameview,float strength,float distance);
        /// <summary>
        /// The output arrays are blittable, so the marshaller pins them and native writes land
        /// directly in the caller's array; sizing the array for the requested region is up to the
        /// caller.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewGetImage(GameView gameview,int x, int y, int w, int h, uint[] buffer);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewGetDepth(GameView gameview,int x, int y, int w, int h, float[] buffer);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewGetNormal(GameView gameview, int x, int y, int w, int h, uint[] buffer);
        /// <summary>
        /// Returns an element count and two pointers into native memory; getCaptureFrame copies
        /// from them and frees nothing.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexGfxGameViewGetCaptureFrame(GameView gameview, out System.IntPtr color, out System.IntPtr depth);
        /// <summary>
        /// The path crosses as the byte array that StringConv.convert produces, not as a managed
        /// string.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewCreateScreenShot(GameView gameview,ScreenShotCallback callback,byte[] path);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetSpriteBatch(GameView gameview,System.IntPtr spritebatch);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetFogColor(GameView gameview, Color color);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetFogParam(GameView gameview,float start,float depthDensity,float heightFallOff);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetSSAOParam(GameView gameview, float radius, float minLimit, float maxLimit, float shadowScale, int sampleCount, float contrast, Color color, int algorithm,int blurType,float linearThreshold,float fadeDistance);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewEnableSSSSS(GameView gameview, bool flg);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetSSSSSParam(GameView gameview, float radius,int sampleCount,float apply);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewClearSettings(GameView gameview);
        [DllImport("zalvabexCore.dll")]
        static extern ushort zalvabexGfxGameViewPickup(GameView gameview, float x, float y, out SharpZalvabexMath.Vector3 wpos);
        /// <summary>
        /// Returns a hit count and three out pointers to native arrays of IDs, positions and
        /// depths, which pickupDetail reads right after the call.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexGfxGameViewPickupDetail(GameView gameview, float x, float y, out System.IntPtr id,out System.IntPtr wpos,out System.IntPtr depth);
        [DllImport("zalvabexCore.dll")]
        static extern SharpZalvabexMath.Vector3 zalvabexGfxGameViewGetTerrainNormal(GameView gameview,float x, float y);

        /// <summary>
        /// `tmp` is a caller-owned buffer and `tmpsize` its capacity; pickupRect treats the return
        /// value as the number of IDs placed in tmp.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexGfxGameViewPickupRect(GameView gameview, float left, float top, float right, float bottom, ushort[] tmp, int tmpsize , bool ignoreTerrain, bool ignoreManipulator);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewAddHilightPickupID(GameView gameview, ushort id);
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexGfxGameViewGetHilightPickupIDCount(GameView gameview);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewGetHilightPickupIDs(GameView gameview, ushort[] buffer, int buffersize);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewClearHilightPickupID(GameView gameview);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewAddHoverHilightPickupID(GameView gameview, ushort id);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewClearHoverHilightPickupID(GameView gameview);
        /// <summary>
        /// GUIDs cross as byte arrays made by GUID.ManagedGuidToNativeGuid rather than as
        /// System.Guid values.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetSkyBoxMaterial(GameView gameview, byte[] guid);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetReflectionMap(GameView gameview, System.IntPtr texture, float interpolateTime);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetLutMap(GameView gameview, byte[] guid, float interpolateTime);
        /// <summary>
        /// Takes every color-grading setting as a separate scalar; setColorGrading expands its
        /// colors into r, g, b and its vectors into x, y, z to fill this list in order.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetColorGrading(GameView gameview, bool enabled, float temperature, float tint, float postExposure, float contrast, float colorFilterR, float colorFilterG, float colorFilterB, float hueShift, float saturation, float splitShadowsR, float splitShadowsG, float splitShadowsB, float splitHighlightsR, float splitHighlightsG, float splitHighlightsB, float splitBalance, float mixerRedX, float mixerRedY, float mixerRedZ, float mixerGreenX, float mixerGreenY, float mixerGreenZ, float mixerBlueX, float mixerBlueY, float mixerBlueZ, float shadowsX, float shadowsY, float shadowsZ, float midtonesX, float midtonesY, float midtonesZ, float highlightsX, float highlightsY, float highlightsZ, float shadowsStart, float shadowsEnd, float highlightsStart, float highlightsEnd);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetUseCloudShadow(GameView gameview, bool enable);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCloudShadowTexture(GameView gameview,int slot, System.IntPtr texture);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCloudShadowVelocity0(GameView gameview, float velocity);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCloudShadowVelocity1(GameView gameview, float velocity);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCloudShadowScale0(GameView gameview, float scale);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCloudShadowScale1(GameView gameview, float scale);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCloudShadowIntensity0(GameView gameview, float intensity);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCloudShadowIntensity1(GameView gameview, float intensity);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCloudShadowColor0(GameView gameview, Color color);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCloudShadowColor1(GameView gameview, Color color);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCloudShadowDirection0(GameView gameview, float direction);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetCloudShadowDirection1(GameView gameview, float direction);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewUse2DGizmo(GameView gameview);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewEnableVignette(GameView gameview, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetVignette(GameView gameview, float value);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetIBLIntensity(GameView gameview, float value);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetReflectionIntensity(GameView gameview, float value);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetBillboardLightModulation(GameView gameview, float value);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetDistanceFadeEnable(GameView gameview,bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetDistanceFadeStart(GameView gameview, float v);


        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexGfxGameViewXZPlaneHitTest(GameView gameview,float u, float v,float yoffset, out SharpZalvabexMath.Vector3 hitpos);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameVIewAddPhysics(GameView gameview);
        [DllImport("zalvabexCore.dll")]
        static extern System.IntPtr zalvabexGfxGameViewGetPhysics(GameView gameview);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewAddManipulator(GameView gameview);
        [DllImport("zalvabexCore.dll")]
        static extern System.IntPtr zalvabexGfxGameViewGetManipulator(GameView gameview);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetMainGameView(GameView gameview);
        [DllImport("zalvabexCore.dll")]
        static extern System.IntPtr zalvabexGfxGameViewGetMainGameView();
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewResetQualityAdjus(GameView gameview);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSet3DGizmoDrawEnabled(GameView gameview,bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetModelBoundSphereDrawType(GameView gameview, int flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetSelectionDrawEnabled(GameView gameview, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetPhysicsDebugDrawEnabled(GameView gameview, int flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetPhysicsDebugDrawContactPoints(GameView gameview, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetPhysicsDebugDrawConstraints(GameView gameview, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetPhysicsProcessEnabled(GameView gameview, bool flg);
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexGfxGameViewViewVolumeCheck(GameView gameview,float x,float y,float z,float radius);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewAddSubGameView(GameView gameview,GameView sub,int triggerType);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewEnableAsSubGameView(GameView gameview,bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewRemoveSubGameView(GameView gameview, GameView sub);
        [DllImport("zalvabexCore.dll")]
        static extern System.IntPtr zalvabexGfxGameViewGetCaptureColorTexture(GameView gameview);
        [DllImport("zalvabexCore.dll")]
        static extern System.IntPtr zalvabexGfxGameViewGetCaptureDepthTexture(GameView gameview);
        [DllImport("zalvabexCore.dll")]
        static extern  void zalvabexGfxGameViewCopyBaseRenderingEnviroment(GameView gameview,GameView src);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewBaseImageCapture(GameView gameview, bool flg);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewEnableDynamicResolution(GameView gameview,bool flg);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetShadowMapScale(GameView gameview,float s);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetSpotShadowMaxCount(GameView gameview, int n);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetPointShadowMaxCount(GameView gameview, int n);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewAddDrawHook(GameView gameview,System.IntPtr nativeDrawHook);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewRemoveDrawHook(GameView gameview, System.IntPtr nativeDrawHook);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewClearDrawHook(GameView gameview);

        /// <summary>
        /// The EntryPoint values here repeat the method names, so these bind exactly as the imports
        /// declared without one.
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint =  "zalvabexGfxGameViewUseDeferredLighting")]
        static extern void zalvabexGfxGameViewUseDeferredLighting(GameView gameview,bool flg);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxGameViewSetHiddenStencilColor")]
        static extern void zalvabexGfxGameViewSetHiddenStencilColor(GameView gameview, Color color);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxGameViewAddDrawCommand")]
        static extern void zalvabexGfxGameViewAddDrawCommand(GameView gameview, int ev, System.IntPtr commandbuffer);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxGameViewGetBlockElapsed")]
        static extern float zalvabexGfxGameViewGetBlockElapsed(GameView gameview, int periodtype);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxGameViewGetFixedUpdateStepCount")]
        static extern int zalvabexGfxGameViewGetFixedUpdateStepCount(GameView gameview);

        /// <summary>
        /// Takes no view and returns the engine's task game view pointer, which getTaskGameView and
        /// setSpriteBatchToTaskGameView wrap without ownership.
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexBaseTaskGetGameView")]
        static extern System.IntPtr zalvabexBaseTaskGetGameView();

        /// <summary>
        /// From here most imports take no view and act on engine-wide state, which is why their
        /// wrappers are static.
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxGameViewUseAsyncCommandExec")]
        static extern void zalvabexGfxGameViewUseAsyncCommandExec();
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxGameViewGlobalEnablePostFX")]
        static extern void zalvabexGfxGameViewGlobalEnablePostFX(bool flg);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxGameViewGetPickupIDTexture")]
        static extern System.IntPtr zalvabexGfxGameViewGetPickupIDTexture();

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxGameViewGetBaseDepthTexture")]
        static extern System.IntPtr zalvabexGfxGameViewGetBaseDepthTexture();
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewBootProgressMessage(byte[] text);
        /// <summary>
        /// Forwards a raw window message with its window handle and both message parameters
        /// unchanged; windowsMessageEvent is its only wrapper.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewWindowMessageEvent(System.IntPtr hWnd, uint message, ulong wparam, long lparam);
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexGfxGameViewGetCurrentGameView3DScreenWidth();
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexGfxGameViewGetCurrentGameView3DScreenHeight();

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewWaitPreviousDrawingFinished();


        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewEnableLimitFPS(bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetMaximumFPS(int fps);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewSetMaximumPhysicsUpdatCount(int count);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewEnableIconDrawer(GameView gameview,bool enable);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewShowMiniMeter(GameView gameview, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxGameViewShowDevelopHint(GameView gameview, bool flg);

        /// <summary>
        /// ハンドル有効性チェック
        /// </summary>
        /// <value></value>
        public override bool IsInvalid
        {
            get
            {
                // A zero handle is the only invalid value. If create returns zero in the
                // parameterless constructor, the handle stays zero and every guarded method
                // becomes a no-op.
                return System.IntPtr.Zero == handle;
            }
        }

        /// <summary>
        /// ハンドル解放
        /// </summary>
        /// <returns></returns>
        override protected bool ReleaseHandle()
        {
            // SafeHandle calls this once, for a handle that is not invalid. Only a view this
            // wrapper created is deleted; a wrapper of a pointer handed out by the engine leaves it
            // alive. It always reports success.
            if (owning) zalvabexGfxGameViewDelete(handle);
            return true;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GameView() : base(zalvabexGfxGameViewCreate(), true)
        {
            // The base constructor receives ownsHandle true in both constructors; this flag is
            // what decides whether ReleaseHandle calls the native delete.
            owning = true;
        }

        /// <summary>
        /// ハンドルから作成
        /// </summary>
        /// <param name="p"></param>
        public GameView(System.IntPtr p) : base(p, true)
        {
        }

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="swapbuffer"></param>
        /// <param name="timeScale"></param>
        public void draw(bool swapbuffer, float timeScale)
        {
            // An invalid view, the global switch, and a registered checker reporting drawing
            // disabled each end the call before any native code runs, checked in that order.
            if (IsInvalid == true)
            {
                return;
            }

            if (s_drawEnable == false)
            {
                return;
            }

            // The checker is skipped only for views that called ignoreSuspendChecker; with no
            // checker registered, drawing proceeds.
            if(s_checker != null && m_ignoreSuspendChecker == false)
            {
                if(s_checker.drawEnable() == false)
                {
                    return;
                }
            }
            SharpZalvabex.Common.callPInvoke(()=>
            {
                zalvabexGfxGameViewDraw(this,swapbuffer,timeScale);
            });
        }

        /// <summary>
        /// Single static target for every view's fixed-update callbacks. It recovers the
        /// CallBackList from the GCHandle pointer preDraw passed and invokes the action in slot
        /// `type` with the step delta: slot 0 holds startFixedUpdate, 1 afterAnimate, 2
        /// afterSimulate. A null action in the chosen slot makes Invoke throw, so preDraw callers
        /// supply an action for every slot the native side may call.
        /// </summary>
        static void callback(float delta,System.IntPtr param,int type)
        {
            GCHandle handle=GCHandle.FromIntPtr(param);
            CallBackList p=handle.Target as CallBackList;
            // If the handle's target is not a CallBackList, the callback is ignored.
            if (p != null)
            {
                p.param[type].Invoke(delta);
            }
        }

        /// <summary>
        /// コマンドリストを作成する段階の処理
        /// </summary>
        /// <param name="timeScale">経過時間を調整する場合に使用する乗数</param>
        /// <param name="startFixedUpdate">FixedUpdateコール開始コールバック</param>
        /// <param name="afterAnimate">FixedUpdateのアニメーション終了後のコールバック</param>
        /// <param name="afterSimulate">FixedUpdateのシミュレーション終了後のコールバック</param>
        public void preDraw(float timeScale, System.Action<float> startFixedUpdate, System.Action<float> afterAnimate, System.Action<float> afterSimulate)
        {
            if (IsInvalid == true)
            {
                return;
            }

            // A fresh list per call ties the three actions to this one preDraw invocation.
            CallBackList p = new CallBackList();
            p.param[0] = startFixedUpdate;
            p.param[1] = afterAnimate;
            p.param[2] = afterSimulate;
            // A normal GCHandle keeps the list alive and yields an IntPtr that native code carries
            // back into callback; the object itself never crosses, only the handle.
            System.IntPtr gp = (System.IntPtr)GCHandle.Alloc(p);
            SharpZalvabex.Common.callPInvoke(()=>
                zalvabexGfxGameViewPreDraw(this, timeScale, s_fixedUpdateCallback, gp, true));
            // The handle is freed as soon as the native preDraw returns, so the native side may
            // invoke the callbacks only during this call; a callback arriving later would resolve
            // a freed handle.
            GCHandle.FromIntPtr(gp).Free();
        }

        /// <summary>
        /// コマンドリストを実行する段階の処理
        /// </summary>
        /// <param name="swapbuffer">バッファを入れ替えるか</param>
        public void postDraw(bool swapbuffer)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // postDraw honors the global switch but not the suspend checker, unlike draw.
            if (s_drawEnable == false)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>
                zalvabexGfxGameViewPostDraw(this, swapbuffer, true));
        }

        /// <summary>
        /// デバッグ用の停止処理
        /// </summary>
        /// <param name="flg"></param>
        public void debugPause(bool flg)
        {
            if(IsInvalid)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>
                zalvabexGfxGameViewDebugPause(this, flg));
        }

        /// <summary>
        /// デバッグ停止チェック
        /// </summary>
        public bool isDebugPause()
        {
            // An invalid view reports false, the same answer as a view that is not paused.
            if(IsInvalid)
            {
                return false;
            }
            return SharpZalvabex.Common.callPInvokeFunc<bool>(()=>zalvabexGfxGameViewIsDebugPause(this));
        }

        /// <summary>
        /// カメラ設定
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="view"></param>
        public void setCamera(SharpZalvabexMath.Matrix4 proj, SharpZalvabexMath.Matrix4 view)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // The matrices are kept in context so getCameraProj and getCameraView can return them
            // without asking native code, and so save and restore can replay them.
            context._setCamera = true;
            context._cameraProj = proj;
            context._cameraView = view;
            SharpZalvabex.Common.callPInvoke(()=>
                zalvabexGfxGameViewSetCamera(this, proj, view));
        }

        /// <summary>
        /// 平行光源の姿勢を設定
        /// </summary>
        /// <param name="posture"></param>
        public void setDirectionalLightPosture(SharpZalvabexMath.Matrix4 posture)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setDLPosture = true;
            context._directionalLightPosture = posture;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetDirectionalLightPosture(this, posture));
        }
        /// <summary>
        /// 平行光源の色を設定
        /// </summary>
        /// <param name="color"></param>
        public void setDirectionalLightColor(Color color)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setDLColor = true;
            context._directionalLightColor = color;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetDirectionalLightColor(this, new Color(color.r, color.g, color.b, color.a)));
        }
        /// <summary>
        /// 平行光源の影色を設定
        /// </summary>
        /// <param name="color"></param>
        public void setDirectionalLightShadowColor(Color color)
        {
            context._setDLShadowColor = true;
            context._directionalLightShadowColor = color;
            SharpZalvabex.Common.callPInvoke(() => zalvabexGfxGameViewSetDirectionalLightShadowColor(this, new Color(color.r, color.g, color.b, color.a)));
        }
        /// <summary>
        /// 影ボリュームのマージンを設定
        /// </summary>
        /// <param name="margin"></param>
        public void setDirectionalLightShadowVolumeMargin(float margin)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setDLShadowVM = true;
            context._directionalLightShadowVolumeMargin = margin;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetDirectionalLightShadowVolumeMargin(this, margin));
        }
        /// <summary>
        /// 影ボリュームのバイアスを設定
        /// </summary>
        /// <param name="bias"></param>
        public void setDirectionalLightShadowBias(float bias)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setDLShadowBias = true;
            context._directionalLightShadowBias = bias;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetDirectionalLightShadowBias(this, bias));
        }
        /// <summary>
        /// 影ボリュームの最大表示距離を設定
        /// </summary>
        /// <param name="distance"></param>
        public void setDirectionalLightShadowDistance(float distance)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setDLShadowDistane = true;
            context._directionalLightShadowDistance = distance;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetDirectionalLightShadowDistance(this, distance));
        }
        /// <summary>
        /// カスケードの分割比を設定
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <param name="s3"></param>
        public void setCascadeStep(float s1, float s2, float s3)
        {
            if (IsInvalid)
            {
                return;
            }

            // Cascade values go into context, but restore replays no cascade settings and
            // settings.copy does not carry the cascade flags, so save and restore leave cascade
            // step, count and visualization as last set.
            context._setCascadeStep = true;
            context._cascadeStep1 = s1;
            context._cascadeStep2 = s2;
            context._cascadeStep3 = s3;
            SharpZalvabex.Common.callPInvoke(()=> zalvabexGfxGameViewSetCascadeStep(this, s1, s2, s3));
        }
        /// <summary>
        /// カスケードの分割数を設定
        /// </summary>
        /// <param name="num"></param>
        public void setCascadeCount(int num)
        {
            if (IsInvalid)
            {
                return;
            }
            context._setCascadeCount = true;
            context._cascadeCount = num;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetCascadeCount(this, num));
        }
        /// <summary>
        /// カスケードが描かれる影を可視化して表示する
        /// シェーダの動作確認用で常時表示は出来ない
        /// </summary>
        /// <param name="flg"></param>
        public void enableCascadeVisualize(bool flg)
        {
            if (IsInvalid)
            {
                return;
            }

            // Recorded like the other cascade settings and, like them, not replayed by restore.
            context._setEnableCascadeViusalize = true;
            context._enableCascadeVisualize = flg;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewEnableCascadeVisualize(this, flg));
        }
        /// <summary>
        /// 環境光を設定
        /// </summary>
        /// <param name="color"></param>
        public void setAmbientLight(Color color)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setAmbientLight = true;
            context._ambientLight = color;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetAmbientLight(this, new Color(color.r, color.g, color.b, color.a)));
        }
        /// <summary>
        /// 環境光明度を設定
        /// </summary>
        /// <param name="value"></param>
        public void setBuildingLightBrightness(float value)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // Not recorded in context, so save and restore leave the building light brightness as
            // last sent.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetBuildingLightBrightness(this, value));
        }
        /// <summary>
        /// 書き込み先ビューポートを設定
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void setViewport(int x, int y, int width, int height)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // setViewport records its own set of fields, separate from setViewportSize, so
            // getViewportSize does not reflect the width and height given here.
            context._setViewport = true;
            context._viewportX = x;
            context._viewportY = y;
            context._viewportWidth = width;
            context._viewportHeight = height;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetViewport(this, x, y, width, height));
        }
        /// <summary>
        /// ビューポートのサイズを設定
        /// </summary>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public void setViewportSize(int width,int height)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // These two fields are the only source getViewportSize reads.
            context._setViewportSize = true;
            context._viewportSizeWidth = width;
            context._viewportSizeHeight = height;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetViewportSize(this, width, height));
        }
        /// <summary>
        /// ビューポートのサイズを取得
        /// </summary>
        /// <returns></returns>
        public SharpZalvabexMath.Vector2 getViewportSize()
        {
            // Answers from the cached context, not from native code. Before setViewportSize has
            // run on this wrapper it returns (0, 0), the default int values, and a wrapper from
            // getMainGameView or getTaskGameView starts with that empty cache.
            return new SharpZalvabexMath.Vector2(context._viewportSizeWidth, context._viewportSizeHeight);
        }
        /// <summary>
        /// スクリーンディスプレイのIDを取得
        /// </summary>
        /// <returns></returns>
        public uint getDisplayID()
        {
            // Zero is returned for an invalid view, so a caller cannot tell that case apart from a
            // native display ID of zero.
            if (IsInvalid == true)
            {
                return 0;
            }
            return SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetDisplayID(this));
        }

        /// <summary>
        /// スクリーンディスプレイのIDを設定
        /// </summary>
        /// <param name="id"></param>
        public void setDisplayID(uint id)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setDisplayID = true;
            context._displayID = id;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetDisplayID(this, id));
        }

        /// <summary>
        /// 背景色を設定
        /// </summary>
        /// <param name="color"></param>
        public void setBackGroundColor(Color color)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setBackGroundColor = true;
            context._backGroundColor = color;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetBackGroundColor(this, color));
        }

        /// <summary>
        /// 任意の場所のオブジェクトのピック情報を取得可能にする
        /// </summary>
        /// <param name="size"></param>
        public void addPickupFrame(int size)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // The pickup frame request is not recorded in context, so save and restore do not
            // re-add it.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewAddPickupFrame(this, size));
        }

        /// <summary>
        /// 任意の場所の画面のキャプチャ機能を設定
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void addCaptureFrame(int width, int height)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewAddCapturFrame(this, width, height));
        }
        /// <summary>
        /// 任意の場所の画面のキャプチャ機能解除
        /// </summary>
        public void removeCaptureFrame()
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewRemoveCaptureFrame(this));
        }

        /// <summary>
        /// ブルーム機能を有効/無効にする
        /// </summary>
        /// <param name="flg"></param>
        public void enableBloom(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setBloom = true;
            context._bloom = flg;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewEnableBloom(this, flg));
        }

        /// <summary>
        /// ブルームの効果を調整する
        /// </summary>
        /// <param name="apply"></param>
        /// <param name="hilightThreshold"></param>
        public void setBloomParam(float apply,float hilightThreshold)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setBloomParam = true;
            context._bloomParamApply=apply;
            context._bloomParamHilightThreshold=hilightThreshold;
            // Bloom parameters reach native code through zalvabexGfxGameViewSetBoolParam, the
            // import declared for this setter.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetBoolParam(this, apply, hilightThreshold));
        }
        /// <summary>
        /// 自動露出を有効/無効にする
        /// </summary>
        /// <param name="flg"></param>
        public void enableAutoExposure(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }

            context._setAutoExposure = true;
            context._autoExposure=flg;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewEnableAutoExposure(this, flg));
        }

        /// <summary>
        /// 自動露出の調整
        /// </summary>
        /// <param name="targetBrightness"></param>
        /// <param name="minScale"></param>
        /// <param name="maxScale"></param>
        public void setAutoExposureParam(float targetBrightness,float minScale,float maxScale)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setAutoExposureParam = true;
            context._autoExposureParamTargetBrightness=targetBrightness;
            context._autoExposureParamMinScale=minScale;
            context._autoExposureParamMaxScale=maxScale;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetAutoExposureParam(this, targetBrightness, minScale, maxScale));
        }
        /// <summary>
        /// 色収差を有効/無効にする
        /// </summary>
        /// <param name="flg"></param>
        public void enableChromaticAbberation(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setChromaticAbberation = true;
            context._chromaticAbberation=flg;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewEnableChromaticAberration(this, flg));
        }
        /// <summary>
        /// 色収差の機能を調整
        /// </summary>
        /// <param name="size"></param>
        public void setChromaticAbberationParam(float size)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setChromaticAbberationParam = true;
            context._chromaticAbberationParmSize=size;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetChromaticAberrationParam(this, size));
        }
        /// <summary>
        /// 被写体深度を有効/無効にする
        /// </summary>
        /// <param name="flg"></param>
        public void enableDof(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setDof = true;
            context._dof=flg;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewEnableDof(this, flg));
        }
        /// <summary>
        /// FXAAを有効/無効にする
        /// </summary>
        /// <param name="flg"></param>
        public void enableFxaa(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setFxaa = true;
            context._fxaa=flg;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewEnableFxaa(this, flg));
        }
        /// <summary>
        /// 被写体深度の効果を調整
        /// </summary>
        /// <param name="focalDistance"></param>
        /// <param name="focalRange"></param>
        /// <param name="radius"></param>
        public void setDofParam(float focalDistance,float focalRange,float radius)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setDofParam = true;
            // focalDistance and focalRange are stored under _dofParamSmoothStart and
            // _dofParamSmoothRange; restore passes them back to this method in the same order.
            context._dofParamSmoothStart=focalDistance;
            context._dofParamSmoothRange=focalRange;
            context._dofParamRadius=radius;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetDofParam(this, focalDistance, focalRange, radius));
        }
        /// <summary>
        /// シャープ機能を有効/無効にする
        /// </summary>
        /// <param name="flg"></param>
        public void enableSharpen(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // Sharpen state is recorded, but settings.copy leaves the sharpen fields out and
            // restore does not replay them.
            context._setSharpen = true;
            context._sharpen=flg;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewEnableSharpen(this, flg));
        }

        /// <summary>
        /// シャープ機能の調整
        /// </summary>
        /// <param name="strength"></param>
        /// <param name="distance"></param>
        public void setShapenParam(float strength,float distance)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setSharpenParam = true;
            context._sharpenParamStrength=strength;
            context._sharpenParamDistance=distance;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetSharpenParam(this, strength, distance));
        }
                /// <summary>
        /// 描画イメージを取得する
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="buffer"></param>
        public void getImage(int x, int y, int w, int h,uint[] buffer)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // The buffer is filled in place; with an invalid view it is left untouched and the
            // caller gets no signal of that.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewGetImage(this, x, y, w, h, buffer));
        }
        /// <summary>
        /// 描画された深度を取得する
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="buffer"></param>
        public void getDepth(int x, int y, int w, int h, float[] buffer)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewGetDepth(this, x, y, w, h, buffer));
        }
        public void getNormal(int x,int y,int w,int h, uint[] buffer)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // Same in-place contract as getImage, with one uint entry per element the native side
            // writes.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewGetNormal(this, x, y, w, h, buffer));
        }

        /// <summary>
        /// dll内に用意されたキャプチャ・フレームデータを取得する
        /// </summary>
        /// <param name="color"></param>
        /// <param name="depth"></param>
        unsafe public void getCaptureFrame(uint[] color, uint[] depth)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // Zero starting values double as the no-data marker that the null checks below test.
            System.IntPtr colorp = System.IntPtr.Zero;
            System.IntPtr depthp = System.IntPtr.Zero;
            int count = SharpZalvabex.Common.callPInvokeFunc(() =>zalvabexGfxGameViewGetCaptureFrame(this, out colorp, out depthp));
            // A zero count returns before any copy, leaving both caller arrays as they were.
            if (count == 0)
            {
                return;
            }

            // The pointers refer to native memory that is read immediately and not freed here.
            uint* cp = (uint*)colorp;
            uint* dp = (uint*)depthp;
            if (colorp != System.IntPtr.Zero)
            {
                // Copies `count` elements, so `color` must hold at least that many: with count 4
                // it writes indices 0 to 3, and a shorter array throws IndexOutOfRangeException
                // partway through.
                for (int i = 0; i < count; ++i)
                {
                    color[i] = cp[i];
                }
            }
            if (depthp != System.IntPtr.Zero)
            {
                for (int i = 0; i < count; ++i)
                {
                    // Depth is copied the same way, as raw uint words with no conversion to float.
                    depth[i] = dp[i];
                }
            }
        }

        /// <summary>
        /// Runs when native code delivers a screenshot: w by h pixels of 4 bytes each at `buffer`,
        /// plus the target path as bytes. It builds a 24-bit bitmap by flipping rows and reordering
        /// channels, then saves it to the decoded path.
        /// </summary>
        unsafe static void screenShotCallBack(int w, int h, System.IntPtr buffer, byte[] path,int pathLength)
        {
            // The path bytes are decoded with StringConv.New using the explicit length the native
            // side passed.
            string savepath = SharpZalvabexBase.StringConv.New(path , pathLength);
            byte* buf = (byte*)buffer;
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // LockBits gives direct write access to the pixel memory. Stride is the byte length of
            // one locked row and can exceed w * 3 because rows are padded to four bytes: with w =
            // 5, a row holds 15 bytes of pixels and Stride is 16.
            System.Drawing.Imaging.BitmapData bmp_data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            byte* bmp_p = (byte*)bmp_data.Scan0;


            bool reverse = false;

            for (int y = 0; y < h; ++y)
            {
                // With reverse left false, destination row y starts at y * Stride, so rows are
                // written top to bottom.
                int stride = y * bmp_data.Stride;
                if (reverse == true)
                {
                    stride = (h - 1 - y) * bmp_data.Stride;
                }

                for (int x = 0; x < w; ++x)
                {
                    // 画像保存を想定してRGBの順番に入れかえ
                    int dst = stride + x * 3;
                    // The source index walks rows from the bottom: with h = 4, destination row 0
                    // reads source row 3 and row 3 reads source row 0, turning the image upside
                    // down relative to the buffer.
                    int pos = (h - y - 1) * w + x;

                    // Source bytes 2, 1, 0 of each 4-byte pixel go to destination bytes 0, 1, 2,
                    // and byte 3 is dropped. Format24bppRgb stores blue, green, red in memory
                    // order, so a source laid out as red, green, blue, alpha keeps its colors.
                    bmp_p[dst + 0] = buf[pos * 4 + 2];
                    bmp_p[dst + 1] = buf[pos * 4 + 1];
                    bmp_p[dst + 2] = buf[pos * 4 + 0];
                }
            }
            // Save needs the bitmap unlocked, so the lock is released once every row is written.
            bmp.UnlockBits(bmp_data);
            // Only what a bad path produces is caught and logged: ArgumentException, GDI+'s
            // ExternalException, or under Mono a plain Exception. Any other exception from Save
            // leaves this method.
            try
            {
                bmp.Save(savepath);
            }
            catch (System.Exception e) when (e is System.ArgumentException || e is System.Runtime.InteropServices.ExternalException || e.GetType() == typeof(System.Exception))
            {
                System.Console.WriteLine("Invalid screenshot path");
            }
            // Releases the GDI+ bitmap after the save attempt, including after a logged path
            // error.
            bmp.Dispose();
        }

        /// <summary>
        /// 描画直前のイメージを元にスクリーンショットのファイルを作る
        /// </summary>
        /// <param name="path"></param>
        public void createScreenShot(string path)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // The shared static delegate s_callback is passed, so the file is written by
            // screenShotCallBack; the path is converted to bytes here and decoded there.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewCreateScreenShot(this, s_callback, SharpZalvabexBase.StringConv.convert(path)));
        }

        /// <summary>
        /// SpriteBatch設定
        /// </summary>
        /// <param name="s"></param>
        public void setSpriteBatch(SpriteBatch s)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // A batch whose native pointer is zero is ignored outright: nothing is sent and
            // context is not touched. Passing null instead clears the batch by sending
            // IntPtr.Zero, and that null is recorded, so restore replays the clearing too.
            if(s != null)
            {
                if (s.getNativePointer() == System.IntPtr.Zero)
                {
                    return;
                }
            }

            if (s != null)
            {
                context._setSpriteBatch = true;
                context._spriteBatch = s;
                SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetSpriteBatch(this, s.getNativePointer()));
            }
            else
            {
                context._setSpriteBatch = true;
                context._spriteBatch = s;
                SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetSpriteBatch(this, System.IntPtr.Zero));
            }
        }

        /// <summary>
        /// フォグカラー設定
        /// </summary>
        /// <param name="color"></param>
        public void setFogColor(Color color)
        {
            if (IsInvalid == true)
            {
                return;
            }
            
            context._setFogColor = true;
            context._fogColor = color;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetFogColor(this, color));
        }
        /// <summary>
        /// フォグ詳細設定
        /// </summary>
        /// <param name="start"></param>
        /// <param name="depthDensity"></param>
        /// <param name="heightFallOff"></param>
        public void setFogParam(float start,float depthDensity,float heightFallOff)
        {
            if (IsInvalid == true)
            {
                return;
            }

            context._setFogParam = true;
            context._fogParamStart = start;
            context._fogParamDepthDensity = depthDensity;
            context._fogParamHeightFallOff = heightFallOff;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetFogParam(this, start, depthDensity, heightFallOff));
        }


        /// <summary>
        /// Pins v into [min, max]; with min 0 and max 5, -2 gives 0, 9 gives 5 and 3 stays 3.
        /// </summary>
        static int Clamp(int v,int min,int max)
        {
            if (v > max)
            {
                return max;
            }
            if (v < min)
            {
                return min;
            }
            return v;
        }

        /// <summary>
        /// ssao設定
        /// </summary>
        /// <param name="radius"></param>
        /// <param name="minLimit"></param>
        /// <param name="maxLimit"></param>
        /// <param name="shadowScale"></param>
        /// <param name="sampleCount"></param>
        /// <param name="contrast"></param>
        /// <param name="color"></param>
        /// <param name="algorithm"></param>
        /// <param name="blurType"></param>
        /// <param name="linearThresholdLevel"></param>
        /// <param name="fadeDistance"></param>
        public void setSSAOParam(float radius, float minLimit, float maxLimit, float shadowScale, int sampleCount, float contrast, Color color,SSAOALGORITHM algorithm,SSAOBLURTYPE blurType,int linearThresholdLevel, float fadeDistance)
        {
            if (IsInvalid == true)
            {
                return;
            }

            // The level picks one of six entries, and that entry is what native code receives as
            // linearThreshold: level 0 sends 40, level 3 sends 70, and levels outside 0 to 5 are
            // clamped first, so -1 sends 40 and 8 sends 80. Context keeps the raw level, so
            // restore maps it through the table again the same way.
            float[] table = { 40, 50, 60, 70, 75, 80 };

            // All eleven arguments are recorded, including both enums and the raw threshold level.
            context._setSSAOParam = true;
            context._ssaoParamRadius=radius;
            context._ssaoParamMinLimit=minLimit;
            context._ssaoParamMaxLimit=maxLimit;
            context._ssaoParamShadowScle=shadowScale;
            context._ssaoParamSampleCount=sampleCount;
            context._ssaoParamContrast=contrast;
            context._ssaoParamColor=color;
            context._ssaoAlgorithm=algorithm;
            context._ssaoBlurType = blurType;
            context._ssaoLinearThresholdLevel = linearThresholdLevel;
            context._ssaoFadeDistance=fadeDistance;
            // The color is rebuilt from its four components, and the two enums cross as their int
            // values.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetSSAOParam(this, radius, minLimit, maxLimit, shadowScale, sampleCount, contrast, new Color(color.r, color.g, color.b, color.a), (int)algorithm,(int)blurType, table[Clamp(linearThresholdLevel,0,table.Length-1)],fadeDistance));
        }

        /// <summary>
        /// SSSSSの有効設定
        /// </summary>
        /// <param name="flg"></param>
        public void enableSSSSS(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setSSSSS = true;
            context._SSSSS = flg;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewEnableSSSSS(this, flg));
        }

        /// <summary>
        /// SSSSSの調整
        /// </summary>
        /// <param name="radius"></param>
        /// <param name="sampleCount"></param>
        /// <param name="apply"></param>
        public void setSSSSSParam(float radius, int sampleCount, float apply)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setSSSSSParam = true;
            context._SSSSSParamRadius=radius;
            context._SSSSSParamSampleCount=sampleCount;
            context._SSSSSParamApply = apply;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetSSSSSParam(this, radius, sampleCount, apply));
        }

        /// <summary>
        /// ゲームビューの描画設定をクリア
        /// </summary>
        public void clearSettings()
        {
            if (IsInvalid == true)
            {
                return;
            }
            // Only the native side is called; context keeps its recorded values, so getCameraProj,
            // getViewportSize and a later save still report the settings sent before the clear.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewClearSettings(this));
        }

        /// <summary>
        /// x,yからピックを行う(事前にaddPickupFrameされている必要がある)
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="wpos"></param>
        /// <returns></returns>
        public ushort pickup(float x,float y,ref SharpZalvabexMath.Vector3 wpos)
        {
            // `tmp` exists because a ref parameter such as wpos cannot be used inside a lambda;
            // the result is copied out after the call.
            SharpZalvabexMath.Vector3 tmp;

            if (IsInvalid == true)
            {
                // For an invalid view this value is returned and wpos keeps whatever the caller
                // passed in.
                return 0xffff;
            }
            tmp = new SharpZalvabexMath.Vector3();

            ushort r = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewPickup(this, x, y, out tmp));
            wpos = tmp;
            return r;
        }
        /// <summary>
        /// x,yからピックを複数試みる
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="idlist"></param>
        /// <param name="wposlist"></param>
        /// <param name="depthlist"></param>
        /// <returns></returns>
        unsafe public int pickupDetail(float x, float y, ushort[] idlist, SharpZalvabexMath.Vector3[] wposlist, float[] depthlist)
        {
            if (IsInvalid == true)
            {
                return 0;
            }
            System.IntPtr _id = System.IntPtr.Zero;
            System.IntPtr _wpos = System.IntPtr.Zero;
            System.IntPtr _depth = System.IntPtr.Zero;
            // The three pointers are captured by the lambda and written through its out arguments,
            // so they hold the native results once it returns.
            int n = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewPickupDetail(this, x, y, out _id, out _wpos, out _depth));
            if (n == 0)
            {
                return 0;
            }

            // The pointers refer to native arrays of n entries each, read right away and not freed
            // here.
            ushort* idp = (ushort*)_id;
            SharpZalvabexMath.Vector3* wposp = (SharpZalvabexMath.Vector3*)_wpos;
            float* depthp = (float*)_depth;
            // Each output array is filled only when its length is at least n; a shorter array is
            // left untouched while n is still returned. With n = 3 and an idlist of length 2,
            // idlist keeps its old contents, while positions and depths are still copied if those
            // arrays hold 3 or more.
            for (int i = 0; i < n; ++i)
            {
                if (idlist.Length >= n)
                {
                    idlist[i] = idp[i];
                }
                if (wposlist.Length >= n)
                {
                    wposlist[i] = wposp[i];
                }
                if (depthlist.Length >= n)
                {
                    depthlist[i] = depthp[i];
                }
            }
            return n;
        }

        /// <summary>
        /// 地形の法線を取得
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="nrm"></param>
        public void getTerrainNormal(float x, float y, ref SharpZalvabexMath.Vector3 nrm)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // An invalid view leaves nrm unchanged; otherwise it is overwritten with the native
            // result.
            nrm = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetTerrainNormal(this, x, y));
        }
        /// <summary>
        /// 矩形範囲のピックを行う(descが端にあるものは検出されない)
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        /// <param name="idlist"></param>
        /// <param name="ignoreTerrain"></param>
        /// <param name="ignoreManipulator"></param>
        public void pickupRect(float left,float top,float right,float bottom,List<ushort> idlist,bool ignoreTerrain,bool ignoreManipulator)
        {
            if (IsInvalid == true)
            {
                return;
            }

            // The list is emptied before the native call, so a zero result leaves it empty; an
            // invalid view returns before this and leaves the list as it was.
            idlist.Clear();
            // The native side is told the buffer's capacity is 64 IDs.
            ushort [] tmplist = new ushort[64];
            
            int n = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewPickupRect(this, left, top, right, bottom, tmplist, tmplist.Length, ignoreTerrain, ignoreManipulator));

            // The first n entries of the temporary buffer are copied in order into the caller's
            // list.
            for (int i = 0; i < n; ++i)
            {
                idlist.Add(tmplist[i]);
            }
        }
        /// <summary>
        /// ピック用IDのハイライト表示を設定
        /// </summary>
        /// <param name="id"></param>
        public void addHilightPickupID(ushort id)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewAddHilightPickupID(this, id));
        }
        /// <summary>
        /// ハイライトが設定されているIDを入手
        /// </summary>
        /// <returns></returns>
        public ushort[] getHilightPicupIDs()
        {
            if (IsInvalid == true)
            {
                return null;
            }
            // Two native calls: the count sizes the array, then the IDs are copied into it. Both
            // an invalid view and a zero count give null rather than an empty array, so callers
            // must check for null.
            int num = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetHilightPickupIDCount(this));
            if (num == 0)
            {
                return null;
            }
            ushort[] ret = new ushort[num];
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewGetHilightPickupIDs(this, ret, num));
            return ret;
        }
        /// <summary>
        /// ハイライトをクリアする
        /// </summary>
        public void clearHilightPickupID()
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewClearHilightPickupID(this));
        }
        /// <summary>
        /// ホバー表示を設定
        /// </summary>
        /// <param name="id"></param>
        public void addHoverHilightPickupID(ushort id)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewAddHoverHilightPickupID(this, id));
        }
        /// <summary>
        /// ホバー表示クリア
        /// </summary>
        public void clearHoverHilightPickupID()
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewClearHoverHilightPickupID(this));
        }
        /// <summary>
        /// リフレクションマップ設定
        /// </summary>
        /// <param name="tex"></param>
        public void setReflectionMap(Texture tex)
        {
            // Delegates with an interpolation time of 0.
            setReflectionMap(tex, 0);
        }

        public void setSkyBoxMaterial(System.Guid mtl)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // The managed GUID is recorded; conversion to the native byte form happens only when
            // sending.
            context._setSkyBoxMaterial = true;
            context._skyBoxMaterial = mtl;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetSkyBoxMaterial(this, SharpZalvabexBase.GUID.ManagedGuidToNativeGuid(mtl)));
        }

        /// <summary>
        /// LUTマップ設定
        /// </summary>
        /// <param name="id"></param>
        public void setLutMap(System.Guid id)
        {
            // Delegates with an interpolation time of 0, which is also the time restore uses.
            setLutMap(id, 0);
        }

        /// <summary>
        /// リフレクションマップ設定
        /// </summary>
        /// <param name="tex"></param>
        /// <param name="interpolateTime"></param>
        public void setReflectionMap(Texture tex, float interpolateTime)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // The Texture object itself is recorded, so a replay sends whatever native pointer it
            // holds at that moment; a null texture sends IntPtr.Zero. restore calls the
            // one-argument overload, so the interpolation time given here is not kept.
            context._setReflectionMap = true;
            context._reflectionMap = tex;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetReflectionMap(this, tex != null ? tex._native : System.IntPtr.Zero, interpolateTime));
        }
        /// <summary>
        /// LUTマップ設定
        /// </summary>
        /// <param name="id"></param>
        /// <param name="interpolateTime"></param>
        public void setLutMap(System.Guid id,float interpolateTime)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // Only the GUID is recorded; the interpolation time is not, so restore sends 0.
            context._setLutMap = true;
            context._lutMap = id;

            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetLutMap(this, SharpZalvabexBase.GUID.ManagedGuidToNativeGuid(id),interpolateTime));
        }

        /// <summary>
        /// カラーグレーディング設定
        /// </summary>
        /// <param name="enabled"></param>
        /// <param name="temperature"></param>
        /// <param name="tint"></param>
        /// <param name="postExposure"></param>
        /// <param name="contrast"></param>
        /// <param name="colorFilter"></param>
        /// <param name="hueShift"></param>
        /// <param name="saturation"></param>
        /// <param name="splitShadows"></param>
        /// <param name="splitHighlights"></param>
        /// <param name="splitBalance"></param>
        /// <param name="mixerRed"></param>
        /// <param name="mixerGreen"></param>
        /// <param name="mixerBlue"></param>
        /// <param name="shadows"></param>
        /// <param name="midtones"></param>
        /// <param name="highlights"></param>
        /// <param name="shadowsStart"></param>
        /// <param name="shadowsEnd"></param>
        /// <param name="highlightsStart"></param>
        /// <param name="highlightsEnd"></param>
        public void setColorGrading(bool enabled, float temperature, float tint, float postExposure, float contrast, Color colorFilter, float hueShift, float saturation, Color splitShadows, Color splitHighlights, float splitBalance, SharpZalvabexMath.Vector3 mixerRed, SharpZalvabexMath.Vector3 mixerGreen, SharpZalvabexMath.Vector3 mixerBlue, SharpZalvabexMath.Vector3 shadows, SharpZalvabexMath.Vector3 midtones, SharpZalvabexMath.Vector3 highlights, float shadowsStart, float shadowsEnd, float highlightsStart, float highlightsEnd)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // Every argument is stored, so restore can call this method again with the same
            // complete set.
            context._setColorGrading = true;
            context._cgEnabled = enabled;
            context._cgTemperature = temperature;
            context._cgTint = tint;
            context._cgPostExposure = postExposure;
            context._cgContrast = contrast;
            context._cgColorFilter = colorFilter;
            context._cgHueShift = hueShift;
            context._cgSaturation = saturation;
            context._cgSplitShadows = splitShadows;
            context._cgSplitHighlights = splitHighlights;
            context._cgSplitBalance = splitBalance;
            context._cgMixerRed = mixerRed;
            context._cgMixerGreen = mixerGreen;
            context._cgMixerBlue = mixerBlue;
            context._cgShadows = shadows;
            context._cgMidtones = midtones;
            context._cgHighlights = highlights;
            context._cgShadowsStart = shadowsStart;
            context._cgShadowsEnd = shadowsEnd;
            context._cgHighlightsStart = highlightsStart;
            context._cgHighlightsEnd = highlightsEnd;

            // Colors lose their alpha on the way: only r, g and b of colorFilter, splitShadows and
            // splitHighlights are sent. Vectors go as x, y, z in the order the import lists them.
            SharpZalvabex.Common.callPInvoke(()=>
                zalvabexGfxGameViewSetColorGrading(this,
            enabled,
            temperature,
            tint,
            postExposure,
            contrast,
            colorFilter.r, colorFilter.g, colorFilter.b,
            hueShift,
            saturation,
            splitShadows.r, splitShadows.g, splitShadows.b,
            splitHighlights.r, splitHighlights.g, splitHighlights.b,
            splitBalance,
            mixerRed.x, mixerRed.y, mixerRed.z,
            mixerGreen.x, mixerGreen.y, mixerGreen.z,
            mixerBlue.x, mixerBlue.y, mixerBlue.z,
            shadows.x, shadows.y, shadows.z,
            midtones.x, midtones.y, midtones.z,
            highlights.x, highlights.y, highlights.z,
             shadowsStart,
             shadowsEnd,
             highlightsStart,
             highlightsEnd));
        }
        /// <summary>
        /// 雲影を使用する
        /// </summary>
        /// <param name="enable"></param>
        public void setUseCloudShadow(bool enable)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setUseCloudShadow = true;
            context._useCloudShadow = enable;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetUseCloudShadow(this, enable));
        }
        /// <summary>
        /// 雲影テクスチャを設定
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="tex"></param>
        public void setCloudShadowTexture(int slot, Texture tex)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // slot indexes two-element arrays, so only 0 and 1 are accepted; any other value
            // throws IndexOutOfRangeException before native code is called. A null texture is
            // recorded and sent as IntPtr.Zero.
            context._setCloudShadowTextures[slot] = true;
            context._cloudShadowTextures[slot] = tex;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetCloudShadowTexture(this, slot, tex != null ? tex._native : System.IntPtr.Zero));
        }
        /// <summary>
        /// 雲影のスクロール速度設定(雲影0枚目)
        /// </summary>
        /// <param name="velocity"></param>
        public void setCloudShadowVelocity0(float velocity)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // The per-layer cloud shadow velocity, scale, intensity, color and direction setters
            // are not recorded in context, so save and restore leave them as last sent.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetCloudShadowVelocity0(this, velocity));
        }
        /// <summary>
        /// 雲影のスクロール速度設定(雲影1枚目)
        /// </summary>
        /// <param name="velocity"></param>
        public void setCloudShadowVelocity1(float velocity)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetCloudShadowVelocity1(this, velocity));
        }
        /// <summary>
        /// 雲影の拡大率設定(雲影0枚目)
        /// </summary>
        /// <param name="scale"></param>
        public void setCloudShadowScale0(float scale)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetCloudShadowScale0(this, scale));
        }
        /// <summary>
        /// 雲影の拡大率設定(雲影1枚目)
        /// </summary>
        /// <param name="scale"></param>
        public void setCloudShadowScale1(float scale)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetCloudShadowScale1(this, scale));
        }
        /// <summary>
        /// 雲影の濃さ設定(雲影0枚目)
        /// </summary>
        /// <param name="intensity"></param>
        public void setCloudShadowIntensity0(float intensity)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetCloudShadowIntensity0(this, intensity));
        }
        /// <summary>
        /// 雲影の濃さ設定(雲影1枚目)
        /// </summary>
        /// <param name="intensity"></param>
        public void setCloudShadowIntensity1(float intensity)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetCloudShadowIntensity1(this, intensity));
        }
        /// <summary>
        /// 雲影の色設定(0枚目)
        /// </summary>
        /// <param name="color"></param>
        public void setCloudShadowColor0(Color color)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetCloudShadowColor0(this, color));
        }
        /// <summary>
        /// 雲影の色設定(1枚目)
        /// </summary>
        /// <param name="color"></param>
        public void setCloudShadowColor1(Color color)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetCloudShadowColor1(this, color));
        }
        /// <summary>
        /// 雲影の回転角度を設定(0枚目)
        /// </summary>
        /// <param name="direction"></param>
        public void setCloudShadowDirection0(float direction)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetCloudShadowDirection0(this, direction));
        }
        /// <summary>
        /// 雲影の回転角度を設定(1枚目)
        /// </summary>
        /// <param name="direction"></param>
        public void setCloudShadowDirection1(float direction)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetCloudShadowDirection1(this, direction));
        }
        /// <summary>
        /// トランスフォームギズモをオブジェクト表示でなく2D表示で行う
        /// </summary>
        public void use2DGizmo()
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewUse2DGizmo(this));
        }

        /// <summary>
        /// ビネット有効設定
        /// </summary>
        /// <param name="flg"></param>
        public void enableVignette(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setEnableVignette = true;
            context._enableVignette = flg;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewEnableVignette(this, flg));
        }

        /// <summary>
        /// ビネットの調整
        /// </summary>
        /// <param name="value"></param>
        public void setVignette(float value)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setVignette = true;
            // Stored in the field named _vignatte, which restore reads back.
            context._vignatte = value;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetVignette(this, value));
        }
        /// <summary>
        /// IBL輝度を設定する
        /// </summary>
        /// <param name="value"></param>
        public void setIBLIntensity(float value)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setIBLIntensity = true;
            context._IBLIntensity=value;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetIBLIntensity(this, value));
        }
        /// <summary>
        /// 反射輝度を設定する
        /// </summary>
        /// <param name="value"></param>
        public void setReflectionIntensity(float value)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setReflectionIntensity = true;
            context._reflectionIntensity=value;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetReflectionIntensity(this, value));
        }
        public void setBillboardLightModulation(float value)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // Recorded in context, but settings.copy leaves these two fields out and restore does
            // not replay them.
            context._setBillboardLightModulation = true;
            context._billboardLightModulation = value;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetBillboardLightModulation(this, value));
        }


        /// <summary>
        /// 距離フェードを有効にする
        /// </summary>
        /// <param name="flg"></param>
        public void setDistanceFadeEnable(bool flg)
        {
            if(IsInvalid == true)
            {
                return;
            }
            // Distance fade settings go straight to native code and are not recorded, so save and
            // restore do not cover them.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetDistanceFadeEnable(this, flg));
        }
        /// <summary>
        /// 距離フェードの開始距離を指定
        /// </summary>
        /// <param name="v"></param>
        public void setDistanceFadeStart(float v)
        {
            if(IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetDistanceFadeStart(this, v));
        }
        /// <summary>
        /// XZ平面に対するヒット判定
        /// </summary>
        /// <param name="u">スクリーンX</param>
        /// <param name="v">スクリーンY</param>
        /// <param name="yoffset">Y軸上のシフト位置(平面Y)</param>
        /// <param name="hitpos"></param>
        /// <returns></returns>
        public bool XZPlaneHitTest(float u, float v, float yoffset, out SharpZalvabexMath.Vector3 hitpos)
        {
            // The temporary plays the same role as in pickup, because the out parameter hitpos
            // cannot be used inside the lambda.
            SharpZalvabexMath.Vector3 tmp;
            if (IsInvalid == true)
            {
                // An out parameter must be assigned on every path, so an invalid view yields
                // Vector3.zero together with false.
                hitpos = SharpZalvabexMath.Vector3.zero;
                return false;
            }
            tmp = new SharpZalvabexMath.Vector3();
            bool r = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewXZPlaneHitTest(this, u, v, yoffset, out tmp));
            hitpos = tmp;
            return r;
        }

        /// <summary>
        /// 物理世界を追加する
        /// </summary>
        public void addPhysics()
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameVIewAddPhysics(this));
        }
        /// <summary>
        /// 追加した物理世界を取得
        /// </summary>
        /// <returns></returns>
        public PhysicsBase getPhysics()
        {
            if (IsInvalid == true)
            {
                return null;
            }
            // Each call builds a new PhysicsBase around the native pointer, even when that pointer
            // is zero; a valid view never gets null here.
            return new PhysicsBase(SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetPhysics(this)));
        }
        /// <summary>
        /// マニピュレータを使用可能にする
        /// </summary>
        public void addManipulator()
        {
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewAddManipulator(this));
        }

        /// <summary>
        /// マニピュレータを取得する
        /// </summary>
        /// <returns></returns>
        public Manipulator getManipulator()
        {
            // A zero native pointer maps to null rather than to a wrapper.
            System.IntPtr r = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetManipulator(this));
            if (r == System.IntPtr.Zero)
            {
                return null;
            }

            return new Manipulator(r);
        }
        /// <summary>
        /// メインゲームビュー設定
        /// </summary>
        /// <param name="gv"></param>
        static public void setMainGameView(GameView gv)
        {
            // gv must not be null; a null argument throws NullReferenceException at the IsInvalid
            // check.
            if (gv.IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetMainGameView(gv));
        }
        /// <summary>
        /// メインゲームビューを取得
        /// </summary>
        /// <returns></returns>
        static public GameView getMainGameView()
        {
            // Returns a non-owning wrapper even when the pointer is zero, in which case every
            // guarded method is a no-op; getTaskGameView, by contrast, returns null for zero.
            // Disposing the result leaves the main view alive, and its context starts empty.
            return new GameView(SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetMainGameView()));
        }
        /// <summary>
        /// 加減値を初期化
        /// </summary>
        public void resetQualityAdjust()
        {
            if(IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewResetQualityAdjus(this));
        }

        /// <summary>
        /// 3Dギズモ描画設定
        /// </summary>
        /// <param name="flg"></param>
        public void set3DGizmoDrawEnabled(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSet3DGizmoDrawEnabled(this, flg));
        }
        /// <summary>
        /// モデルデバッグBound球表示
        /// </summary>
        /// <param name="flg"></param>
        public void setModelBoundSphereDrawType(ModelBoundSphereDrawType flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // The enum crosses as its int value.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetModelBoundSphereDrawType(this, (int)flg));
        }

        /// <summary>
        /// 選択表示設定
        /// </summary>
        /// <param name="flg"></param>
        public void setSelectionDrawEnabled(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetSelectionDrawEnabled(this, flg));
        }
        /// <summary>
        /// 物理シミュレーションのデバッグ表示設定
        /// </summary>
        /// <param name="flag"></param>
        public void setPhysicsDebugDrawEnabled(int flag)
        {
            if (IsInvalid == true)
            {
                return;
            }

            // The flag is passed through as a raw int.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetPhysicsDebugDrawEnabled(this, flag));
        }
        /// <summary>
        /// 物理シミュレーションの衝突点のデバッグ表示設定
        /// </summary>
        /// <param name="flg"></param>
        public void setPhysicsDebugDrawContactPoints(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetPhysicsDebugDrawContactPoints(this, flg));
        }
        /// <summary>
        /// 物理シミュレーションの拘束点のデバッグ表示設定
        /// </summary>
        /// <param name="flg"></param>
        public void setPhysicsDebugDrawConstraints(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetPhysicsDebugDrawConstraints(this, flg));
        }
        /// <summary>
        /// 物理シミュレーションの有効設定
        /// </summary>
        /// <param name="flag"></param>
        public void setPhysicsProcessEnabled(bool flag)
        {
            if (IsInvalid == true)
            {
                return;
            }

            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetPhysicsProcessEnabled(this, flag));
        }

        /// <summary>
        /// 追加された視錐台とのチェック
        /// </summary>
        /// <returns></returns>
        public bool viewVolumeCheck(float x, float y, float z, float radius)
        {
            if (IsInvalid == true)
            {
                return false;
            }
            // Returns false for an invalid view, the same answer as a failed check.
            return SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewViewVolumeCheck(this, x, y, z, radius));
        }

        /// <summary>
        /// サブゲームビュー追加
        /// </summary>
        /// <param name="sub"></param>
        public void addSubGameView(GameView sub)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // With no trigger given, the sub view draws always.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewAddSubGameView(this, sub, (int)SubGameViewDrawTrigger.Always));
        }
        /// <summary>
        /// Explicit-trigger overload; the one-argument form passes Always.
        /// </summary>
        public void addSubGameView(GameView sub,SubGameViewDrawTrigger type)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // The trigger enum crosses as its int value.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewAddSubGameView(this, sub, (int)type));
        }

        /// <summary>
        /// サブゲームビューとして使用することを設定
        /// </summary>
        /// <param name="flg"></param>
        public void enableAsSubGameView(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewEnableAsSubGameView(this, flg));
        }
        /// <summary>
        /// サブゲームビューオブジェクトを探す。指定のオブジェクトが見つかった場合は、登録を解除しその後Dispose()してしまう。
        /// </summary>
        /// <param name="sub"></param>
        public void removeSubGameView(GameView sub, bool removeForce)
        {
            // Nothing happens when either view is invalid; sub must not be null, or the IsInvalid
            // check throws.
            if (IsInvalid == true || sub.IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewRemoveSubGameView(this, sub));
            // With removeForce true the sub wrapper is disposed after unregistering. If that
            // wrapper owns its native view, disposal deletes it, and later native calls through
            // sub throw ObjectDisposedException from the SafeHandle marshaller.
            if (removeForce == true)
            {
                sub.Dispose();
            }
        }
        public void removeSubGameView(GameView sub)
        {

            // The one-argument overload always disposes sub after removing it.
            removeSubGameView(sub, true);
        }

        /// <summary>
        /// レンダリングの開始前に設定したキャプチャカラーテクスチャを取得(キャプチャされていない場合はnull)
        /// </summary>
        /// <returns></returns>
        public Texture getCaptureColorTexture()
        {
            if (IsInvalid == true)
            {
                return null;
            }
            // Each call wraps the pointer in a new Texture; zero maps to null.
            System.IntPtr r = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetCaptureColorTexture(this));
            if (r == System.IntPtr.Zero)
            {
                return null;
            }
            return new Texture(r);
        }
        /// <summary>
        /// レンダリングの開始前に設定したキャプチャデプステクスチャを取得(キャプチャされていない場合はnull)
        /// </summary>
        /// <returns></returns>
        public Texture getCaptureDepthTexture()
        {
            if (IsInvalid == true)
            {
                return null;
            }
            System.IntPtr r = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetCaptureDepthTexture(this));
            if (r == System.IntPtr.Zero)
            {
                return null;
            }
            return new Texture(r);
        }

        /// <summary>
        /// 描画直前の環境を複製する
        /// </summary>
        /// <param name="src"></param>
        public void copyBaseRenderingEnviroment(GameView src)
        {
            // Both views must be valid; otherwise nothing is copied.
            if (IsInvalid == true || src.IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewCopyBaseRenderingEnviroment(this, src));
        }
        /// <summary>
        /// Not recorded in context; the flag goes straight to native code.
        /// </summary>
        public void baseImageCapture(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewBaseImageCapture(this, flg));
        }

        /// <summary>
        /// 動的レンダリング解像度を有効化
        /// </summary>
        /// <param name="flg"></param>
        public void enableDynamicResolution(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // Not recorded in context, so save and restore do not cover it.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewEnableDynamicResolution(this, flg));
        }

        /// <summary>
        /// シャドウマップのスケールを設定
        /// </summary>
        /// <param name="s"></param>
        public void setShadowMapScale(float s)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setShadowMapScale = true;
            context._shadowMapScale = s;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetShadowMapScale(this, s));
        }
        public void setSpotShadowMaxCount(int n)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setSpotShadowMaxCount = true;
            context._spotShadowMaxCount = n;
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetSpotShadowMaxCount(this, n));
        }
        public void setPointShadowMaxCount(int n)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setPointShadowMaxCount = true;
            context._pointShadowMaxCount = n;
            SharpZalvabex.Common.callPInvoke(() => zalvabexGfxGameViewSetPointShadowMaxCount(this, n));
        }
        public void addDrawHook(GameViewDrawHook d)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // A null hook, or one without a native object, is ignored, as in removeDrawHook.
            if (d == null || d._native == System.IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewAddDrawHook(this, d._native));
        }
        public void removeDrawHook(GameViewDrawHook d)
        {
            if (IsInvalid == true)
            {
                return;
            }
            if (d == null || d._native == System.IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewRemoveDrawHook(this, d._native));
        }
        public void clearDrawHook()
        {
            if (IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewClearDrawHook(this));
        }

        /// <summary>
        /// ディファードレンダリングを使用するか
        /// </summary>
        /// <param name="flg"></param>
        public void usetDeferredLighting(bool flg)
        {
            if (IsInvalid == true)
            {
                return;
            }
            context._setUsetDeferredLighting = true;
            context._usetDeferredLighting=flg;
            // Recorded, and the last step restore replays.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewUseDeferredLighting(this, flg));
        }
        public void ignoreSuspendChecker()
        {
            // Only affects draw on this instance; the checker still applies to other views, and
            // isDrawSuspending still reports the shared state.
            m_ignoreSuspendChecker = true;
        }
        /// <summary>
        /// 隠れ表示する際の半透明色を設定(WIP)
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <param name="a"></param>
        public void setHiddenStencilColor(float r, float g, float b, float a)
        {
            if (IsInvalid == true)
            {
                return;
            }
            // The four floats are packed into a Color; nothing is recorded in context.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetHiddenStencilColor(this, new Color(r, g, b, a)));
        }

        /// <summary>
        /// 描画コマンドを追加
        /// </summary>
        /// <param name="ev"></param>
        /// <param name="icb"></param>
        public void addDrawCommand(DrawEvent ev,InternalCommandBufferHandle icb)
        {
            if(IsInvalid == true)
            {
                return;
            }
            // After the call hands the native command buffer to this view, icb's pointer is
            // zeroed, so icb no longer refers to that buffer and a second addDrawCommand with it
            // sends zero. On an invalid view the early return leaves icb untouched.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewAddDrawCommand(this, (int)ev,icb._obj));
            icb._obj = System.IntPtr.Zero;
        }

        /// <summary>
        /// 最後に計測したパフォーマンス情報を取得
        /// </summary>
        /// <param name="type">計測対象種別</param>
        /// <returns></returns>
        public float getBlockElapsed(SharpZalvabexBase.PerformancePeriodType type)
        {
            // Returns 0 for an invalid view; the period type crosses as an int.
            if (IsInvalid == true)
            {
                return 0;
            }

            return SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetBlockElapsed(this, (int)type));
        }
        /// <summary>
        /// 最後に行った物理フレーム取得回数
        /// </summary>
        /// <returns></returns>
        public int getFixedUpdateStepCount()
        {
            if(IsInvalid == true)
            {
                return 0;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetFixedUpdateStepCount(this));
        }

        public static GameView getTaskGameView()
        {
            // Non-owning wrapper; returns null when the engine reports no task view.
            System.IntPtr result= SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexBaseTaskGetGameView());
            if (result == System.IntPtr.Zero)
            {
                return null;
            }
            return new GameView(result);
        }

        public static void setSpriteBatchToTaskGameView(SpriteBatch s)
        {
            // Works from the raw pointer and does nothing when there is no task view. s must not
            // be null, since getNativePointer is called on it inside the lambda.
            System.IntPtr gv = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexBaseTaskGetGameView());
            if (gv != System.IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(()=>
            {
                // The temporary wrapper is built inside the PInvoke lambda and disposed right
                // after the call. A wrapper made with the IntPtr constructor does not own the
                // view, so disposing it leaves the task view alive.
                GameView _gv = new SharpZalvabexGfx.GameView(gv);
                zalvabexGfxGameViewSetSpriteBatch(_gv, s.getNativePointer());
                _gv.Dispose();
            });
            }
        }

        public static void setMaximumResolution(int w, int h)
        {
        }

        /// <summary>
        /// 非同期コマンド実行を行う。preDraw,postDrawの呼び出し直前でスレッドを呼び出さなくなる。(負荷分散のため)
        /// </summary>
        /// <returns></returns>
        public static void useAsyncCommandExec()
        {
            // Engine-wide call that takes no view.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewUseAsyncCommandExec());
        }

        /// <summary>
        /// 徐々に後頭ゲームを起動させる際にポストエフェクト処理でエラーを起こさせないための回避。必要に応じてtrueにして起動が安定したらfalseにする
        /// </summary>
        /// <param name="flg"></param>
        public static void globalEnablePostFX(bool flg)
        {
            // Engine-wide call that takes no view.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewGlobalEnablePostFX(flg));
        }
        /// <summary>
        /// 最後に描画したゲームビューのピック用テクスチャを返す(事前にsetCaptureFrameされている必要あり
        /// </summary>
        /// <returns></returns>
        public static Texture getPickupIDTexture()
        {
            // Each call returns a new Texture wrapper around the pointer, or null for zero.
            System.IntPtr result = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetPickupIDTexture());
            if (result == System.IntPtr.Zero)
            {
                return null;
            }
            return new Texture(result);
        }

        /// <summary>
        /// 最後に描画したゲームビューの深度テクスチャを返す
        /// </summary>
        /// <returns></returns>
        public static Texture getBaseDepthTexture()
        {
            System.IntPtr result = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetBaseDepthTexture());
            if (result == System.IntPtr.Zero)
            {
                return null;
            }
            return new Texture(result);
        }

        /// <summary>
        /// パフォーマンスメーター表示モード
        /// </summary>
        /// <param name="mode"></param>
        public static void setPerformanceMeterDrawMode(int mode)
        {
        }

        /// <summary>
        /// 描画を停止するかのチェックを設定する。nullを設定すれば解除。
        /// </summary>
        /// <param name="body"></param>
        public static void setDrawSuspendChecker(GameViewDrawSuspendChecker body)
        {
            // Replaces the shared checker for all views; null removes it, after which draw
            // consults no checker.
            s_checker = body;
        }
        /// <summary>
        /// チェッカーが登録されて、描画がスキップされるか
        /// </summary>
        /// <returns></returns>
        public static bool isDrawSuspending()
        {
            // True only when a checker is registered and its drawEnable returns false;
            // m_ignoreSuspendChecker plays no part here.
            if (s_checker == null)
            {
                return false;
            }
            return s_checker.drawEnable() == false;
        }

        /// <summary>
        /// 起動画面にメッセージを表示する
        /// </summary>
        /// <param name="text"></param>
        public static void bootProgressMessage(string text)
        {
            // The text is converted to bytes by StringConv.convert before crossing.
            SharpZalvabex.Common.callPInvoke(()=>
                zalvabexGfxGameViewBootProgressMessage(SharpZalvabexBase.StringConv.convert(text)));
        }
        public static void windowsMessageEvent(System.IntPtr hWnd, uint message, ulong wparam, long lparam)
        {
            SharpZalvabex.Common.callPInvoke(()=>
                zalvabexGfxGameViewWindowMessageEvent(hWnd, message, wparam, lparam));
        }

        public static int getCurrentGameView3DScreenWidth()
        {
            return SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetCurrentGameView3DScreenWidth());
        }
        public static int getCurrentGameView3DScreenHeight()
        {
            return SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxGameViewGetCurrentGameView3DScreenHeight());
        }

        /// <summary>
        /// シングルスレッドモードのときに、ゲーム内処理を待つのに使用する。
        /// </summary>
        public static void waitPreviousDrawingFinished()
        {
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewWaitPreviousDrawingFinished());
        }

        /// <summary>
        /// 描画を有効化/無効化する
        /// </summary>
        /// <param name="flg"></param>
        public static void enableDraw(bool flg)
        {
            // Affects draw and postDraw of every view at once; preDraw does not check it, so it
            // still calls into native code while drawing is disabled.
            s_drawEnable = flg;
        }

        /// <summary>
        /// 処理量制御を有効にする
        /// </summary>
        /// <param name="flg"></param>
        public static void enableLimitFPS(bool flg)
        {
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewEnableLimitFPS(flg));
        }
        /// <summary>
        /// 処理量制御の秒間フレーム数を設定する
        /// </summary>
        /// <param name="fps"></param>
        public static void setMaximumFPS(int fps)
        {
            // Engine-wide; enableLimitFPS turns the limit on or off separately.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetMaximumFPS(fps));
        }

        /// <summary>
        /// 物理更新のフレーム単位での最大呼び出し回数を設定
        /// </summary>
        /// <param name="count"></param>
        public static void setMaximumPhysicsUpdateCount(int count)
        {
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewSetMaximumPhysicsUpdatCount(count));
        }
        
        public void save()
        {
            // Copies the recorded settings; a second save before restore overwrites the first
            // snapshot. Texture and SpriteBatch references are shared with context, not
            // duplicated.
            contextSaved.copy(context);
            _saved = true;
        }

        /// <summary>
        /// 一つ前のセーブ時点で有効になっていた描画設定を有効化する
        /// </summary>
        /// <returns></returns>
        public void restore()
        {
            // Without a prior save this returns at once.
            if (_saved == false)
            {
                return;
            }
            // Recorded settings are replayed through their public setters, which write context
            // again and, for an invalid view, return without sending. The sprite batch goes first,
            // then camera, lighting, viewport, display, post effects, maps, color grading, cloud
            // shadows, fog, SSAO, SSSSS, shadow limits, vignette, intensities and deferred
            // lighting.
            if(contextSaved._setSpriteBatch == true)
            {
                setSpriteBatch(contextSaved._spriteBatch);
                contextSaved._setSpriteBatch=false;
            }
            if(contextSaved._setCamera == true)
            {
                setCamera(contextSaved._cameraProj , contextSaved._cameraView);
                contextSaved._setCamera=false;
            }
            if(contextSaved._setDLPosture == true)
            {
                setDirectionalLightPosture(contextSaved._directionalLightPosture);
                contextSaved._setDLPosture=false;
            }
            if(contextSaved._setDLColor == true)
            {
                setDirectionalLightColor(contextSaved._directionalLightColor);
                contextSaved._setDLColor=false;
            }
            if(contextSaved._setDLShadowColor==true)
            {
                setDirectionalLightShadowColor(contextSaved._directionalLightShadowColor);
                contextSaved._setDLShadowColor = true;
            }
            if(contextSaved._setDLShadowVM  == true)
            {
                setDirectionalLightShadowVolumeMargin(contextSaved._directionalLightShadowVolumeMargin);
                contextSaved._setDLShadowVM=false;
            }
            if(contextSaved._setDLShadowBias == true)
            {
                setDirectionalLightShadowBias(contextSaved._directionalLightShadowBias);
                contextSaved._setDLShadowBias=false;
            }
            if(contextSaved._setDLShadowDistane == true)
            {
                setDirectionalLightShadowDistance(contextSaved._directionalLightShadowDistance);
                contextSaved._setDLShadowDistane=false;
            }
            if(contextSaved._setAmbientLight == true)
            {
                setAmbientLight(contextSaved._ambientLight);
                contextSaved._setAmbientLight=false;
            }
            if(contextSaved._setViewport == true)
            {
                setViewport(contextSaved._viewportX, contextSaved._viewportY, contextSaved._viewportWidth, contextSaved._viewportHeight);
                contextSaved._setViewport = false;
            }
            if(contextSaved._setViewportSize == true)
            {
                setViewportSize(contextSaved._viewportSizeWidth, contextSaved._viewportSizeHeight);
                contextSaved._setViewportSize = false;
            }
            if(contextSaved._setDisplayID == true)
            {
                setDisplayID(contextSaved._displayID );
                contextSaved._setDisplayID = false;
            }
            if(contextSaved._setBackGroundColor == true)
            {
                setBackGroundColor(contextSaved._backGroundColor);
                contextSaved._setBackGroundColor = false;
            }
            if(contextSaved._setBloom == true)
            {
                enableBloom(contextSaved._bloom);
                contextSaved._setBloom = false;
            }
            if(contextSaved._setBloomParam == true)
            {
                setBloomParam(contextSaved._bloomParamApply, contextSaved._bloomParamHilightThreshold);
                contextSaved._setBloomParam = false;
            }
            if(contextSaved._setAutoExposure == true)
            {
                enableAutoExposure(contextSaved._autoExposure);
                contextSaved._setAutoExposure = false;
            }
            if(contextSaved._setAutoExposureParam == true)
            {
                setAutoExposureParam(contextSaved._autoExposureParamTargetBrightness, contextSaved._autoExposureParamMinScale, contextSaved._autoExposureParamMaxScale);
                contextSaved._setAutoExposureParam=false;
            }
            if(contextSaved._setChromaticAbberation == true)
            {
                enableChromaticAbberation(contextSaved._chromaticAbberation);
                contextSaved._setChromaticAbberation = false;
            }
            if(contextSaved._setChromaticAbberationParam == true)
            {
                setChromaticAbberationParam(contextSaved._chromaticAbberationParmSize);
                contextSaved._setChromaticAbberationParam = false;
            }
            if(contextSaved._setDof == true)
            {
                enableDof(contextSaved._dof);
                contextSaved._setDof = false;
            }
            if(contextSaved._setDofParam == true)
            {
                setDofParam(contextSaved._dofParamSmoothStart, contextSaved._dofParamSmoothRange, contextSaved._dofParamRadius);
                contextSaved._setDofParam=false;
            }
            if(contextSaved._setFxaa == true)
            {
                enableFxaa(contextSaved._fxaa);
                contextSaved._setFxaa=false;
            }
            if(contextSaved._setReflectionMap == true)
            {
                // The one-argument overload is used, so the reflection map switches with
                // interpolation time 0.
                setReflectionMap(contextSaved._reflectionMap);
                contextSaved._setReflectionMap = false;
            }
            if(contextSaved._setSkyBoxMaterial == true)
            {
                setSkyBoxMaterial(contextSaved._skyBoxMaterial);
                contextSaved._setSkyBoxMaterial=false;
            }
            if(contextSaved._setLutMap == true)
            {
                // Likewise the LUT map is sent with interpolation time 0.
                setLutMap(contextSaved._lutMap);
                contextSaved._setLutMap = false;
            }
            if(contextSaved._setColorGrading == true)
            {
                setColorGrading(
                    contextSaved._cgEnabled,
                    contextSaved._cgTemperature,contextSaved._cgTint,
                    contextSaved._cgPostExposure,
                    contextSaved._cgContrast,
                    contextSaved._cgColorFilter,
                    contextSaved._cgHueShift,
                    contextSaved._cgSaturation,
                    contextSaved._cgSplitShadows,
                    contextSaved._cgSplitHighlights,
                    contextSaved._cgSplitBalance,
                    contextSaved._cgMixerRed,
                    contextSaved._cgMixerGreen,
                    contextSaved._cgMixerBlue,
                    contextSaved._cgShadows,
                    contextSaved._cgMidtones,
                    contextSaved._cgHighlights,
                    contextSaved._cgShadowsStart,
                    contextSaved._cgShadowsEnd,
                    contextSaved._cgHighlightsStart,
                    contextSaved._cgHighlightsEnd);
                contextSaved._setColorGrading=false;
            }
            if(contextSaved._setUseCloudShadow == true)
            {
                setUseCloudShadow(contextSaved._useCloudShadow);
                contextSaved._setUseCloudShadow = false;
            }
            // Two cloud shadow slots, matching the two-element arrays in settings.
            for(int i=0;i<2;++i)
            {
                if(contextSaved._setCloudShadowTextures[i] == true)
                {
                    setCloudShadowTexture(i, contextSaved._cloudShadowTextures[i]);
                    contextSaved._setCloudShadowTextures[i]=false;
                }
            }

            if(contextSaved._setFogColor == true)
            {
                setFogColor(contextSaved._fogColor);
                contextSaved._setFogColor=false;
            }
            if(contextSaved._setFogParam == true)
            {
                setFogParam(contextSaved._fogParamStart, contextSaved._fogParamDepthDensity, contextSaved._fogParamHeightFallOff);
                contextSaved._setFogParam=false;
            }
            if(contextSaved._setSSAOParam == true)
            {
                // The raw threshold level is passed back, so setSSAOParam maps it through the same
                // table again.
                setSSAOParam(
                    contextSaved._ssaoParamRadius,
                    contextSaved._ssaoParamMinLimit,
                    contextSaved._ssaoParamMaxLimit,
                    contextSaved._ssaoParamShadowScle,
                    contextSaved._ssaoParamSampleCount,
                    contextSaved._ssaoParamContrast,
                    contextSaved._ssaoParamColor,
                    contextSaved._ssaoAlgorithm,
                    contextSaved._ssaoBlurType,
                    contextSaved._ssaoLinearThresholdLevel,
                    contextSaved._ssaoFadeDistance);
                contextSaved._setSSAOParam=false;
            }
            if(contextSaved._setSSSSS == true)
            {
                enableSSSSS(contextSaved._SSSSS);
                contextSaved._setSSSSS=false;
            }
            if(contextSaved._setSSSSSParam == true)
            {
                setSSSSSParam(
                    contextSaved._SSSSSParamRadius,
                    contextSaved._SSSSSParamSampleCount,
                    contextSaved._SSSSSParamApply);
                contextSaved._setSSSSSParam=false;
            }
            if(contextSaved._setShadowMapScale == true)
            {
                setShadowMapScale(contextSaved._shadowMapScale);
                contextSaved._setShadowMapScale=false;
            }
            if(contextSaved._setSpotShadowMaxCount == true)
            {
                setSpotShadowMaxCount(contextSaved._spotShadowMaxCount);
                contextSaved._setSpotShadowMaxCount=false;
            }
            if(contextSaved._setPointShadowMaxCount == true)
            {
                setPointShadowMaxCount(contextSaved._pointShadowMaxCount);
                contextSaved._setPointShadowMaxCount=false;
            }
            if(contextSaved._setEnableVignette == true)
            {
                enableVignette(contextSaved._enableVignette);
                contextSaved._setEnableVignette=false;
            }
            if(contextSaved._setVignette == true)
            {
                setVignette(contextSaved._vignatte);
                contextSaved._setVignette=false;
            }
            if(contextSaved._setIBLIntensity == true)
            {
                setIBLIntensity(contextSaved._IBLIntensity);
                contextSaved._setIBLIntensity=false;
            }
            if(contextSaved._setReflectionIntensity == true)
            {
                setReflectionIntensity(contextSaved._reflectionIntensity);
                contextSaved._setReflectionIntensity=false;
            }
            if(contextSaved._setUsetDeferredLighting == true)
            {
                usetDeferredLighting(contextSaved._usetDeferredLighting);
                contextSaved._setUsetDeferredLighting=false;
            }

            // Clearing the marker means a second restore without a new save does nothing.
            _saved = false;
        }
        /// <summary>
        /// アイコン描画機能を使用する
        /// </summary>
        /// <param name="enable"></param>
        public void enableIconDrawer(bool enable)
        {
            if(IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewEnableIconDrawer(this, enable));
        }
       
        /// <summary>
        /// ミニメータ表示
        /// </summary>
        /// <param name="flg"></param>
        public void showMiniMeter(bool flg)
        {
            if(IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewShowMiniMeter(this, flg));
        }
       
        /// <summary>
        /// デバッグヒント表示
        /// </summary>
        /// <param name="flg"></param>
        public void showDevelopHint(bool flg)
        {
            if(IsInvalid == true)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxGameViewShowDevelopHint(this, flg));
        }
        /// <summary>
        /// 設定しているプロジェクション行列を取得
        /// </summary>
        /// <returns></returns>
        public SharpZalvabexMath.Matrix4 getCameraProj()
        {
            // Identity until setCamera runs on this wrapper. The answer comes from context alone,
            // so a wrapper obtained from getMainGameView reports identity even when the engine
            // view has a camera, and clearSettings does not reset it.
            if (context._setCamera == false)
            {
                return SharpZalvabexMath.Matrix4.identity();
            }
            return context._cameraProj;
        }
        /// <summary>
        /// 設定しているビュー行列を取得
        /// </summary>
        /// <returns></returns>
        public SharpZalvabexMath.Matrix4 getCameraView()
        {
            // Same rule as getCameraProj, applied to the view matrix.
            if (context._setCamera == false)
            {
                return SharpZalvabexMath.Matrix4.identity();
            }
            return context._cameraView;
        }

        /// <summary>
        /// Holds the three per-call actions preDraw passes; callback uses its `type` argument as
        /// the index into this array.
        /// </summary>
        class CallBackList
        {
            public System.Action<float>[] param = new System.Action<float>[3];
        }

        /// <summary>
        /// Plain record of sent settings: each _set flag is false until the matching setter runs,
        /// and its value fields are only read by restore once the flag is true. Field initializers
        /// give starting values for a few entries.
        /// </summary>
        private class settings
        {
            public bool _setSpriteBatch;
            public SpriteBatch _spriteBatch;
            public bool _setCamera;
            public SharpZalvabexMath.Matrix4 _cameraProj;
            public SharpZalvabexMath.Matrix4 _cameraView;
            public bool _setDLPosture;
            public SharpZalvabexMath.Matrix4 _directionalLightPosture;
            public bool _setDLColor;
            public Color _directionalLightColor;
            public bool _setDLShadowColor;
            public Color _directionalLightShadowColor;
            public bool _setDLShadowVM;
            public float _directionalLightShadowVolumeMargin;
            public bool _setDLShadowBias;
            public float _directionalLightShadowBias;
            public bool _setDLShadowDistane;
            public float _directionalLightShadowDistance;
            public bool _setCascadeStep;
            public float _cascadeStep1;
            public float _cascadeStep2;
            public float _cascadeStep3;
            public bool _setCascadeCount;
            /// <summary>
            /// Starts at 4, the value this record holds before setCascadeCount runs.
            /// </summary>
            public int _cascadeCount=4;
            public bool _setEnableCascadeViusalize;
            public bool _enableCascadeVisualize;
            public bool _setAmbientLight;
            public Color _ambientLight;
            public bool _setViewport;
            public int _viewportX;
            public int _viewportY;
            public int _viewportWidth;
            public int _viewportHeight;
            public bool _setViewportSize;
            public int _viewportSizeWidth;
            public int _viewportSizeHeight;
            public bool _setDisplayID;
            public uint _displayID;
            public bool _setBackGroundColor;
            public Color _backGroundColor;
            public bool _setBloom;
            public bool _bloom;
            public bool _setBloomParam;
            public float _bloomParamApply;
            public float _bloomParamHilightThreshold;
            public bool _setAutoExposure;
            public bool _autoExposure;
            public bool _setAutoExposureParam;
            public float _autoExposureParamTargetBrightness;
            public float _autoExposureParamMinScale;
            public float _autoExposureParamMaxScale;
            public bool _setChromaticAbberation;
            public bool _chromaticAbberation;
            public bool _setChromaticAbberationParam;
            public float _chromaticAbberationParmSize;
            public bool _setDof;
            public bool _dof;
            public bool _setDofParam;
            public float _dofParamSmoothStart;
            public float _dofParamSmoothRange;
            public float _dofParamRadius;
            public bool _setFxaa;
            public bool _fxaa;
            public bool _setReflectionMap;
            public Texture _reflectionMap;
            public bool _setSkyBoxMaterial;
            public System.Guid _skyBoxMaterial;
            public bool _setLutMap;
            public System.Guid _lutMap;
            public bool _setColorGrading;
            public bool _cgEnabled;
            public float _cgTemperature;
            public float _cgTint;
            public float _cgPostExposure;
            public float _cgContrast;
            /// <summary>
            /// Color-grading starting values: white color filter, mid-grey split colors, a mixer
            /// with 100 on each matching channel, unit shadows, midtones and highlights, and ranges
            /// of 0 to 0.3 for shadows and 0.55 to 1 for highlights. restore sends them only when
            /// _setColorGrading is true, and by then setColorGrading has replaced them all.
            /// </summary>
            public Color _cgColorFilter = new Color(1f, 1f, 1f, 1f);
            public float _cgHueShift;
            public float _cgSaturation;
            public Color _cgSplitShadows = new Color(0.5f, 0.5f, 0.5f, 1f);
            public Color _cgSplitHighlights = new Color(0.5f, 0.5f, 0.5f, 1f);
            public float _cgSplitBalance;
            public SharpZalvabexMath.Vector3 _cgMixerRed = new SharpZalvabexMath.Vector3(100, 0, 0);
            public SharpZalvabexMath.Vector3 _cgMixerGreen = new SharpZalvabexMath.Vector3(0, 100, 0);
            public SharpZalvabexMath.Vector3 _cgMixerBlue = new SharpZalvabexMath.Vector3(0, 0, 100);
            public SharpZalvabexMath.Vector3 _cgShadows = new SharpZalvabexMath.Vector3(1, 1, 1);
            public SharpZalvabexMath.Vector3 _cgMidtones = new SharpZalvabexMath.Vector3(1, 1, 1);
            public SharpZalvabexMath.Vector3 _cgHighlights = new SharpZalvabexMath.Vector3(1, 1, 1);
            public float _cgShadowsStart;
            public float _cgShadowsEnd=0.3f;
            public float _cgHighlightsStart=0.55f;
            public float _cgHighlightsEnd=1.0f;
            public bool _setUseCloudShadow;
            public bool _useCloudShadow;
            /// <summary>
            /// One flag and one texture per cloud shadow slot, indexed 0 and 1 by
            /// setCloudShadowTexture.
            /// </summary>
            public bool[] _setCloudShadowTextures = new bool[2];
            public SharpZalvabexGfx.Texture[] _cloudShadowTextures = new Texture[2];
            public bool _setFogColor;
            public Color _fogColor;
            public bool _setFogParam;
            public float _fogParamStart;
            public float _fogParamDepthDensity;
            public float _fogParamHeightFallOff;
            public bool _setSSAOParam;
            public float _ssaoParamRadius;
            public float _ssaoParamMinLimit;
            public float _ssaoParamMaxLimit;
            public float _ssaoParamShadowScle;
            public int _ssaoParamSampleCount;
            public float _ssaoParamContrast;
            public Color _ssaoParamColor;
            public SSAOALGORITHM _ssaoAlgorithm;
            public SSAOBLURTYPE _ssaoBlurType;
            public int _ssaoLinearThresholdLevel;
            public float _ssaoFadeDistance;
            public bool _setSSSSS;
            public bool _SSSSS;
            public bool _setSSSSSParam;
            public float _SSSSSParamRadius;
            public int _SSSSSParamSampleCount;
            public float _SSSSSParamApply;
            public bool _setShadowMapScale;
            public float _shadowMapScale;
            public bool _setSpotShadowMaxCount;
            public int _spotShadowMaxCount;
            public bool _setPointShadowMaxCount;
            public int _pointShadowMaxCount;
            public bool _setEnableVignette;
            public bool _enableVignette;
            public bool _setVignette;
            public float _vignatte;
            public bool _setIBLIntensity;
            public float _IBLIntensity;
            public bool _setBillboardLightModulation;
            public float _billboardLightModulation;
            public bool _setReflectionIntensity;
            public float _reflectionIntensity;
            public bool _setUsetDeferredLighting;
            public bool _usetDeferredLighting;
            public bool _setSharpen;
            public bool _sharpen;
            public bool _setSharpenParam;
            public float _sharpenParamStrength;
            public float _sharpenParamDistance;

            /// <summary>
            /// Copies field by field. Texture and SpriteBatch references are shared, while the two
            /// cloud shadow arrays are cloned so later changes to context's arrays do not reach the
            /// copy. The cascade flags, the billboard pair and the sharpen fields are not copied
            /// and keep their existing values in this record.
            /// </summary>
            public void copy(settings o)
            {
                _setSpriteBatch = o._setSpriteBatch;
                _spriteBatch = o._spriteBatch;
                _setCamera = o._setCamera;
                _cameraProj = o._cameraProj;
                _cameraView = o._cameraView;
                _setDLPosture = o._setDLPosture;
                _directionalLightPosture = o._directionalLightPosture;
                _setDLColor = o._setDLColor;
                _directionalLightColor = o._directionalLightColor;
                _setDLShadowColor = o._setDLShadowColor;
                _directionalLightShadowColor = o._directionalLightShadowColor;
                _setDLShadowVM = o._setDLShadowVM;
                _directionalLightShadowVolumeMargin = o._directionalLightShadowVolumeMargin;
                _setDLShadowBias = o._setDLShadowBias;
                _directionalLightShadowBias = o._directionalLightShadowBias;
                _setDLShadowDistane = o._setDLShadowDistane;
                _directionalLightShadowDistance = o._directionalLightShadowDistance;
                _cascadeStep1 = o._cascadeStep1;
                _cascadeStep2 = o._cascadeStep2;
                _cascadeStep3 = o._cascadeStep3;
                _cascadeCount = o._cascadeCount;
                _enableCascadeVisualize = o._enableCascadeVisualize;
                _setAmbientLight = o._setAmbientLight;
                _ambientLight = o._ambientLight;
                _setViewport = o._setViewport;
                _viewportX = o._viewportX;
                _viewportY = o._viewportY;
                _viewportWidth = o._viewportWidth;
                _viewportHeight = o._viewportHeight;
                _setViewportSize = o._setViewportSize;
                _viewportSizeWidth = o._viewportSizeWidth;
                _viewportSizeHeight = o._viewportSizeHeight;
                _setDisplayID = o._setDisplayID;
                _displayID = o._displayID;
                _setBackGroundColor = o._setBackGroundColor;
                _backGroundColor = o._backGroundColor;
                _setBloom = o._setBloom;
                _bloom = o._bloom;
                _setBloomParam = o._setBloomParam;
                _bloomParamApply = o._bloomParamApply;
                _bloomParamHilightThreshold = o._bloomParamHilightThreshold;
                _setAutoExposure = o._setAutoExposure;
                _autoExposure = o._autoExposure;
                _setAutoExposureParam = o._setAutoExposureParam;
                _autoExposureParamTargetBrightness = o._autoExposureParamTargetBrightness;
                _autoExposureParamMinScale = o._autoExposureParamMinScale;
                _autoExposureParamMaxScale = o._autoExposureParamMaxScale;
                _setChromaticAbberation = o._setChromaticAbberation;
                _chromaticAbberation = o._chromaticAbberation;
                _setChromaticAbberationParam = o._setChromaticAbberationParam;
                _chromaticAbberationParmSize = o._chromaticAbberationParmSize;
                _setDof = o._setDof;
                _dof = o._dof;
                _setDofParam = o._setDofParam;
                _dofParamSmoothStart = o._dofParamSmoothStart;
                _dofParamSmoothRange = o._dofParamSmoothRange;
                _dofParamRadius = o._dofParamRadius;
                _setFxaa = o._setFxaa;
                _fxaa = o._fxaa;
                _setReflectionMap = o._setReflectionMap;
                _reflectionMap = o._reflectionMap;
                _setSkyBoxMaterial = o._setSkyBoxMaterial;
                _skyBoxMaterial = o._skyBoxMaterial;
                _setLutMap = o._setLutMap;
                _lutMap = o._lutMap;
                _setColorGrading = o._setColorGrading;
                _cgEnabled = o._cgEnabled;
                _cgTemperature = o._cgTemperature;
                _cgTint = o._cgTint;
                _cgPostExposure = o._cgPostExposure;
                _cgContrast = o._cgContrast;
                _cgColorFilter = o._cgColorFilter;
                _cgHueShift = o._cgHueShift;
                _cgSaturation = o._cgSaturation;
                _cgSplitShadows = o._cgSplitShadows;
                _cgSplitHighlights = o._cgSplitHighlights;
                _cgSplitBalance = o._cgSplitBalance;
                _cgMixerRed = o._cgMixerRed;
                _cgMixerGreen = o._cgMixerGreen;
                _cgMixerBlue = o._cgMixerBlue;
                _cgShadows = o._cgShadows;
                _cgMidtones = o._cgMidtones;
                _cgHighlights = o._cgHighlights;
                _cgShadowsStart = o._cgShadowsStart;
                _cgShadowsEnd = o._cgShadowsEnd;
                _cgHighlightsStart = o._cgHighlightsStart;
                _cgHighlightsEnd = o._cgHighlightsEnd;
                _setUseCloudShadow = o._setUseCloudShadow;
                _useCloudShadow = o._useCloudShadow;
                // Clone gives a new array with the same elements; the Texture entries themselves
                // are still shared.
                _setCloudShadowTextures = (bool[])o._setCloudShadowTextures.Clone();
                _cloudShadowTextures = (Texture[])o._cloudShadowTextures.Clone();
                _setFogColor = o._setFogColor;
                _fogColor = o._fogColor;
                _setFogParam = o._setFogParam;
                _fogParamStart = o._fogParamStart;
                _fogParamDepthDensity = o._fogParamDepthDensity;
                _fogParamHeightFallOff = o._fogParamHeightFallOff;
                _setSSAOParam = o._setSSAOParam;
                _ssaoParamRadius = o._ssaoParamRadius;
                _ssaoParamMinLimit = o._ssaoParamMinLimit;
                _ssaoParamMaxLimit = o._ssaoParamMaxLimit;
                _ssaoParamShadowScle = o._ssaoParamShadowScle;
                _ssaoParamSampleCount = o._ssaoParamSampleCount;
                _ssaoParamContrast = o._ssaoParamContrast;
                _ssaoParamColor = o._ssaoParamColor;
                _ssaoAlgorithm = o._ssaoAlgorithm;
                _ssaoBlurType = o._ssaoBlurType;
                _ssaoLinearThresholdLevel = o._ssaoLinearThresholdLevel;
                _ssaoFadeDistance = o._ssaoFadeDistance;
                _setSSSSS = o._setSSSSS;
                _SSSSS = o._SSSSS;
                _setSSSSSParam = o._setSSSSSParam;
                _SSSSSParamRadius = o._SSSSSParamRadius;
                _SSSSSParamSampleCount = o._SSSSSParamSampleCount;
                _SSSSSParamApply = o._SSSSSParamApply;
                _setShadowMapScale = o._setShadowMapScale;
                _shadowMapScale = o._shadowMapScale;
                _setSpotShadowMaxCount = o._setSpotShadowMaxCount;
                _spotShadowMaxCount = o._spotShadowMaxCount;
                _setPointShadowMaxCount = o._setPointShadowMaxCount;
                _pointShadowMaxCount = o._pointShadowMaxCount;
                _setEnableVignette = o._setEnableVignette;
                _enableVignette = o._enableVignette;
                _setVignette = o._setVignette;
                _vignatte = o._vignatte;
                _setIBLIntensity = o._setIBLIntensity;
                _IBLIntensity = o._IBLIntensity;
                _setReflectionIntensity = o._setReflectionIntensity;
                _reflectionIntensity = o._reflectionIntensity;
                _setUsetDeferredLighting = o._setUsetDeferredLighting;
                _usetDeferredLighting = o._usetDeferredLighting;
            }
        }
    };
}
