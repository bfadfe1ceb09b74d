/*
 * Builds a four-vertex primitive on a material and fills its vertices from managed data.
 * setVertices converts each input vertex into the marshaled PNTC layout, adds a fixed normal and
 * hands the array to native code. Dispose drops the native reference through the physics-object
 * release entry point and zeroes the handle inherited from Primitive.
 */
using System;
using System.Drawing;
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;
using SharpZalvabexMath;
using SharpZalvabexBase;
using SharpZalvabex;
namespace SharpZalvabexGfx
{
    public class Plane : Primitive, IDisposable
    {
        /// <summary>
        /// Field order defines the marshaled layout that native code reads, so reordering fields
        /// changes what it receives.
        /// </summary>
        private struct PNTC
        {
            public Vector3 m_position;
            public Color m_color;
            public Vector2 m_uv;
            public Vector3 m_normal;
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxPrimitiveCreate")]
        private static extern IntPtr zalvabexGfxPrimitiveCreate(IntPtr material);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxPlaneSetVertices")]
        private static extern void zalvabexGfxPlaneSetVertices(IntPtr physicsobject, PNTC[] list);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsObjectRemoveRef")]
        private static extern void zalvabexPhysicsPhysicsObjectRemoveRef(IntPtr ptr);


        /// <summary>
        /// m must not be null, because its handle is read directly.
        /// </summary>
        public Plane(Material m)
        {
            _native = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxPrimitiveCreate(m._native);
            });
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(_native);
        }
        private void Dispose(bool disposing)
        {
            if (_native != IntPtr.Zero)
            {
                Common.callPInvoke(() =>
                {
                    // The release goes through the physics-object entry point even though creation
                    // used the primitive one.
                    zalvabexPhysicsPhysicsObjectRemoveRef(_native);
                });
                _native = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Reads exactly the first four entries. A shorter array throws IndexOutOfRangeException,
        /// and extra entries are ignored. Every normal is set to (0, 0, 1) whatever the input.
        /// </summary>
        public void setVertices(VertexPositionTextureColor[] list)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            PNTC[] tmp = new PNTC[4];
            for (int i = 0; i < 4; i++)
            {
                tmp[i].m_position = new Vector3(list[i].pos.x, list[i].pos.y, list[i].pos.z);
                tmp[i].m_color = new Color(list[i].color.r, list[i].color.g, list[i].color.b, list[i].color.a);
                tmp[i].m_uv = new Vector2(list[i].tc.x, list[i].tc.y);
                tmp[i].m_normal = new Vector3(0.0f, 0.0f, 1.0f);
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxPlaneSetVertices(_native, tmp);
            });
        }
    }
}
