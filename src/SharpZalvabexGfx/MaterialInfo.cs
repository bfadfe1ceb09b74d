/*
 * Reads the name and texture names of a material through the native graphics library, using a raw
 * handle that this class never frees. Each getter returns an empty string when the handle is zero.
 * Otherwise it runs the native call inside Common.callPInvoke, which fills a string pointer and a
 * length passed by ref. StringConv.New then turns that pointer and length into a managed string.
 * The getters share no state beyond the handle and can be called in any order.
 */
using System;
using System.Runtime.InteropServices;

using SharpZalvabexMath;
using SharpZalvabexBase;
using SharpZalvabex;

namespace SharpZalvabexGfx
{
    public class MaterialInfo
    {
        /// <summary>
        /// The pointer is stored without a check; a zero handle is caught in each getter rather
        /// than here.
        /// </summary>
        public MaterialInfo(IntPtr ptr)
        {
            _native = ptr;
        }
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxMaterialInfoGetName(IntPtr ptr, ref IntPtr name, ref int length);
        public string getName()
        {
            // A zero handle short-circuits to an empty string, so callers never get null and no
            // native call is made.
            if (_native == IntPtr.Zero) return "";

            // Both outputs start at zero, so if the native call writes nothing, StringConv.New
            // gets a zero pointer and zero length.
            IntPtr name = IntPtr.Zero;
            int length = 0;
            // The lambda captures name and length as variables, not copies, so the values the
            // native call writes through ref are visible here after callPInvoke returns.
            Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialInfoGetName(_native, ref name, ref length);
            });
            // The string is built from exactly the returned length, not by scanning for a
            // terminator.
            return StringConv.New(name, length);
        }

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxMaterialInfoGetDiffuseTextureName(IntPtr ptr, ref IntPtr name, ref int length);
        public string getDiffuseTextureName()
        {
            if (_native == IntPtr.Zero) return "";

            IntPtr name = IntPtr.Zero;
            int length = 0;
            Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialInfoGetDiffuseTextureName(_native, ref name, ref length);
            });
            return StringConv.New(name, length);
        }

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxMaterialInfoGetAmbientTextureName(IntPtr ptr, ref IntPtr name, ref int length);
        public string getAmbientTextureName()
        {
            if (_native == IntPtr.Zero) return "";

            IntPtr name = IntPtr.Zero;
            int length = 0;
            Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialInfoGetAmbientTextureName(_native, ref name, ref length);
            });
            return StringConv.New(name, length);
        }

        /// <summary>
        /// DllImport binds by method name, so this entry point name must match the native export
        /// character for character, whatever the public getter is called.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxMaterialInfoGetEimissionTextureName(IntPtr ptr, ref IntPtr name, ref int length);
        public string getEmissionTextureName()
        {
            if (_native == IntPtr.Zero) return "";

            IntPtr name = IntPtr.Zero;
            int length = 0;
            Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialInfoGetEimissionTextureName(_native, ref name, ref length);
            });
            return StringConv.New(name, length);
        }

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxMaterialInfoGetNormalTextureName(IntPtr ptr, ref IntPtr name, ref int length);
        public string getNormalTextureName()
        {
            if (_native == IntPtr.Zero) return "";

            IntPtr name = IntPtr.Zero;
            int length = 0;
            Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialInfoGetNormalTextureName(_native, ref name, ref length);
            });
            return StringConv.New(name, length);
        }

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxMaterialInfoGetSpecularTextureName(IntPtr ptr, ref IntPtr name, ref int length);
        public string getSpecularTextureName()
        {
            if (_native == IntPtr.Zero) return "";

            IntPtr name = IntPtr.Zero;
            int length = 0;
            Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialInfoGetSpecularTextureName(_native, ref name, ref length);
            });
            return StringConv.New(name, length);
        }

        /// <summary>
        /// Only borrowed: this class has no Dispose, and releasing the native object is left to
        /// whoever owns it.
        /// </summary>
        private IntPtr _native = IntPtr.Zero;
    };
}
