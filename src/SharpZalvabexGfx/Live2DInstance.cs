/*
 * Wraps one native Live2D model instance from zalvabexCore.dll. It passes motion, expression,
 * blink, breath and lip controls to that instance, mostly inside SharpZalvabex.Common.callPInvoke,
 * and renders the model into a temporary offscreen framebuffer that can be shown through a
 * SpriteBatch. A constructor creates the native instance and copies settings from the resource.
 * Initialize or LoadModel must run next, because ModelReady caches the canvas sizes and the canvas
 * queries return zero until _isModelReady is set. The framebuffer size is canvas pixel size times
 * canvas scale times draw-area scale, and it is rebuilt when any of these or the sRGB flag
 * changes. Dispose releases the framebuffer and drops the native reference.
 */
using SharpZalvabexBase;
using SharpZalvabexMath;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Mellero.Common.Resource;

namespace SharpZalvabexGfx
{
    /// <summary>
    /// Most members return early when _obj is zero, so an instance whose creation was skipped
    /// (runtime disabled, non-positive canvas scale or null resource) quietly does nothing.
    /// </summary>
    public class Live2DInstance : IDisposable
    {
        //画面上のパラメータのコールバック
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ParameterListCallback(IntPtr idPtr, IntPtr namePtr, float min, float max, float def);

        //画面で使われているファイル名
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void StringCallback(IntPtr str);

        /// <summary>
        /// Native instance handle; IntPtr.Zero means there is no instance, either before creation
        /// or after Dispose.
        /// </summary>
        private IntPtr _obj = IntPtr.Zero;
        /// <summary>
        /// Canvas size in model units, cached by ModelReady; draw2 and setDrawContext build their
        /// orthographic bounds from it.
        /// </summary>
        private float _canvasWidth = 1.0f;
        private float _canvasHeight = 1.0f;
        /// <summary>
        /// Multiplies the canvas pixel size when the framebuffer is sized, and is also sent to the
        /// native instance.
        /// </summary>
        private float _canvasScale = 1.0f;
        /// <summary>
        /// Native canvas pixel size rounded up, cached by ModelReady; the framebuffer sizing and
        /// both Clamp methods use it.
        /// </summary>
        private int _canvasPixelWidth;
        private int _canvasPixelHeight;
        /// <summary>
        /// Draw-area scales stretch both the framebuffer size and the orthographic bounds around
        /// the canvas centre, so the drawn region grows without distorting the model.
        /// </summary>
        private float _drawAreaScaleW = 1.0f;
        private float _drawAreaScaleH = 1.0f;
        private int _alphaMode = 0;
        /// <summary>
        /// Maps between motion aliases and base names and supplies per-motion loop flags for
        /// PlayMotion and GetMotionNames.
        /// </summary>
        private Mellero.Common.Resource.Live2D.MotionInfo _motionInfo;
        /// <summary>
        /// Entries are sent to the native instance in Initialize, after LoadAll.
        /// </summary>
        private Mellero.Common.Resource.Live2D.BreathInfo _breathInfo;

        private bool _isSRGB;
        /// <summary>
        /// Width and height are tracked so CreateFrameBuffer(width, height) can keep a buffer of
        /// unchanged size; both are zero when no buffer exists.
        /// </summary>
        private Framebuffer _frameBuffer;
        private int _frameBufferWidth;
        private int _frameBufferHeight;
        /// <summary>
        /// GetCanvasSize and GetCanvasPixelSize return zeros until this is set; the Clamp methods
        /// return false until then.
        /// </summary>
        private bool _isModelReady;
        private bool _disposed = false;
        /// <summary>
        /// Transparent black by default; only draw2 and the parameterless setDrawContext use it.
        /// </summary>
        private Color _clearColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Base motion names captured once at creation; PlayMotion accepts only these names and
        /// otherwise falls back to the first entry.
        /// </summary>
        private List<string> _baseMotionList = new List<string>();

        /// <summary>
        /// The path is passed as the byte array produced by StringConv.convert.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        public static extern IntPtr zalvabexGfxLive2DInstanceCreate(
            byte[] path
            );

