/*
 * Wraps one native shader object, held as a pointer, and forwards each query and action to
 * zalvabexCore.dll through Common.callPInvoke or Common.callPInvokeFunc. A Shader comes from the
 * path constructor, from wrapping an existing pointer, or from the static findByName, load and
 * loadFromSource factories. The factories return null when the native call gives a zero pointer.
 * Each guarded instance method checks that pointer first and returns a fixed fallback when it is
 * zero, which is also the state after Delete. Two static fields are shared by all instances: the
 * registered progress delegate and the flag it reads on every callback.
 */
using SharpZalvabex;
using SharpZalvabexBase;
using SharpZalvabexMath;
using System;
using System.Runtime.InteropServices;

namespace SharpZalvabexGfx
{
    public class Shader
    {
        // コンパイル進捗コールバックのピン留め（GC 回収防止）
        private static CompileProgressDelegate _progressDelegatePin = null;

        // モデルビルダー等の内部コンパイルで進捗表示を抑制するフラグ
        private static bool _suppressCompileProgress = false;
        /// <summary>
        /// The wrapper delegate reads the flag on every callback, so setting it takes effect at
        /// once without registering again. Native code keeps calling; the wrapper just returns
        /// before reaching the user callback.
        /// </summary>
        public static bool SuppressCompileProgress
        {
            get { return _suppressCompileProgress; }
            set { _suppressCompileProgress = value; }
        }

