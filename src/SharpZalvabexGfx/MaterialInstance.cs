/*
 * Wraps a native material instance, which is a per-use copy of a Material whose named parameters
 * can be set and whose animation can be stepped. An instance either wraps an existing handle
 * without owning it, or is created from a Material and owns the result. Dispose deletes the native
 * object only when it is owned, then zeroes the handle. Every other method first checks for a zero
 * handle and quietly does nothing, or returns null, after disposal. Each native call goes through
 * Common.callPInvoke or callPInvokeFunc.
 */
using System;
using System.Runtime.InteropServices;

using SharpZalvabexMath;
using SharpZalvabexBase;
using SharpZalvabex;

namespace SharpZalvabexGfx
{
    public class MaterialInstance
    {
        /// <summary>
        /// Public so that other wrappers can pass the handle to native calls; zero means disposed
        /// or never set.
        /// </summary>
        public IntPtr _native = IntPtr.Zero;
        /// <summary>
        /// Decides whether Dispose may delete the native object; only the Material constructor sets
        /// it.
        /// </summary>
        private bool _ownptr = false;
        /// <summary>
        /// Borrowing constructor: the handle stays unowned, so Dispose leaves the native object
        /// alone.
        /// </summary>
        public MaterialInstance(IntPtr obj)
        {
            _native = obj;
        }
        
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexGfxMaterialInstanceCreateFromMaterial(IntPtr mtl);

        /// <summary>
        /// Reads mtl._native directly, so a null mtl throws NullReferenceException before any
        /// native call.
        /// </summary>
        public MaterialInstance(Material mtl)
        {
            _native = Common.callPInvokeFunc(() =>
            {
                return  zalvabexGfxMaterialInstanceCreateFromMaterial(mtl._native);
            });
            // Set only after creation returns, which marks the new native object for deletion in
            // Dispose.
            _ownptr = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the garbage collector is told not to finalize this
            // object.
            GC.SuppressFinalize(this);
        }

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxMaterialInstanceDelete(IntPtr ptr);
        /// <summary>
        /// The disposing argument is not consulted; deletion depends only on a nonzero handle and
        /// ownership.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (_native != IntPtr.Zero&& _ownptr)
            {
                Common.callPInvoke(() =>
                {
                    zalvabexGfxMaterialInstanceDelete(_native);
                });
                // Zeroing the handle makes a second Dispose a no-op and turns later setters into
                // no-ops instead of calls on a freed object.
                _native = IntPtr.Zero;
            }
        }

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxMaterialInstanceSetInteger(IntPtr ptr, Byte[] name, int v);
        /// <summary>
        /// The parameter name is converted to a byte array on every call and passed with the value;
        /// the native side looks the parameter up by that name.
        /// </summary>
        public void setInteger(string name, int v)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialInstanceSetInteger(_native, StringConv.convert(name), v);
            });
        }


        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxMaterialInstanceSetFloat(IntPtr ptr, Byte[] name, float v);
        public void setFloat(string name, float v)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialInstanceSetFloat(_native, StringConv.convert(name), v);
            });
        }

        /// <summary>
        /// Vector2, Vector3 and Color are passed by value, so their managed field layout is exactly
        /// what the native function receives.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxMaterialInstanceSetVector2(IntPtr ptr, Byte[] name, Vector2 v);
        public void setVector2(string name, Vector2 v)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialInstanceSetVector2(_native, StringConv.convert(name), v);
            });
        }

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxMaterialInstanceSetVector3(IntPtr ptr, Byte[] name, Vector3 v);
        public void setVector3(string name, Vector3 v)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialInstanceSetVector3(_native, StringConv.convert(name), v);
            });
        }

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxMaterialInstanceSetColor(IntPtr ptr, Byte[] name, Color v);
        public void setColor(string name, Color v)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialInstanceSetColor(_native, StringConv.convert(name), v);
            });
        }

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxMaterialInstanceUpdateAnimation(IntPtr ptr, float delta);
        /// <summary>
        /// Steps the instance's animation by delta, in whatever time unit the native side expects.
        /// </summary>
        public void updateAnimation(float delta)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialInstanceUpdateAnimation(_native, delta);
            });
        }
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexGfxMaterialInstanceGetBaseMaterial(IntPtr ptr);
        /// <summary>
        /// Each call returns a new Material wrapper around the pointer the native call returns,
        /// constructed with false as its second argument; a disposed instance returns null.
        /// </summary>
        public Material getBaseMaterial()
        {
            if (_native == IntPtr.Zero) return null;

            return new Material(Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialInstanceGetBaseMaterial(_native);
            }),false);
        }


    };
}