        /// <summary>
        /// Called from Dispose without the callPInvoke wrapper, so the finalizer path reaches it
        /// too.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        public static extern IntPtr zalvabexGfxLive2DInstanceRemoveRef(
            IntPtr ptr);

        /// <summary>
        /// CharSet.Unicode marshals dllPath as a UTF-16 string, unlike the byte-array strings used
        /// by the other imports.
        /// </summary>
        [DllImport("zalvabexCore.dll", CharSet = CharSet.Unicode)]
        private static extern void zalvabexGfxLive2DInitialize(
            string dllPath);

        /// <summary>
        /// Static, so it needs no instance; it only forwards the given path to the native Live2D
        /// initializer.
        /// </summary>
        public static void InitializeRuntime(string dllPath)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DInitialize(dllPath);
            });
        }

        [DllImport("zalvabexCore.dll")]
        public static extern void zalvabexGfxLive2DInstanceLoadModel(
            IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        public static extern void zalvabexGfxLive2DInstanceLoadAll(
            IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        public static extern void zalvabexGfxLive2DInstanceSetCanvasScale(
            IntPtr ptr,
            float scale);

        /// <summary>
        /// PlayMotion passes its fade arguments unchanged; their defaults there are -1.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxLive2DInstancePlayMotionWithFade(
            IntPtr ptr,
            byte[] name,
            bool force,
            bool isLoop,
            float fadeInSeconds,
            float fadeOutSeconds);

        [DllImport("zalvabexCore.dll")]
        private static extern int zalvabexGfxLive2DInstanceGetMotionCycleCount(
            IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        public static extern void zalvabexGfxLive2DInstanceUpdate(
            IntPtr ptr,
            float deltaTime);

        /// <summary>
        /// The clear flag is an int, and draw converts its bool to 1 or 0; the viewport is split
        /// into x, y, width and height.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        public static extern void zalvabexGfxLive2DInstanceDraw(
            IntPtr ptr,
            IntPtr cb,
            Matrix4 proj,
            IntPtr fb,
            int vpx,
            int vpy,
            int vpw,
            int vph,
            int clear,
            Color clearColor);

        /// <summary>
        /// Takes the same projection, target, viewport and clear data as Draw, but no command
        /// buffer.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        public static extern void zalvabexGfxLive2DInstanceSetDrawContext(
            IntPtr ptr,
            Matrix4 proj,
            IntPtr fb,
            int vpx,
            int vpy,
            int vpw,
            int vph,
            int clear,
            Color clearColor);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxLive2DInstanceSetExpression(
            IntPtr ptr,
            byte[] name);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxLive2DInstanceSetExpressionWithFade(
            IntPtr ptr,
            byte[] name,
            float fadeInSeconds,
            float fadeOutSeconds);

        [DllImport("zalvabexCore.dll")]
        public static extern void zalvabexGfxLive2DInstanceSetLipRatio(
            IntPtr ptr,
            float ratio);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxLive2DInstanceSetBlinkRate(
            IntPtr ptr,
            float rate);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxLive2DInstanceSetBlinkInterval(
            IntPtr ptr,
            float interval);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxLive2DInstanceClearBreathParameters(
            IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxLive2DInstanceAddBreathParameter(
            IntPtr ptr,
            byte[] id,
            float center,
            float amplitude,
            float frequency);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxLive2DInstanceApplyBreathParameters(
            IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxLive2DInstanceSetModelGUID(
            IntPtr ptr,
            byte[] guidBytes);

        [DllImport("zalvabexCore.dll")]
        public static extern void zalvabexGfxLive2DGetUsedFileNames(
            IntPtr ptr,
            StringCallback cb);

        /// <summary>
        /// Returns an array of count string pointers, which GetStringArrayFromPtr reads.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        public static extern void zalvabexGfxLive2DGetUsedFileNames_2(IntPtr ptr, out IntPtr strings, out int count);

        [DllImport("zalvabexCore.dll")]
        public static extern void zalvabexGfxLive2DGetMotionNames(
            IntPtr ptr,
            StringCallback cb);

        [DllImport("zalvabexCore.dll")]
        public static extern void zalvabexGfxLive2DGetExpressionNames(
            IntPtr ptr,
            StringCallback cb);

        [DllImport("zalvabexCore.dll")]
        public static extern void zalvabexGfxLive2DGetCanvasSize(
            IntPtr ptr,
            out float width,
            out float height);

        /// <summary>
        /// Pixel sizes come back as floats; ModelReady rounds them up to whole pixels.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        public static extern void zalvabexGfxLive2DGetCanvasPixelSize(
            IntPtr ptr,
            out float width,
            out float height);

        [DllImport("zalvabexCore.dll")]
        private static extern bool zalvabexGfxLive2DIsSettingValid(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern bool zalvabexGfxLive2DIsModelValid(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern bool zalvabexGfxLive2DIsReady(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxLive2DGetParameters(
            IntPtr ptr,
            ParameterListCallback cb);

        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexGfxLive2DGetCommandBufferMakerPtr(
            IntPtr ptr);

        /// <summary>
        /// Without a resource, motion info, breath info and draw-area scales keep their defaults,
        /// so PlayMotion does no alias lookup and Initialize applies no breath entries.
        /// </summary>
        public Live2DInstance(string path, float canvasScale = 1.0f, bool isSRGB = false)
        {
            CreateInstance(path, canvasScale, isSRGB);
        }

        /// <summary>
        /// A null resource returns before CreateInstance, leaving _obj zero. The GUID is sent only
        /// when it is not Guid.Empty and creation produced an instance.
        /// </summary>
        public Live2DInstance(Live2D resource, bool isSRGB = false)
        {
            if (resource == null)
                return;

            resource.RegisterTextures();
            SetResourceParameters(resource);
            CreateInstance(resource.path, resource.CanvasScale, isSRGB);

            if (resource.guId != Guid.Empty && _obj != IntPtr.Zero)
            {
                SetModelGUID(resource.guId);
            }
        }

        /// <summary>
        /// Same as the resource constructor, except the native instance is created from the given
        /// path instead of resource.path.
        /// </summary>
        public Live2DInstance(string path, Live2D resource, bool isSRGB = false)
        {
            if (resource == null)
                return;

            resource.RegisterTextures();
            SetResourceParameters(resource);
            CreateInstance(path, resource.CanvasScale, isSRGB);

            if (resource.guId != Guid.Empty && _obj != IntPtr.Zero)
            {
                SetModelGUID(resource.guId);
            }
        }

        public IntPtr getNativePtr()
        {
            return _obj;
        }

        /// <summary>
        /// Does not check _obj, so a zero handle is passed to native code as is.
        /// </summary>
        public IntPtr getNativeCommandBufferMaker()
        {
            return zalvabexGfxLive2DGetCommandBufferMakerPtr(_obj);
        }

        private void SetResourceParameters(Live2D resource)
        {
            if (resource == null)
                return;

            _motionInfo = resource.GetMotionInfo();
            _breathInfo = resource.GetBreathInfo();
            _drawAreaScaleW = resource.DrawAreaScaleW;
            _drawAreaScaleH = resource.DrawAreaScaleH;
            _alphaMode = resource.AlphaMode;
        }

        /// <summary>
        /// True only when canvas scale and both draw-area scales are positive, which are the same
        /// conditions that give the framebuffer a positive size.
        /// </summary>
        private bool HasDrawArea()
        {
            if (_canvasScale <= 0 || _drawAreaScaleW <= 0 || _drawAreaScaleH <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// Returns before touching any field when Live2D is disabled or canvasScale is not
        /// positive; _obj then stays zero and _baseMotionList stays empty.
        /// </summary>
        private void CreateInstance(string path, float canvasScale = 1.0f, bool isSRGB = false)
        {
            if (!Live2D.IsEnabled())
                return;

            if (canvasScale <= 0)
                return;

            _canvasScale = canvasScale;
            _isSRGB = isSRGB;

            _obj = SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxLive2DInstanceCreate(StringConv.convert(path));
            });

            if (_obj != IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexGfxLive2DInstanceSetCanvasScale(_obj, _canvasScale);
                });
            }

            // Runs even when native creation returned zero; GetMotionBaseNames then yields an
            // empty list, so PlayMotion does nothing.
            _baseMotionList = GetMotionBaseNames();
        }

        public void SetMotionInfo(Live2D.MotionInfo motionInfo)
        {
            _motionInfo = motionInfo;
        }

        /// <summary>
        /// Loads the model and marks it ready, but unlike Initialize it applies no breath entries
        /// and creates no framebuffer. draw2 therefore does nothing until SetCanvasScale,
        /// SetDrawAreaScale or SetSRGB creates one.
        /// </summary>
        public void LoadModel()
        {
            if (_obj == IntPtr.Zero)
                return;

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DInstanceLoadModel(_obj);
            });

            ModelReady();
        }

        /// <summary>
        /// Order matters: LoadAll must come before the breath entries are applied, and ModelReady
        /// must come before CreateFrameBuffer, whose size comes from the pixel sizes that
        /// ModelReady caches.
        /// </summary>
        public void Initialize()
        {
            if (_obj == IntPtr.Zero)
                return;

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DInstanceLoadAll(_obj);
            });

            if (_breathInfo != null)
            {
                SetBreathParameters(_breathInfo.GetEntries());
            }

            ModelReady();
            CreateFrameBuffer();
        }

        private void ModelReady()
        {
            // The flag is set first because GetCanvasSize and GetCanvasPixelSize return zeros
            // while it is false.
            _isModelReady = true;
            var canvasSize = GetCanvasSize();
            _canvasWidth = canvasSize.x;
            _canvasHeight = canvasSize.y;

            canvasSize = GetCanvasPixelSize();
            // Rounding up keeps fractional pixels inside the buffer; for example, 1024.3 becomes
            // 1025.
            _canvasPixelWidth = (int)Math.Ceiling(canvasSize.x);
            _canvasPixelHeight = (int)Math.Ceiling(canvasSize.y);
        }

        /// <summary>
        /// These three status queries return false when no native instance exists.
        /// </summary>
        public bool IsSettingValid()
        {
            if (_obj == IntPtr.Zero)
                return false;

            bool result = false;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                result = zalvabexGfxLive2DIsSettingValid(_obj);
            });

            return result;
        }

        public bool IsModelValid()
        {
            if (_obj == IntPtr.Zero)
                return false;

            bool result = false;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                result = zalvabexGfxLive2DIsModelValid(_obj);
            });

            return result;
        }

        public bool IsReady()
        {
            if (_obj == IntPtr.Zero)
                return false;

            bool result = false;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                result = zalvabexGfxLive2DIsReady(_obj);
            });

            return result;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Live2DInstance()
        {
            Dispose(false);
        }

        /// <summary>
        /// Guarded by _disposed, so repeated calls do nothing. The framebuffer is released only on
        /// explicit Dispose, while the native reference is released on both the Dispose and the
        /// finalizer paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;

            if (disposing)
            {
                DisposeFrameBuffer();
            }

            if (_obj != IntPtr.Zero)
            {
                zalvabexGfxLive2DInstanceRemoveRef(_obj);
                _obj = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Non-positive sizes release any current buffer. An identical size keeps the current one,
        /// which is why SetSRGB disposes first to force a new format. Otherwise a temporary buffer
        /// of the requested size replaces the old one.
        /// </summary>
        private void CreateFrameBuffer(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                DisposeFrameBuffer();
                return;
            }

            if (width == _frameBufferWidth && height == _frameBufferHeight)
                return;

            DisposeFrameBuffer();

            // The colour format follows _isSRGB; the second format argument is passed as kINVALID.
            var format = _isSRGB ? TEXTUREFFORMAT.kSRGBA8 : TEXTUREFFORMAT.kRGBA;
            _frameBuffer = Framebuffer.getTemporaryFramebuffer(format, TEXTUREFFORMAT.kINVALID, width, height);
            _frameBufferWidth = width;
            _frameBufferHeight = height;
        }

        /// <summary>
        /// Example: pixel size 1000x800, canvas scale 0.5 and draw area 1.2x1.0 give ceil(600)=600
        /// by ceil(400)=400. Before ModelReady the pixel sizes are 0, so no buffer is made.
        /// </summary>
        private void CreateFrameBuffer()
        {
            var width = (int)Math.Ceiling(_canvasPixelWidth * _canvasScale * _drawAreaScaleW);
            var height = (int)Math.Ceiling(_canvasPixelHeight * _canvasScale * _drawAreaScaleH);

            if (width <= 0 || height <= 0)
            {
                DisposeFrameBuffer();
                return;
            }

            CreateFrameBuffer(width, height);
        }

        private void DisposeFrameBuffer()
        {
            if (_frameBuffer != null)
            {
                Framebuffer.releaseTemporaryFramebuffer(_frameBuffer);
                _frameBuffer = null;
                // The size is reset so that a later request for the old size is not skipped as
                // unchanged.
                _frameBufferWidth = 0;
                _frameBufferHeight = 0;
            }
        }

        /// <summary>
        /// Uses the draw-area-scaled pixel size without canvas scale and picks the smaller axis
        /// ratio so the whole area fits. Example: a 1920x1080 target with a 2000x1000 scaled size
        /// gives min(0.96, 1.08) = 0.96. It returns 1 before ModelReady, when the size is zero.
        /// </summary>
        public float CalculateCanvasScaleToFit(int targetPixelWidth, int targetPixelHeight)
        {
            // We need the pixel size without current scale
            var canvasSize = GetScaledCanvasPixelSize();
            if (canvasSize.x <= 0 || canvasSize.y <= 0)
                return 1.0f;

            var scaleW = targetPixelWidth / canvasSize.x;
            var scaleH = targetPixelHeight / canvasSize.y;
            return Math.Min(scaleW, scaleH);
        }

        /// <summary>
        /// The scale is not validated: a non-positive value releases the framebuffer, and the
        /// native instance still receives it.
        /// </summary>
        public void SetCanvasScale(float scale)
        {
            _canvasScale = scale;
            CreateFrameBuffer();

            if (_obj != IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexGfxLive2DInstanceSetCanvasScale(_obj, _canvasScale);
                });
            }
        }

        /// <summary>
        /// Changes only local state: the framebuffer size and the projection used by draw2; the
        /// native instance is not told.
        /// </summary>
        public void SetDrawAreaScale(float scaleW, float scaleH)
        {
            _drawAreaScaleW = scaleW;
            _drawAreaScaleH = scaleH;
            CreateFrameBuffer();
        }

        public void SetSRGB(bool enable)
        {
            if (_isSRGB != enable)
            {
                _isSRGB = enable;
                // Disposing first is required, because CreateFrameBuffer keeps a buffer of the
                // same size and would otherwise keep the old format.
                DisposeFrameBuffer();
                CreateFrameBuffer();
            }
        }

        /// <summary>
        /// Resolves an alias to its base name first. A known base name may take its loop flag from
        /// motion info. An unknown name is replaced by the first base motion without looping, and
        /// nothing plays when the model reported no motions.
        /// </summary>
        public void PlayMotion(string name, bool force = false, bool isLoop = false, float fadeInSeconds = -1, float fadeOutSeconds = -1)
        {
            if (_obj == IntPtr.Zero)
                return;

            if (_motionInfo != null)
            {
                string name_ = _motionInfo.GetMotionNameByAlias(name);
                if (name_ != null)
                    name = name_;
            }

            if (_baseMotionList.Contains(name))
            {
                // A caller's isLoop of true always wins; motion info can only turn looping on.
                if (!isLoop && _motionInfo != null)
                    isLoop = _motionInfo.GetMotionLoop(name);
            }
            else
            {
                if (_baseMotionList.Count > 0)
                {
                    name = _baseMotionList[0];
                    isLoop = false;
                }
                else
                {
                    return;
                }
            }

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DInstancePlayMotionWithFade(_obj, StringConv.convert(name), force, isLoop, fadeInSeconds, fadeOutSeconds);
            });
        }

        /// <summary>
        /// Returns 0 when there is no native instance.
        /// </summary>
        public int GetMotionCycleCount()
        {
            if (_obj == IntPtr.Zero)
                return 0;

            int result = 0;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                result = zalvabexGfxLive2DInstanceGetMotionCycleCount(_obj);
            });
            return result;
        }

        /// <summary>
        /// The name is passed verbatim; no alias mapping applies to expressions.
        /// </summary>
        public void SetExpression(string name)
        {
            if (_obj == IntPtr.Zero)
                return;

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DInstanceSetExpression(_obj, StringConv.convert(name));
            });
        }

        public void SetExpression(string name, float fadeInSeconds, float fadeOutSeconds)
        {
            if (_obj == IntPtr.Zero)
                return;

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DInstanceSetExpressionWithFade(_obj, StringConv.convert(name), fadeInSeconds, fadeOutSeconds);
            });
        }

        public void SetLipRatio(float ratio)
        {
            if (_obj == IntPtr.Zero)
                return;

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DInstanceSetLipRatio(_obj, ratio);
            });
        }

        public void SetBlinkRate(float rate)
        {
            if (_obj == IntPtr.Zero)
                return;

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DInstanceSetBlinkRate(_obj, rate);
            });
        }

        public void SetBlinkInterval(float interval)
        {
            if (_obj == IntPtr.Zero)
                return;

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DInstanceSetBlinkInterval(_obj, interval);
            });
        }

        /// <summary>
        /// Clearing, adding each entry and applying all happen in one callPInvoke call. A null list
        /// still clears and applies, leaving no breath parameters.
        /// </summary>
        public void SetBreathParameters(List<Live2D.BreathEntry> entries)
        {
            if (_obj == IntPtr.Zero)
                return;

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DInstanceClearBreathParameters(_obj);
                if (entries != null)
                {
                    foreach (var entry in entries)
                    {
                        var idBytes = StringConv.convert(entry.Id);
                        zalvabexGfxLive2DInstanceAddBreathParameter(_obj, idBytes, entry.Center, entry.Amplitude, entry.Frequency);
                    }
                }
                zalvabexGfxLive2DInstanceApplyBreathParameters(_obj);
            });
        }

        public void SetModelGUID(Guid guid)
        {
            if (_obj == IntPtr.Zero)
                return;

            SharpZalvabex.Common.callPInvoke(() =>
            {
                // GUID.ManagedGuidToNativeGuid converts the managed Guid into the byte layout the
                // native call expects.
                zalvabexGfxLive2DInstanceSetModelGUID(_obj, GUID.ManagedGuidToNativeGuid(guid));
            });
        }

        /// <summary>
        /// Only stored; it takes effect at the next draw2 or parameterless setDrawContext.
        /// </summary>
        public void SetClearColor(float r, float g, float b, float a)
        {
            _clearColor = new Color(r, g, b, a);
        }

        public void SetClearColor(Color color)
        {
            SetClearColor(color.r, color.g, color.b, color.a);
        }

        /// <summary>
        /// Returns null while no framebuffer exists, for example before Initialize or after a
        /// non-positive scale; otherwise it returns attachment 0.
        /// </summary>
        public Texture GetTexture()
        {
            if (_frameBuffer == null)
                return null;
            return _frameBuffer.getTexture(0);
        }

        /// <summary>
        /// Returns (0, 0) while no framebuffer exists.
        /// </summary>
        public Vector2 GetTextureSize()
        {
            return new Vector2(_frameBufferWidth, _frameBufferHeight);
        }

        /// <summary>
        /// The default deltaTime is 0.
        /// </summary>
        public void update(float deltaTime = 0.0f)
        {
            if (_obj == IntPtr.Zero)
                return;

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DInstanceUpdate(_obj, deltaTime);
            });
        }

        /// <summary>
        /// The viewport must hold at least four entries, read as x, y, width and height; the
        /// framebuffer argument is dereferenced without a null check.
        /// </summary>
        public void draw(
            InternalCommandBuffer commandbuffer,
            Matrix4 projection,
            Framebuffer framebuffer,
            int[] viewport,
            bool clear,
            Color color)
        {
            if (_obj == IntPtr.Zero)
                return;

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DInstanceDraw(_obj, commandbuffer._obj, projection, framebuffer.mobj, viewport[0], viewport[1], viewport[2], viewport[3], clear ? 1 : 0, color);
            });
        }

        public void setDrawContext(
            Matrix4 projection,
            Framebuffer framebuffer,
            int[] viewport,
            bool clear,
            Color color)
        {
            if (_obj == IntPtr.Zero)
                return;

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DInstanceSetDrawContext(_obj, projection, framebuffer.mobj, viewport[0], viewport[1], viewport[2], viewport[3], clear ? 1 : 0, color);
            });
        }

        /// <summary>
        /// Records into a new command buffer bound to the instance's own framebuffer and runs it at
        /// once with execImmediate. The projection is centred on the canvas with top positive.
        /// Example: canvas 2x2 with draw area 1.5x1.0 gives left -1.5, right 1.5, top 1, bottom -1.
        /// </summary>
        public void draw2()
        {
            if (_frameBuffer == null)
                return;

            InternalCommandBuffer commandbuffer = new InternalCommandBuffer();
            commandbuffer.begin();
            commandbuffer.bindFramebuffer(_frameBuffer);
            int[] viewport = new int[] { 0, 0, _frameBufferWidth, _frameBufferHeight };

            var canvasLeft = (-_canvasWidth * _drawAreaScaleW) / 2.0f;
            var canvasRight = (_canvasWidth * _drawAreaScaleW) / 2.0f;
            var canvasTop = (_canvasHeight * _drawAreaScaleH) / 2.0f;
            var canvasBottom = (-_canvasHeight * _drawAreaScaleH) / 2.0f;

            draw(
                commandbuffer,
                Matrix4.ortho(canvasLeft, canvasRight, canvasTop, canvasBottom, -100.0f, 100.0f),
                _frameBuffer,
                viewport,
                true,
                _clearColor);

            commandbuffer.execImmediate();
        }

        /// <summary>
        /// Computes the same viewport and projection as draw2, but only hands them to the native
        /// instance; it records and runs nothing here.
        /// </summary>
        public void setDrawContext()
        {
            if (_frameBuffer == null)
                return;

            int[] viewport = new int[] { 0, 0, _frameBufferWidth, _frameBufferHeight };

            var canvasLeft = (-_canvasWidth * _drawAreaScaleW) / 2.0f;
            var canvasRight = (_canvasWidth * _drawAreaScaleW) / 2.0f;
            var canvasTop = (_canvasHeight * _drawAreaScaleH) / 2.0f;
            var canvasBottom = (-_canvasHeight * _drawAreaScaleH) / 2.0f;

            setDrawContext(
                Matrix4.ortho(canvasLeft, canvasRight, canvasTop, canvasBottom, -100.0f, 100.0f),
                _frameBuffer,
                viewport,
                true,
                _clearColor);
        }

        /// <summary>
        /// A null texture is skipped. The sprite uses the full texture at size w by h, positioned
        /// at x, y with no rotation.
        /// </summary>
        private void DrawImage(SpriteBatch batch, Texture tex, float x, float y, float w, float h, int zOrder, bool clip, Color color, Shader shd = null)
        {
            if (tex == null)
                return;

            batch.drawSprite(
                SpriteBatch.makeMatrix(
                        x, y, 0.0f,  // position
                        0.0f, 0.0f, // pivot
                        1.0f, 1.0f, // scale
                        0.0f, // angle
                        0.0f
                        ),
                tex,
                0.0f, 0.0f,  // src position
                w, h, // src size
                0.0f,
                0.0f,
                1.0f, 1.0f, // uv
                color.r, color.g, color.b, color.a,
                zOrder,
                shd,
                clip);
        }

        /// <summary>
        /// Renders into the framebuffer, then draws its texture at the origin at framebuffer size
        /// with a white tint.
        /// </summary>
        public void Draw(SpriteBatch batch, float scale = 1.0f)
        {
            draw2();
            DrawImage(batch, GetTexture(), 0, 0, _frameBufferWidth, _frameBufferHeight, 0, false, Color.White);
        }

        /// <summary>
        /// The drawn size is the framebuffer size times the per-axis scale; for example, a
        /// 512-pixel-wide buffer with scaleW 0.5 is drawn 256 wide.
        /// </summary>
        public void Draw(SpriteBatch batch, float x, float y, float scaleW, float scaleH)
        {
            draw2();
            var w = _frameBufferWidth * scaleW;
            var h = _frameBufferHeight * scaleH;
            DrawImage(batch, GetTexture(), x, y, w, h, 0, false, Color.White);
        }

        /// <summary>
        /// A zero pointer gives an empty string; otherwise the bytes up to the terminator are
        /// copied and decoded as UTF-8.
        /// </summary>
        public static string PtrToStringUtf8(IntPtr ptr)
{
    if (ptr == IntPtr.Zero) return string.Empty;
    int len = 0;
    while (Marshal.ReadByte(ptr, len) != 0) len++; // NUL終端まで
    var bytes = new byte[len];
    Marshal.Copy(ptr, bytes, 0, len);
    return Encoding.UTF8.GetString(bytes);
}
        /// <summary>
        /// Reads count pointer-sized slots at offsets i * IntPtr.Size; on a 64-bit process entry 2
        /// is at offset 16. A count of 0 gives an empty list.
        /// </summary>
        private List<string> GetStringArrayFromPtr(IntPtr ptr, int count)
        {
            List<string> results = new List<string>();

            for (int i = 0; i < count; i++)
            {
                IntPtr stringPtr = Marshal.ReadIntPtr(ptr, i * IntPtr.Size);
                string name = PtrToStringUtf8(stringPtr);
                results.Add(name);
            }

            return results;
        }

        /// <summary>
        /// Uses the array-returning import rather than the callback one; the list built inside the
        /// lambda replaces the empty default.
        /// </summary>
        public List<string> GetUsedFileNames()
        {
            List<string> results = new List<string>();

            if (_obj == IntPtr.Zero)
                return results;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DGetUsedFileNames_2(_obj, out IntPtr strings, out int count);
                results = GetStringArrayFromPtr(strings, count);
            });

            return results;
        }

        /// <summary>
        /// Names are gathered in the order the native callback reports them; without an instance
        /// the list is empty.
        /// </summary>
        public List<string> GetMotionBaseNames()
        {
            List<string> results = new List<string>();

            if (_obj == IntPtr.Zero)
                return results;

            StringCallback callback = (IntPtr strPtr) =>
            {
                var str = PtrToStringUtf8(strPtr);
                results.Add(str);
            };

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DGetMotionNames(_obj, callback);
            });
            return results;
        }

        /// <summary>
        /// Returns one entry per base name in the same order, each replaced by its alias when
        /// motion info has one.
        /// </summary>
        public List<string> GetMotionNames()
        {
            List<string> names = GetMotionBaseNames();

            if (_motionInfo == null)
                return names;

            List<string> aliasedNames = new List<string>(names.Count);
            foreach (var name in names)
            {
                string aliasName = _motionInfo.GetMotionAlias(name);
                if (aliasName != null)
                    aliasedNames.Add(aliasName);
                else
                    aliasedNames.Add(name);
            }

            return aliasedNames;
        }

        public List<string> GetExpressionNames()
        {
            List<string> results = new List<string>();

            if (_obj == IntPtr.Zero)
                return results;

            StringCallback callback = (IntPtr strPtr) =>
            {
                var str = PtrToStringUtf8(strPtr);
                results.Add(str);
            };

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DGetExpressionNames(_obj, callback);
            });
            return results;
        }

        /// <summary>
        /// Builds one Live2DParameter per callback invocation; without an instance the list is
        /// empty.
        /// </summary>
        public List<Live2DParameter> GetParameterList()
        {
            List<Live2DParameter> results = new List<Live2DParameter>();

            if (_obj == IntPtr.Zero)
                return results;

            ParameterListCallback callback = (IntPtr idPtr, IntPtr namePtr, float min, float max, float def) =>
            {
                var param = new Live2DParameter
                {
                    Id = PtrToStringUtf8(idPtr),
                    Name = PtrToStringUtf8(namePtr),
                    Min = min,
                    Max = max,
                    Def = def
                };
                results.Add(param);
            };

            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxLive2DGetParameters(_obj, callback);
            });
            return results;
        }

        /// <summary>
        /// Checks _isModelReady rather than _obj, and reports (0, 0) until ModelReady has run.
        /// </summary>
        public Vector2 GetCanvasSize()
        {
            float width = 0f;
            float height = 0f;

            if (_isModelReady)
            {
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexGfxLive2DGetCanvasSize(_obj, out width, out height);
                });
            }
            return new Vector2(width, height);
        }

        public Vector2 GetCanvasPixelSize()
        {
            float width = 0f;
            float height = 0f;

            if (_isModelReady)
            {
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexGfxLive2DGetCanvasPixelSize(_obj, out width, out height);
                });
            }
            return new Vector2(width, height);
        }

        /// <summary>
        /// Applies draw-area scale but not canvas scale, rounding up; for example, 1000x800 with
        /// 1.2x1.0 gives 1200x800.
        /// </summary>
        public Vector2 GetScaledCanvasPixelSize()
        {
            var canvasSize = GetCanvasPixelSize();
            canvasSize.x = (float)Math.Ceiling(canvasSize.x * _drawAreaScaleW);
            canvasSize.y = (float)Math.Ceiling(canvasSize.y * _drawAreaScaleH);
            return canvasSize;
        }

        /// <summary>
        /// Shrinks scale so the larger side of the resulting texture is at most MAX_TEXTURE_SIZE.
        /// It returns true only when scale changed, and the caller must still pass the result to
        /// SetCanvasScale. Example: 4000x3000 pixels at scale 5 gives 20000 on the larger side, so
        /// scale becomes 5 * 16384/20000 = 4.096.
        /// </summary>
        public bool ClampCanvasScale(ref float scale)
        {
            if (!_isModelReady)
                return false;

            if (scale <= 0)
                return false;

            var MAX_TEXTURE_SIZE = 16384.0f;
            var texWidth = _canvasPixelWidth * scale * _drawAreaScaleW;
            var texHeight = _canvasPixelHeight * scale * _drawAreaScaleH;

            if (texWidth <= 0 || texHeight <= 0)
                return false;

            // scale it down to smaller
            var biggerSide = Math.Max(texWidth, texHeight);
            if (biggerSide > MAX_TEXTURE_SIZE)
            {
                scale = scale * (MAX_TEXTURE_SIZE / biggerSide);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clamps each axis on its own, so the aspect ratio can change. Example: 4000 pixels wide
        /// at canvas scale 1 with scaleW 5 gives 20000, so scaleW becomes 4.096 while an in-range
        /// scaleH is kept. It returns true when either axis was reduced.
        /// </summary>
        public bool ClampDrawAreaScale(ref float scaleW, ref float scaleH)
        {
            if (!_isModelReady)
                return false;

            if (scaleW <= 0 || scaleH <= 0)
                return false;

            var MAX_TEXTURE_SIZE = 16384.0f;
            var texWidth = _canvasPixelWidth * _canvasScale * scaleW;
            var texHeight = _canvasPixelHeight * _canvasScale * scaleH;

            if (texWidth <= 0 || texHeight <= 0)
                return false;

            // scale it down to smaller
            if (texWidth > MAX_TEXTURE_SIZE)
            {
                scaleW = scaleW * (MAX_TEXTURE_SIZE / texWidth);
            }

            if (texHeight > MAX_TEXTURE_SIZE)
            {
                scaleH = scaleH * (MAX_TEXTURE_SIZE / texHeight);
            }

            return texWidth > MAX_TEXTURE_SIZE || texHeight > MAX_TEXTURE_SIZE;
        }
    }
}