        #region DLLImport ----------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxShaderCreateByPath")]
        static extern IntPtr zalvabexGfxShaderCreateByPath(byte[] path);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxShaderReloadModified")]
        static extern void zalvabexGfxShaderReloadModified();

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxModelDataReloadModified")]
        static extern void zalvabexGfxModelDataReloadModified();

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxShaderGetDrawPass")]
        static extern int zalvabexGfxShaderGetDrawPass(IntPtr ptr);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxShaderDelete")]
        static extern void zalvabexGfxShaderDelete(IntPtr ptr);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxShaderIsSrgbTexture")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexGfxShaderIsSrgbTexture(IntPtr ptr, byte[] slotname);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxShaderBeginUse")]
        static extern void zalvabexGfxShaderBeginUse(IntPtr ptr);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxShaderGetGuid")]
        static extern void zalvabexGfxShaderGetGuid(IntPtr ptr, byte[] guid);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxShaderGetLocalUniformBufferSize")]
        static extern uint zalvabexGfxShaderGetLocalUniformBufferSize(IntPtr ptr);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxShaderFindByName")]
        static extern IntPtr zalvabexGfxShaderFindByName(byte[] name);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxShaderLoadShader")]
        static extern IntPtr zalvabexGfxShaderLoadShader(byte[] path);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxShaderLoadFromSource")]
        static extern IntPtr zalvabexGfxShaderLoadFromSource(byte[] name, byte[] source);

        /// <summary>
        /// Native code writes a text pointer and its length through the two ref parameters;
        /// getCacheFileNames turns them into a string with StringConv.New.
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxShaderGetCacheFileNames")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexGfxShaderGetCacheFileNames(IntPtr ptr, ref IntPtr names, ref int length);

        /// <summary>
        /// Uses the Cdecl convention to match the callback registration import. shaderName is
        /// marshaled from a native ANSI char pointer into a managed string on each call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CompileProgressDelegate(
            int current, int total,
            [MarshalAs(UnmanagedType.LPStr)] string shaderName);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxShaderSetCompileProgressCallback",
                   CallingConvention = CallingConvention.Cdecl)]
        static extern void zalvabexGfxShaderSetCompileProgressCallback(CompileProgressDelegate cb);
        #endregion ----------------------------------------------------

        #region メンバ変数
        /// <summary>
        /// Stays zero when there is no native shader. Only the constructors set it, and Delete
        /// clears it.
        /// </summary>
        IntPtr _native = IntPtr.Zero;
        #endregion

        #region enum
        /// <summary>
        /// getDrawPass casts the native integer straight to this enum, so a value maps by position:
        /// 0 is Opaque, 4 is Translucent. Reordering members changes which pass a native value
        /// means. Count doubles as the "no shader" result.
        /// </summary>
        public enum DrawPass
        {
            Opaque,
            Decal,
            Unlit,
            Skybox,
            Translucent,
            Other,
            Count
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// Leaves _native at zero, so every guarded method takes its fallback path and Delete does
        /// nothing.
        /// </summary>
        public Shader()
        {

        }
        /// <summary>
        /// The native result is stored without a check. A zero pointer gives an instance that
        /// behaves like the default-constructed one, while load returns null in the same case.
        /// </summary>
        public Shader(string path)
        {
            _native = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxShaderCreateByPath(StringConv.convert(path));
            });
        }
        /// <summary>
        /// Wraps the pointer without any native call. Delete on this instance then deletes that
        /// native object.
        /// </summary>
        public Shader(IntPtr ptr)
        {
            _native = ptr;
        }
        #endregion

        #region public メソッド

        public IntPtr getShaderNativePtr()
        {
            return _native;
        }

        /// <summary>
        /// A native result of 2 becomes DrawPass.Unlit; a zero pointer gives Count without calling
        /// native code.
        /// </summary>
        public DrawPass getDrawPass()
        {
            if (_native == IntPtr.Zero) { return DrawPass.Count; }
            return (DrawPass)Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxShaderGetDrawPass(_native);
            });
        }

        public void Release()
        {
        }

        /// <summary>
        /// Zeroing after the native delete makes a second call a no-op. Only this instance's field
        /// is cleared; another Shader built over the same pointer still holds it.
        /// </summary>
        public void Delete()
        {
            if (_native != IntPtr.Zero)
            {
                Common.callPInvoke(() =>
                {
                    zalvabexGfxShaderDelete(_native);
                });
                _native = IntPtr.Zero;
            }
        }

        public bool isSrgbTexture(string slotname)
        {
            // Gives false both when there is no native shader and when native code reports false,
            // so callers can't tell these cases apart.
            if (_native == IntPtr.Zero) { return false; }
            return Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxShaderIsSrgbTexture(_native, StringConv.convert(slotname));
            });
        }

        public void beginUse()
        {
            // Silently does nothing when there is no native shader.
            if (_native != IntPtr.Zero)
            {
                Common.callPInvoke(() =>
                {
                    zalvabexGfxShaderBeginUse(_native);
                });
            }
        }

        /// <summary>
        /// シェーダーに紐付くキャッシュファイル名のリストを取得する。
        /// </summary>
        /// <returns>キャッシュファイル名のリスト（取得できない場合は空）</returns>
        public string[] getCacheFileNames()
        {
            // Returns an empty array, never null, in each failure case: no shader, a false native
            // result, a zero pointer or non-positive length, or an empty joined string.
            if (_native == IntPtr.Zero) { return new string[0]; }
            // These locals are captured by the lambda, so the values native code writes through
            // ref are visible here after the call.
            IntPtr names = IntPtr.Zero;
            int length = 0;
            bool ok = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxShaderGetCacheFileNames(_native, ref names, ref length);
            });
            if (!ok) { return new string[0]; }
            if (names == IntPtr.Zero || length <= 0) { return new string[0]; }
            string joined = StringConv.New(names, length);
            if (string.IsNullOrEmpty(joined)) { return new string[0]; }
            // '\n' で分割して返す
            return joined.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public Guid getGuid()
        {
            if (_native == IntPtr.Zero) { return Guid.Empty; }
            // Native code fills this 16-byte buffer, and GUID.NativeGuidToManagedGuid builds the
            // managed Guid from it.
            byte[] tmp = new byte[16];
            Common.callPInvoke(() =>
            {
                zalvabexGfxShaderGetGuid(_native, tmp);
            });
            return GUID.NativeGuidToManagedGuid(tmp);
        }

        /// <summary>
        /// シェーダーのローカルuniformバッファサイズを取得します。
        /// </summary>
        /// <returns>uniformバッファサイズ（バイト数）</returns>
        public uint GetLocalUniformBufferSize()
        {
            // A zero result for a missing shader looks the same as a native size of zero.
            if (_native == IntPtr.Zero) { return 0; }
            return Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxShaderGetLocalUniformBufferSize(_native);
            });
        }

        /// <summary>
        /// Each call creates a new wrapper, so two lookups never return the same reference. Compare
        /// getShaderNativePtr() values instead.
        /// </summary>
        public static Shader findByName(string name)
        {
            IntPtr ptr = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxShaderFindByName(StringConv.convert(name));
            });
            if (ptr == IntPtr.Zero) { return null; }
            return new Shader(ptr);
        }

        public static Shader load(string path)
        {
            IntPtr ptr = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxShaderLoadShader(StringConv.convert(path));
            });
            if (ptr == IntPtr.Zero) { return null; }
            return new Shader(ptr);
        }

        /// <summary>
        /// ソーステキストからシェーダーを作成します（エディタ用）。
        /// </summary>
        public static Shader loadFromSource(string name, string source)
        {
            // Both strings are converted before the lambda runs, so it captures only the byte
            // arrays.
            byte[] nameBytes = StringConv.convert(name);
            byte[] sourceBytes = StringConv.convert(source);
            IntPtr ptr = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxShaderLoadFromSource(nameBytes, sourceBytes);
            });
            if (ptr == IntPtr.Zero) { return null; }
            return new Shader(ptr);
        }

        /// <summary>
        /// コンパイル進捗コールバックを設定します（nullで解除）。
        /// コールバックには (current, total, shaderName) が渡されます。
        /// </summary>
        public static void SetCompileProgressCallback(Action<int, int, string> callback)
        {
            // A null callback clears the managed reference and registers a null pointer natively.
            if (callback == null)
            {
                _progressDelegatePin = null;
                Common.callPInvoke(() =>
                {
                    zalvabexGfxShaderSetCompileProgressCallback(null);
                });
                return;
            }
            // The user callback is wrapped so the suppression flag is checked on every progress
            // report. The field is assigned before registration, so the delegate is already
            // referenced when native code receives its pointer.
            _progressDelegatePin = (current, total, shaderName) =>
            {
                if (_suppressCompileProgress) { return; }
                callback(current, total, shaderName);
            };
            // The lambda captures this local copy, so later changes to the static field don't
            // alter what this call registers.
            var pin = _progressDelegatePin;
            Common.callPInvoke(() =>
            {
                zalvabexGfxShaderSetCompileProgressCallback(pin);
            });
        }

        /// <summary>
        /// Reloads modified shaders first, then modified model data, as two separate native calls
        /// in that order.
        /// </summary>
        public static void reloadModified()
        {
            Common.callPInvoke(() =>
            {
                zalvabexGfxShaderReloadModified();
            });
            // モデルデータのリロード
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelDataReloadModified();
            });
        }
        #endregion
    }
}
