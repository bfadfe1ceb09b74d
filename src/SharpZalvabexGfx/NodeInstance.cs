/*
 * Wraps a native node pointer so callers can walk a node tree and read a node's world matrix. Each
 * navigation method asks native code for the related node and returns a fresh NodeInstance, or
 * null when this handle or the result is zero. A full walk is therefore getFirstChild followed by
 * getNextSibling until null. The wrapper never releases its pointer and holds no other state.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabexMath;
using SharpZalvabexBase;
using SharpZalvabex;
namespace SharpZalvabexGfx
{
    public class NodeInstance
    {
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxNodeInstanceGetParent")]
        private static extern IntPtr zalvabexGfxNodeInstanceGetParent(IntPtr nodeinstance);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxNodeInstanceGetFirstChild")]
        private static extern IntPtr zalvabexGfxNodeInstanceGetFirstChild(IntPtr nodeinstance);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxNodeInstanceGetNextSibling")]
        private static extern IntPtr zalvabexGfxNodeInstanceGetNextSibling(IntPtr nodeinstance);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxNodeInstanceGetWorldMatrix")]
        private static extern Matrix4 zalvabexGfxNodeInstanceGetWorldMatrix(IntPtr nodeinstance);

        /// <summary>
        /// Zero marks an empty wrapper, and every method checks it before calling native code.
        /// </summary>
        IntPtr _native = IntPtr.Zero;
        /// <summary>
        /// Stores the pointer as given. A zero pointer yields a wrapper whose methods return null
        /// or the identity matrix.
        /// </summary>
        public NodeInstance(IntPtr obj)
        {
            _native = obj;
        }
        public NodeInstance getParent()
        {
            if (_native == IntPtr.Zero)
            {
                return null;
            }
            IntPtr tmp = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxNodeInstanceGetParent(_native);
            });
            if (tmp == IntPtr.Zero)
            {
                return null;
            }
            // A new wrapper is made on every call, so two calls for the same parent give distinct
            // objects that are not reference-equal.
            return new NodeInstance(tmp);
        }
        public NodeInstance getFirstChild()
        {
            if (_native == IntPtr.Zero)
            {
                return null;
            }
            IntPtr tmp = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxNodeInstanceGetFirstChild(_native);
            });
            if (tmp == IntPtr.Zero)
            {
                return null;
            }
            return new NodeInstance(tmp);
        }
        /// <summary>
        /// Null from here ends a sibling walk, and so does an empty handle, which makes the two
        /// cases look the same to the caller.
        /// </summary>
        public NodeInstance getNextSibling()
        {
            if (_native == IntPtr.Zero)
            {
                return null;
            }
            IntPtr tmp = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxNodeInstanceGetNextSibling(_native);
            });
            if (tmp == IntPtr.Zero)
            {
                return null;
            }
            return new NodeInstance(tmp);
        }
        public Matrix4 getMatrix()
        {
            if (_native == IntPtr.Zero)
            {
                // An empty wrapper reports the identity matrix instead of calling native code.
                return Matrix4.identity();
            }
            return Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxNodeInstanceGetWorldMatrix(_native);
            });
        }
    }
}
