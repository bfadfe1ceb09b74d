/*
 * Wraps the native asset functions in zalvabexCore.dll as static methods, and runs each call
 * through SharpZalvabex.Common.callPInvoke or callPInvokeFunc. The methods cover converting assets
 * to an internal format for a platform target, begin and end section calls, registering and
 * reloading uncataloged textures by path and GUID, and listing textures bound as normal. Managed
 * objects cross to native code as native pointers, strings as null-terminated UTF-8 from
 * StringConv, and GUIDs as byte arrays. The batch create reports strings through one static
 * callback, which recovers the caller's Action<string> from a GCHandle passed as the native user
 * parameter. The per-asset check and create methods first test isInternalFormatCreatable and stop
 * when it is false.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabexGfx;
using SharpZalvabexPlatform;

#pragma warning disable IDE1006

namespace SharpZalvabexBase
{
    public class Asset
    {
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseAssetResetInternalFormatUncreatableSection();
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseAssetBeginInternalFormatUncreatableSection();
        /// <summary>
        /// flushPCTarget is passed straight through. Begin, end and reset are separate native
        /// calls, and the managed side does not enforce any pairing between them.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseAssetEndInternalFormatUncreatableSection(

            bool flushPCTarget);


        /// <summary>
        /// MarshalAs I1 reads the native result as a one-byte bool instead of the default four-byte
        /// Win32 BOOL. The other bool-returning imports here do the same.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexBaseAssetIsInternalFormatCreatable(

        );

        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexBaseAssetGetCountRequiredInternalFormatCreate(

            int target);


        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseAssetBeginForceRawAssetFileSection();
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseAssetEndForceRawAssetFileSection();
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseAssetRemoveInternalFormatAssetFiles();

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexBaseAssetIsInternalFormatFileCreateRequiredTexture(

           IntPtr texture,
           int target
        );

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexBaseAssetIsInternalFormatFileCreateRequiredModel(

          IntPtr modeldata,
          int target
       );

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseAssetCreateInternalFormatTexture(

           IntPtr texture,
           int target
        );

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseAssetCreateInternalFormatModel(

           IntPtr modeldata,
           int target
        );
        /// <summary>
        /// findTexturesBoundAsNormal calls this twice. The first call passes a null buffer with
        /// size 0 and returns the count; the second fills a buffer of that size. In and Out make
        /// the pointers written by native code copy back into the managed array.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexBaseAssetFindTexturesBoundAsNormal([In][Out] IntPtr[] buffer, int arraysize);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseAssetCreateAllAssetsInternalFormatWithCallback(
            AssetGenStrigCallback callbackfunc,
            IntPtr param,
           int target);


        /// <summary>
        /// Callback shape for strings reported by the batch create: a pointer to UTF-8 bytes, their
        /// byte length, and the user parameter. The user parameter carries a GCHandle to the
        /// caller's Action&lt;string&gt;.
        /// </summary>
        private delegate void AssetGenStrigCallback(
        IntPtr str, int strLen, IntPtr p);
        /// <summary>
        /// Held in a static field so the delegate marshalled to native code stays reachable. If the
        /// GC collected it while native code still held its function pointer, a later callback
        /// would fail.
        /// </summary>
        private static AssetGenStrigCallback s_callbackptr = callbackMain;
        /// <summary>
        /// The path and GUID travel as byte arrays and the enum options as plain ints.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseAssetRegisterUncatalogedTexture(
            byte[] path,
             byte[] guidBytes,
            int premultiplied,
            int uWrap,
            int vWrap
        );

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseAssetReloadUncatalogedTexture(
            byte[] path, byte[] guidBytes);
        public static void resetInternalFormatUncreatableSection()
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexBaseAssetResetInternalFormatUncreatableSection();
            });
        }
        public static void beginInternalFormatUncreatableSection()
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexBaseAssetBeginInternalFormatUncreatableSection();
            });
        }
        public static void endInternalFormatUncreatableSection(bool flushPCTarget)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexBaseAssetEndInternalFormatUncreatableSection(flushPCTarget);
            });
        }

        public static bool isInternalFormatCreatable()
        {
            return SharpZalvabex.Common.callPInvokeFunc<bool>(() =>
        {
            return zalvabexBaseAssetIsInternalFormatCreatable();
        });
        }
        /// <summary>
        /// The GCHandle is only read here; it is freed elsewhere. If its target is not an
        /// Action&lt;string&gt;, the string is dropped. StringConv.New turns a zero str pointer
        /// into an empty string.
        /// </summary>
        private static void callbackMain(IntPtr str, int strLen, IntPtr ext)
        {
            //	handle within managed code.
            GCHandle h = GCHandle.FromIntPtr(ext);
            Action<string> callback = h.Target as Action<string>;
            if (callback != null)
            {
                callback(StringConv.New(str, strLen));
            }
        }
        private static void createAllAssetsInternalFormatWithCallback(Action<string> callback,
            SharpZalvabexPlatform.Target target
       )
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                // A normal, unpinned GCHandle keeps the callback alive and turns it into an
                // IntPtr. callbackMain turns that IntPtr back into the handle.
                IntPtr ptr = (IntPtr)GCHandle.Alloc(callback);
                zalvabexBaseAssetCreateAllAssetsInternalFormatWithCallback(s_callbackptr, ptr, (int)target);
                // Freed as soon as the native call returns, so the handle is valid only while that
                // call runs.
                GCHandle.FromIntPtr(ptr).Free();

            });
           
        }
        public static void createAllAssetsInternalFormat(Action<string> callback,
          SharpZalvabexPlatform.Target target)
        {
            // Public entry point; it forwards its arguments unchanged.
            createAllAssetsInternalFormatWithCallback(callback, target);
        }

        /// <summary>
        /// Defaults are kCompatible premultiplication and repeat wrapping on both axes. A null path
        /// goes to StringConv.convert as is, and Encoding.UTF8.GetBytes throws on null.
        /// reloadUncatalogedTexture substitutes an empty string instead.
        /// </summary>
        public static void registerUncatalogedTexture(
            string path
            , Guid textureGuid
            , SharpZalvabexGfx.PREMULTIPLIEDTYPE premultiplied = PREMULTIPLIEDTYPE.kCompatible
           , SharpZalvabexGfx.WRAPTYPE uWrap = WRAPTYPE.kREPEAT
           , SharpZalvabexGfx.WRAPTYPE vWrap = WRAPTYPE.kREPEAT

        )
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexBaseAssetRegisterUncatalogedTexture(StringConv.convert(path),
                GUID.ManagedGuidToNativeGuid(textureGuid), (int)premultiplied, (int)uWrap, (int)vWrap);
            });
        }


        public static void reloadUncatalogedTexture(
            string newPath
            , Guid textureGuid

        )
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                // A null path becomes "", which converts to a single terminator byte.
                zalvabexBaseAssetReloadUncatalogedTexture
                (StringConv.convert(newPath == null ? "" : newPath),
                 GUID.ManagedGuidToNativeGuid(textureGuid)
                 );
            });
        }
        /// <summary>
        /// Passes an empty path together with the GUID.
        /// </summary>
        public static void reloadUncatalogedTexture(Guid textureGuid)
        {
            reloadUncatalogedTexture("", textureGuid);
        }


        public static int getCountRequiredInternalFormatCreate(SharpZalvabexPlatform.Target target)
        {
            return SharpZalvabex.Common.callPInvokeFunc<int>(() =>
           {
               return zalvabexBaseAssetGetCountRequiredInternalFormatCreate(((int)target));
           });
        }

        public static void beginForceRawAssetFileSection()
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexBaseAssetBeginForceRawAssetFileSection();

            });
        }
        public static void endForceRawAssetFileSection()
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexBaseAssetEndForceRawAssetFileSection();

            });
        }
        public static void removeInternalFormatAssetFiles()
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexBaseAssetRemoveInternalFormatAssetFiles();

            });
        }
        /// <summary>
        /// Returns false without asking native code when creation is disabled, the texture is null,
        /// or its native pointer is zero. Only otherwise is the target-specific check made.
        /// isInternalFormatCreatable is itself wrapped in callPInvokeFunc, so that call nests
        /// inside this one.
        /// </summary>
        public static bool isInternalFormatFileCreateRequired(SharpZalvabexGfx.Texture tex, SharpZalvabexPlatform.Target target)
        {
            return SharpZalvabex.Common.callPInvokeFunc<bool>(() =>
           {
               if (!isInternalFormatCreatable())
               {
                   return false;
               }

               if (tex != null && tex._native != IntPtr.Zero)
               {
                   return zalvabexBaseAssetIsInternalFormatFileCreateRequiredTexture(tex._native, (int)target);
               }

               return false;
           });
        }
        /// <summary>
        /// Uses the same gating as the texture overload. getNativeModelDataPtr is called once for
        /// the test and again for the native call.
        /// </summary>
        public static bool isInternalFormatFileCreateRequired(SharpZalvabexGfx.ModelData mdl, SharpZalvabexPlatform.Target target)
        {
            return SharpZalvabex.Common.callPInvokeFunc<bool>(() =>
           {
               if (!isInternalFormatCreatable())
               {
                   return false;
               }

               if (mdl != null && mdl.getNativeModelDataPtr() != IntPtr.Zero)
               {
                   return zalvabexBaseAssetIsInternalFormatFileCreateRequiredModel(mdl.getNativeModelDataPtr(), (int)target);
               }

               return false;
           });
        }
        /// <summary>
        /// Does nothing and reports no error when creation is disabled or the texture has no native
        /// object.
        /// </summary>
        public static void createInternalFormatFile(SharpZalvabexGfx.Texture tex, SharpZalvabexPlatform.Target target)
        {
            SharpZalvabex.Common.callPInvoke(() =>
           {
               if (!isInternalFormatCreatable())
               {
                   return;
               }

               if (tex != null && tex._native != IntPtr.Zero)
               {
                   zalvabexBaseAssetCreateInternalFormatTexture(tex._native, (int)target);
               }
           });
        }
        /// <summary>
        /// Model counterpart of the texture overload, with the same silent no-op cases.
        /// </summary>
        public static void createInternalFormatFile(SharpZalvabexGfx.ModelData mdl, SharpZalvabexPlatform.Target target)
        {
            SharpZalvabex.Common.callPInvoke(() =>
           {
               if (!isInternalFormatCreatable())
               {
                   return;
               }

               if (mdl != null && mdl.getNativeModelDataPtr() != IntPtr.Zero)
               {
                   zalvabexBaseAssetCreateInternalFormatModel(mdl.getNativeModelDataPtr(), (int)target);
               }
           });
        }
        /// <summary>
        /// Returns null, not an empty array, when native code reports zero textures. Example: a
        /// first call returning 3 gives a three-element pointer array, the second call fills it,
        /// and three new Texture wrappers are built from those pointers.
        /// </summary>
        public static SharpZalvabexGfx.Texture[] findTexturesBoundAsNormal()
        {
            return SharpZalvabex.Common.callPInvokeFunc<SharpZalvabexGfx.Texture[]>(() =>
           {
               int size = zalvabexBaseAssetFindTexturesBoundAsNormal(null, 0);
               if (size == 0)
               {
                   return null;
               }
               IntPtr[] ptrs = new IntPtr[size];
               zalvabexBaseAssetFindTexturesBoundAsNormal(ptrs, size);
               SharpZalvabexGfx.Texture[] ret = new SharpZalvabexGfx.Texture[size];
               for (int i = 0; i < size; ++i)
               {
                   ret[i] = new SharpZalvabexGfx.Texture(ptrs[i]);
               }
               return ret;
           });
        }
    }
}
