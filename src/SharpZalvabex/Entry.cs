/*
 * Exposes the native engine library zalvabexCore.dll to managed code as static methods of one
 * class, so callers never touch the P/Invoke declarations directly. Most public methods wrap a
 * single native call in a lambda handed to Common.callPInvoke or Common.callPInvokeFunc, turning
 * strings into byte arrays with StringConv on the way in and casting native integers to managed
 * enums on the way out. The only managed state is the window handle saved by createGameWindow.
 * initialize reads it to decide whether to register the native message task, so the window has to
 * be created first for that task to be added. Errors are read through separate getters for
 * graphics, sound and platform codes, and asset cleanup is bracketed by begin and end calls, with
 * a managed garbage collection before the end call.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabexBase;

namespace SharpZalvabex
{
    public class Entry
    {
        /// <summary>
        /// Each import binds by its EntryPoint string, so the managed method name may differ but
        /// the string must match an export of zalvabexCore.dll exactly. A missing library or export
        /// surfaces as DllNotFoundException or EntryPointNotFoundException on the first call, not
        /// when the class loads.
        /// </summary>
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformCreateWindow")]
        private static extern IntPtr zalvabexPlatformPlatformCreateWindow(int x, int y, int w, int h, bool useEnglish);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameEntryPlatformInitialize")]
        private static extern void zalvabexNonameEntryPlatformInitialize();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameEntryPlatformFinalize")]
        private static extern void zalvabexNonameEntryPlatformFinalize();

        /// <summary>
        /// These two imports return raw native pointers, so no string marshaling takes place and
        /// the managed side only receives an address.
        /// </summary>
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformGetOpenGLVersion")]
        private static extern unsafe char* zalvabexPlatformPlatformGetOpenGLVersion();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformGetGpuName")]
        private static extern unsafe char* zalvabexPlatformPlatformGetGpuName();

        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformAddMessageTask")]
        private static extern void zalvabexPlatformPlatformAddMessageTask();
        /// <summary>
        /// The I1 return attribute makes the runtime read a one-byte bool from the native side;
        /// without it a four-byte BOOL would be read. The bool parameters in this class carry no
        /// such attribute, so they use the default four-byte form.
        /// </summary>
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameEntryInitialize")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexNonameEntryInitialize(byte[] name);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPluginPluginMgrScanPlugin")]
        private static extern void zalvabexPluginPluginMgrScanPlugin(byte[] path);

        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameEntryFinalize")]
        private static extern void zalvabexNonameEntryFinalize();

        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameEntryRun")]
        private static extern void zalvabexNonameEntryRun(bool flg);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexGfxGameViewStaticsRenderResouceLock")]
        private static extern void zalvabexGfxGameViewStaticsRenderResouceLock();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexGfxGameViewStaticsRenderResouceUnlock")]
        private static extern void zalvabexGfxGameViewStaticsRenderResouceUnlock();

        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformSetCurrentOpenGLContext")]
        private static extern void zalvabexPlatformPlatformSetCurrentOpenGLContext(IntPtr window);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformRemoveOpenGLContext")]
        private static extern void zalvabexPlatformPlatformRemoveOpenGLContext(IntPtr window);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformFullScreenMode")]
        private static extern void zalvabexPlatformPlatformFullScreenMode(bool flg);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformIsFullScreenMode")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexPlatformPlatformIsFullScreenMode();

        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameGetMainWindowAspect")]
        private static extern float zalvabexNonameGetMainWindowAspect();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameGetMainWindowHeight")]
        private static extern float zalvabexNonameGetMainWindowHeight();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameGetMainWindowWidth")]
        private static extern float zalvabexNonameGetMainWindowWidth();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexBaseTaskGetFrameElapsed")]
        private static extern float zalvabexBaseTaskGetFrameElapsed();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformEnableVSync")]
        private static extern void zalvabexPlatformPlatformEnableVSync(bool flg);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexGfxGetGfxErrorState")]
        private static extern uint zalvabexGfxGetGfxErrorState();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexBaseWorkerThread2Initialize")]
        private static extern void zalvabexBaseWorkerThread2Initialize();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexBaseWorkerThread2Finalize")]
        private static extern void zalvabexBaseWorkerThread2Finalize();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexGfxSetGfxFileError")]
        private static extern void zalvabexGfxSetGfxFileError(int type, byte[] filename);
        /// <summary>
        /// The native side hands back a pointer and a length instead of a string, and
        /// getGfxFileError builds the managed string from both.
        /// </summary>
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexGfxGetGfxFileError")]
        private static extern int zalvabexGfxGetGfxFileError(out IntPtr filename, out int filenameLength);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexSoundGetSndErrorState")]
        private static extern uint zalvabexSoundGetSndErrorState();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformPopLastError")]
        private static extern uint zalvabexPlatformPlatformPopLastError();

        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformSetWindowTitle")]
        private static extern void zalvabexPlatformPlatformSetWindowTitle(byte[] title);

        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameSetWindowAspect")]
        private static extern void zalvabexNonameSetWindowAspect(float val);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameSetWindowIcon")]
        private static extern void zalvabexNonameSetWindowIcon(int handle);

        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameGetMenuRequested")]
        private static extern int zalvabexNonameGetMenuRequested();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameSetHookMenuEvent")]
        private static extern void zalvabexNonameSetHookMenuEvent();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameSetHookCloseEvent")]
        private static extern void zalvabexNonameSetHookCloseEvent();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameGetCloseRequested")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexNonameGetCloseRequested();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameGetChangeLanguageRequested")]
        private static extern int zalvabexNonameGetChangeLanguageRequested();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameIsWindowActive")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexNonameIsWindowActive();

        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformSetEnableVirtualPad")]
        private static extern void zalvabexPlatformPlatformSetEnableVirtualPad(bool flg);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformSetUseVirtualPad")]
        private static extern void zalvabexPlatformPlatformSetUseVirtualPad(bool flg);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexGfxGfxObjectSync")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxGfxObjectSync();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexGfxGfxObjectBeginAssetCleanup")]
        private static extern void zalvabexGfxGfxObjectBeginAssetCleanup();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexGfxGfxObjectEndAssetCleanup")]
        private static extern void zalvabexGfxGfxObjectEndAssetCleanup();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexGfxGfxObjectSharedResourceLeakCheck")]
        private static extern void zalvabexGfxGfxObjectSharedResourceLeakCheck();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformRemoveDebugMenu")]
        private static extern void zalvabexPlatformPlatformRemoveDebugMenu();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformRemoveSettingsMenu")]
        private static extern void zalvabexPlatformPlatformRemoveSettingsMenu();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformRemoveMiniMeterMenu")]
        private static extern void zalvabexPlatformPlatformRemoveMiniMeterMenu();
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformSetPostProcess")]
        private static extern void zalvabexPlatformPlatformSetPostProcess(int name, bool flg);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformSetShadowQuality")]
        private static extern void zalvabexPlatformPlatformSetShadowQuality(int quality);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformSetTextureQuality")]
        private static extern void zalvabexPlatformPlatformSetTextureQuality(int quality);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexGfxImbSetEnableChangePreview")]
        private static extern void zalvabexGfxImbSetEnableChangePreview(bool flg);
        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexPlatformPlatformAddLanguageMenu")]
        private static extern void zalvabexPlatformPlatformAddLanguageMenu(byte[] name, byte[] locale, bool _checked);

        [DllImportAttribute("zalvabexCore.dll", EntryPoint = "zalvabexNonameEntryOutputMessage")]
        private static extern void zalvabexNonameEntryOutputMessage(byte[] str);
        
        /// <summary>
        /// Holds the game window handle, which is IntPtr.Zero until createGameWindow stores a
        /// result. initialize tests it and getMainWindowHandle returns it. Because the field is
        /// static, a second createGameWindow call overwrites the earlier handle.
        /// </summary>
        private static IntPtr          s_hWnd = IntPtr.Zero;

        /// <summary>
        /// The handle is stored inside the wrapped lambda before it is returned, so s_hWnd is set
        /// even if the caller discards the return value. If the native call yields IntPtr.Zero, the
        /// field stays zero and initialize later skips the message task.
        /// </summary>
        public static IntPtr createGameWindow(int x, int y, int width, int height, bool useEnglish)
        {
            return Common.callPInvokeFunc<IntPtr>(() =>
            {
                s_hWnd = zalvabexPlatformPlatformCreateWindow(x, y, width, height, useEnglish);
                return s_hWnd;
            });
        }
        /// <summary>
        /// Reads the cached field without any native call, so it reflects only the most recent
        /// createGameWindow result.
        /// </summary>
        public static IntPtr getMainWindowHandle()
        {
            return s_hWnd;
        }
        /// <summary>
        /// Passes the native pointer through, retyped as SByte*, without going through Common and
        /// without copying any characters.
        /// </summary>
        public static unsafe SByte* getOpenGLVersion()
        {
            return (SByte*)zalvabexPlatformPlatformGetOpenGLVersion();
        }
        public static unsafe SByte* getGpuName()
        {
            return (SByte*)zalvabexPlatformPlatformGetGpuName();
        }
        /// <summary>
        /// Goes with platformFinalize. Each only forwards to its own native entry, and nothing here
        /// records whether initialization has happened.
        /// </summary>
        public static void platformInitialize()
        {
            Common.callPInvoke(() =>
            {
                zalvabexNonameEntryPlatformInitialize();
            });
        }
        public static void platformFinalize()
        {
            Common.callPInvoke(() =>
            {
                zalvabexNonameEntryPlatformFinalize();
            });
        }
        /// <summary>
        /// Returns false as soon as native entry initialization reports failure, before any message
        /// task or plugin scan. On success it registers the message task if a window exists, scans
        /// pluginpath if one was given, and then runs the null-path scan.
        /// </summary>
        public static bool initialize(string cmdline, string pluginpath)
        {
            return Common.callPInvokeFunc<bool>(() =>
            {
                if (!zalvabexNonameEntryInitialize(StringConv.convert("")))
                {
                    return false;
                }
                // The message task depends on the window created earlier. In a windowless run
                // s_hWnd is still zero, so the task is not registered.
                if (s_hWnd != IntPtr.Zero) {
                    zalvabexPlatformPlatformAddMessageTask();
                }
                if (pluginpath != null) {
                    zalvabexPluginPluginMgrScanPlugin(StringConv.convert(pluginpath));
                }
                // A null byte array marshals as a null pointer. This scan therefore runs on every
                // successful initialize: with a non-null pluginpath the native scan is called
                // twice, first with the converted path and then with null, and with a null
                // pluginpath it is called once.
                zalvabexPluginPluginMgrScanPlugin(null);

                return true;
            });
        }
        /// <summary>
        /// Forwards the flag unchanged. Whether the native run call returns before the program ends
        /// is decided natively.
        /// </summary>
        public static void run(bool flg)
        {
            Common.callPInvoke(() =>
            {
                zalvabexNonameEntryRun(flg);
            });
        }
        /// <summary>
        /// Counterpart of initialize, forwarded with no managed state change. s_hWnd keeps its
        /// value afterwards.
        /// </summary>
        public static void finalize()
        {
            Common.callPInvoke(() =>
            {
                zalvabexNonameEntryFinalize();
            });
        }
        /// <summary>
        /// Lock and unlock are separate native entry points and this class does not track whether a
        /// lock is held, so the caller must pair each lock with an unlock.
        /// </summary>
        public static void renderResourceLock()
        {
            Common.callPInvoke(() =>
            {
                zalvabexGfxGameViewStaticsRenderResouceLock();
            });
        }
        public static void renderResourceUnlock()
        {
            Common.callPInvoke(() =>
            {
                zalvabexGfxGameViewStaticsRenderResouceUnlock();
            });
        }
        public static void swapCurrentOpenGLContext()
        {
        }
        public static void addSubWindowContext(IntPtr h)
        {
        }
        /// <summary>
        /// Passes the given window handle straight to the native call. It need not be s_hWnd, which
        /// lets sub-window contexts be selected.
        /// </summary>
        public static void setCurrentSubWindowContext(IntPtr h)
        {
            Common.callPInvoke(() =>
            {
                zalvabexPlatformPlatformSetCurrentOpenGLContext(h);
            });
        }
        /// <summary>
        /// Takes the same kind of handle as setCurrentSubWindowContext and forwards it without
        /// checking it against s_hWnd or IntPtr.Zero.
        /// </summary>
        public static void removeSubWindowContext(IntPtr h)
        {
            Common.callPInvoke(() =>
            {
                zalvabexPlatformPlatformRemoveOpenGLContext(h);
            });
        }

        /// <summary>
        /// Sets the mode natively, and isFullScreenMode reads it back from the native side rather
        /// than from any managed copy.
        /// </summary>
        public static void fullScreenMode(bool flg)
        {
            Common.callPInvoke(() =>
            {
                zalvabexPlatformPlatformFullScreenMode(flg);
            });
        }
        public static bool isFullScreenMode()
        {
            return Common.callPInvokeFunc<bool>(() =>
            {
                return zalvabexPlatformPlatformIsFullScreenMode();
            });
        }
        /// <summary>
        /// The three window metrics come back as floats straight from native code, with no caching,
        /// so each call asks the native side again.
        /// </summary>
        public static float getMainWindowAspect()
        {
            return Common.callPInvokeFunc<float>(() =>
            {
                return zalvabexNonameGetMainWindowAspect();
            });
        }
        public static float getMainWindowHeight()
        {
            return Common.callPInvokeFunc<float>(() =>
            {
                return zalvabexNonameGetMainWindowHeight();
            });
        }
        public static float getMainWindowWidth()
        {
            return Common.callPInvokeFunc<float>(() =>
            {
                return zalvabexNonameGetMainWindowWidth();
            });
        }
        /// <summary>
        /// Returns the native frame time as a float. Its unit is set by the native task code, not
        /// here.
        /// </summary>
        public static float getFrameElapsed()
        {
            return Common.callPInvokeFunc<float>(() =>
            {
                return zalvabexBaseTaskGetFrameElapsed();
            });
        }
        public static void enableVSync(bool enable)
        {
            Common.callPInvoke(() =>
            {
                zalvabexPlatformPlatformEnableVSync(enable);
            });
        }

        /// <summary>
        /// Members are numbered from zero in declaration order, with NoError as 0, and they cross
        /// the boundary as plain ints. They must therefore stay in step with the native codes:
        /// VertexShaderCompile is 3 and InternalFormatFileCreateFailed is 24, and inserting a
        /// member shifts every later value.
        /// </summary>
        public enum GfxFileError : int
        {
            NoError,
            MaterialNotAssigned,    //!< マテリアルがアサインされていない
            ShaderFileNotFound,     //!< シェーダーファイルが見つからない
            VertexShaderCompile,    //!< 頂点シェーダコンパイルエラー
            GeometryShaderCompile,  //!< ジオメトリシェーダコンパイルエラー
            FragmentShaderCompile,  //!< フラグメントシェーダコンパイルエラー
            ShaderLink,             //!< シェーダリンクエラー
            TextureBadFormat,       //!< テクスチャフォーマット不正エラー
            VertexAttributePositionNotFound,   //頂点アトリビュートエラー
            VertexAttributeNormalNotFound,   //頂点アトリビュートエラー
            VertexAttributeTangentNotFound,   //頂点アトリビュートエラー
            VertexAttributeUV0NotFound,   //頂点アトリビュートエラー
            VertexAttributeUV1NotFound,   //頂点アトリビュートエラー
            VertexAttributeColorNotFound,   //頂点アトリビュートエラー
            VertexAttributeSkinWeightNotFound,   //頂点アトリビュートエラー
            UnTriangulate,              //!< 三角形化されていない
            BadCubemapLayout,           //!< キューブマップレイアウト不正
            DefHasSameMaterialName,     //!< def定義ファイルに同じ名前のマテリアルが存在している
            ShaderGuidConflict,     //!< シェーダのguidが重複している
            ShaderVersionError,		//!< シェーダのバージョンエラー
            NativeTextureFileNotFound,  //!< テクスチャファイルが存在しない
            NativeModelFileNotFound,    //!< FBXやPMDモデルファイルが存在しない
            FBXBadVersion,      		//!< FBX読み込みエラー
            FBXFileNotFound,       	//!< FBXファイルが存在しない
            InternalFormatFileCreateFailed,
        }

        /// <summary>
        /// Returns the native graphics error state as a raw uint. The bits are not decoded here.
        /// </summary>
        public static uint getGfxErrorFlag()
        {
            return Common.callPInvokeFunc<uint>(() =>
            {
                return zalvabexGfxGetGfxErrorState();
            });
        }
        /// <summary>
        /// Goes with disableWorkerThread. The pair wraps native initialize and finalize calls, and
        /// nothing in this class guards against calling either twice.
        /// </summary>
        public static void enableWorkerThread()
        {
            Common.callPInvoke(() =>
            {
                zalvabexBaseWorkerThread2Initialize();
            });
        }
        public static void disableWorkerThread()
        {
            Common.callPInvoke(() =>
            {
                zalvabexBaseWorkerThread2Finalize();
            });
        }
        /// <summary>
        /// The enum travels as its int value, so ShaderLink is sent as 6. The file name is
        /// converted to bytes by StringConv before the call.
        /// </summary>
        public static void setGfxFileError(GfxFileError type, String filename)
        {
            Common.callPInvoke(() =>
            {
                zalvabexGfxSetGfxFileError((int)type, StringConv.convert(filename));
            });
        }
        /// <summary>
        /// Returns the native error code as a GfxFileError and reports the related file name
        /// through the ref argument. When the code is NoError, the name becomes an empty string and
        /// the returned pointer is not read.
        /// </summary>
        public static GfxFileError getGfxFileError(ref String filename)
        {
            // A ref parameter cannot be captured by a lambda, so the name is collected in this
            // local and copied into filename after the wrapped call returns.
            String str = "";
            GfxFileError err = Common.callPInvokeFunc<GfxFileError>(() =>
            {
                IntPtr tmp;
                int length = 0;
                int ret = zalvabexGfxGetGfxFileError(out tmp, out length);
                if (ret == (int)GfxFileError.NoError)
                {
                    str = "";
                    return GfxFileError.NoError;
                }
                // Hands StringConv both the pointer and the reported length, so the string is
                // built from the length the native side gave.
                str = StringConv.New(tmp, length);
                // Any non-zero int is cast without a range check. A native code of 25 or more
                // therefore comes back as an undefined enum value instead of throwing.
                return (GfxFileError)ret;
            });
            filename = str;
            return err;
        }
        /// <summary>
        /// Like the graphics getter, this returns the sound error state as an uninterpreted uint.
        /// </summary>
        public static uint getSndErrorFlag()
        {
            return Common.callPInvokeFunc<uint>(() =>
            {
                return zalvabexSoundGetSndErrorState();
            });
        }
        /// <summary>
        /// Returns the native platform error as a raw uint with no interpretation on the managed
        /// side.
        /// </summary>
        public static uint popLastError()
        {
            return Common.callPInvokeFunc<uint>(() =>
            {
                return zalvabexPlatformPlatformPopLastError();
            });
        }
        public static uint getDrawCallCount()
        {
            return 0;
        }

        /// <summary>
        /// The aspect value is forwarded unchanged. getMainWindowAspect reads the native value
        /// back.
        /// </summary>
        public static void setWindowAspect(float asp)
        {
            Common.callPInvoke(() =>
            {
                zalvabexNonameSetWindowAspect(asp);
            });
        }
        /// <summary>
        /// The icon handle is an int here, not an IntPtr, and it is passed to the native side as
        /// is.
        /// </summary>
        public static void setWindowIcon(int Handle)
        {
            Common.callPInvoke(()=>
            {
                zalvabexNonameSetWindowIcon(Handle);
            });
        }

        /// <summary>
        /// The title is converted to a byte array by StringConv before crossing the boundary, the
        /// same path setGfxFileError and outputMessage use.
        /// </summary>
        public static void setWindowTitle(string str)
        {
            Common.callPInvoke(() =>
            {
                zalvabexPlatformPlatformSetWindowTitle(StringConv.convert(str));
            });
        }
        public static void setAudioSamplingRate(int rate)
        {
        }

        /// <summary>
        /// Only installs the native hook. getMenuRequested is the call that reads what the native
        /// side recorded afterwards.
        /// </summary>
        public static void setHookMenuEvent()
        {
            Common.callPInvoke(() =>
            {
                zalvabexNonameSetHookMenuEvent();
            });
        }

        /// <summary>
        /// The native int is cast to MenuType with no range check, so values outside the enum pass
        /// through unchanged.
        /// </summary>
        public static MenuType getMenuRequested()
        {
            return Common.callPInvokeFunc<MenuType>(() =>
            {
                return (MenuType)zalvabexNonameGetMenuRequested();
            });
        }
        /// <summary>
        /// Installs the close hook. getCloseRequested then polls the native flag through a one-byte
        /// bool return.
        /// </summary>
        public static void setHookCloseEvent()
        {
            Common.callPInvoke(() =>
            {
                zalvabexNonameSetHookCloseEvent();
            });
        }
        public static bool getCloseRequested()
        {
            return Common.callPInvokeFunc<bool>(() =>
            {
                return zalvabexNonameGetCloseRequested();
            });
        }
        /// <summary>
        /// Returns the native int as is, with no mapping to a language or locale on the managed
        /// side.
        /// </summary>
        public static int getChangeLanguageRequested()
        {
            return Common.callPInvokeFunc<int>(() =>
            {
                return zalvabexNonameGetChangeLanguageRequested();
            });
        }
        public static bool isWindowActive()
        {
            return Common.callPInvokeFunc<bool>(() =>
            {
                return zalvabexNonameIsWindowActive();
            });
        }
        /// <summary>
        /// setEnableVirtualPad and setUseVirtualPad reach two distinct native entry points, so each
        /// flag is set on its own.
        /// </summary>
        public static void setEnableVirtualPad(bool inEnable)
        {
            Common.callPInvoke(() =>
            {
                zalvabexPlatformPlatformSetEnableVirtualPad(inEnable);
            });
        }

        public static void setUseVirtualPad(bool inUse)
        {
            Common.callPInvoke(() =>
            {
                zalvabexPlatformPlatformSetUseVirtualPad(inUse);
            });
        }

        public static void doDumpAllocLog()
        {
        }

        /// <summary>
        /// Returns the native sync result through the one-byte bool marshaling declared on the
        /// import.
        /// </summary>
        public static bool gfxSync()
        {
            return Common.callPInvokeFunc<bool>(() =>
            {
                return zalvabexGfxGfxObjectSync();
            });
        }

        /// <summary>
        /// Opens the cleanup bracket that endAssetCleanup closes. Nothing here enforces that the
        /// two are paired.
        /// </summary>
        public static void beginAssetCleanup()
        {
            Common.callPInvoke(() =>
            {
                zalvabexGfxGfxObjectBeginAssetCleanup();
            });
        }

        /// <summary>
        /// The whole sequence runs inside one wrapped call, so the collection and the native end
        /// call happen together.
        /// </summary>
        public static void endAssetCleanup()
        {
            Common.callPInvoke(() =>
            {
                // Forces a full collection and blocks until the finalizer queue drains, so
                // finalizers of managed objects that became unreachable have finished before the
                // native end call runs.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                zalvabexGfxGfxObjectEndAssetCleanup();
            });
        }

        /// <summary>
        /// Forwards to the native leak check. Whatever it reports is produced natively, since
        /// nothing is returned here.
        /// </summary>
        public static void sharedResourceLeakCheck()
        {
            Common.callPInvoke(() =>
            {
                zalvabexGfxGfxObjectSharedResourceLeakCheck();
            });
        }
        /// <summary>
        /// Each of the three menu removals is a separate native call with no arguments and no
        /// return value.
        /// </summary>
        public static void removeDebugMenu()
        {
            Common.callPInvoke(() =>
            {
                zalvabexPlatformPlatformRemoveDebugMenu();
            });
        }

        public static void removeSettingsMenu()
        {
            Common.callPInvoke(() =>
            {
                zalvabexPlatformPlatformRemoveSettingsMenu();
            });
        }

        public static void removeMiniMeterMenu()
        {
            Common.callPInvoke(() =>
            {
                zalvabexPlatformPlatformRemoveMiniMeterMenu();
            });
        }

        /// <summary>
        /// The post-process is picked by an int identifier that is passed unchanged, together with
        /// its on or off flag.
        /// </summary>
        public static void setPostProcess(int name, bool flg)
        {
            Common.callPInvoke(() =>
            {
                zalvabexPlatformPlatformSetPostProcess(name, flg);
            });
        }

        /// <summary>
        /// The quality level is forwarded with no range check here, and the same holds for
        /// setTextureQuality.
        /// </summary>
        public static void setShadowQuality(int quality)
        {
            Common.callPInvoke(() =>
            {
                zalvabexPlatformPlatformSetShadowQuality(quality);
            });
        }

        public static void setTextureQuality(int quality)
        {
            Common.callPInvoke(() =>
            {
                zalvabexPlatformPlatformSetTextureQuality(quality);
            });
        }

        /// <summary>
        /// Forwards the flag to the native preview-buffer switch.
        /// </summary>
        public static void setEnableChangePreviewBuffer(bool flg)
        {
            Common.callPInvoke(() =>
            {
                zalvabexGfxImbSetEnableChangePreview(flg);
            });
        }

        /// <summary>
        /// The message is converted to a byte array by StringConv and handed to the native output
        /// call.
        /// </summary>
        public static void outputMessage(String str)
        {
            Common.callPInvoke(() =>
            {
                zalvabexNonameEntryOutputMessage(StringConv.convert(str));
            });
        }

        /// <summary>
        /// A null name sends null for both strings and false for the check flag, ignoring locale
        /// and _checked. Otherwise both strings are converted and sent together with _checked.
        /// </summary>
        public static void addLanguageMenu(String name, String locale, bool _checked)
        {
            Common.callPInvoke(() =>
            {
                if (name == null)
                {
                    zalvabexPlatformPlatformAddLanguageMenu(null, null, false);
                    return;
                }

                // locale is converted only on this path, so a non-null name with a null locale
                // still reaches StringConv.convert with null.
                zalvabexPlatformPlatformAddLanguageMenu(StringConv.convert(name), StringConv.convert(locale), _checked);
            });
        }
    }
}
