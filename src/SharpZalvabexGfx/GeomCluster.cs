/*
 * Wraps a native geometry-info object that describes one drawable cluster: a single submesh over a
 * vertex buffer, with a primitive type and bounding corners. The constructor creates it with
 * primitive code 3 and one empty submesh. update then points it at a VertexBuffer's native buffer,
 * sizes submesh 0 to the vertex count and copies the buffer's min/max corners, or detaches the
 * buffer when there is nothing to draw. Every method returns early once Dispose has zeroed
 * _native.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabexMath;
namespace SharpZalvabexGfx
{
    public class GeomCluster : IDisposable
    {
        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexGfxGeomInfoCreate(int primitive ,int submeshcount);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeomInfoSetSubMeshCount(IntPtr ptr , int count);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeomInfoSetSubMesh(IntPtr ptr, int submeshIndex , short materialIndex , uint indexStart , uint indexCount);

        public int _submeshIndex;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GeomCluster()
        {
            // Creation already takes primitive 3 and one submesh; the following calls set the
            // submesh count, an empty submesh 0 (material 0, start 0, count 0) and the primitive
            // explicitly.
            _native = SharpZalvabex.Common.callPInvokeFunc(() => { return zalvabexGfxGeomInfoCreate(3, 1); });
            SharpZalvabex.Common.callPInvoke(() => { zalvabexGfxGeomInfoSetSubMeshCount(_native, 1); });
            SharpZalvabex.Common.callPInvoke(() => { zalvabexGfxGeomInfoSetSubMesh(_native, 0,0,0,0); });
            SharpZalvabex.Common.callPInvoke(() => { zalvabexGfxGeomInfoSetPrimitive(_native, 3); });

        }

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeometryInfoDelete(IntPtr ptr);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeomInfoSetPrimitive(IntPtr ptr, int primitive);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeomInfoSetVertexBuffer(IntPtr ptr ,IntPtr vb , int vdh);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeomInfoSetMinMaxCorner(IntPtr ptr, Vector3 mincorner , Vector3 maxcorner);
        /// <summary>
        /// ジオメトリ情報のポインタ
        /// </summary>
        public IntPtr _native = IntPtr.Zero;

        #region IDisposable Support
        /// <summary>
        /// IDisposable.Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// IDisposable.Dispose
        /// </summary>
        /// <param name="disposing"></param>
        void Dispose(bool disposing)
        {
            // Deletes the native object once and zeroes the pointer, so later calls to any method
            // return early.
            if (_native != IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexGfxGeometryInfoDelete(_native);
                });


                _native = IntPtr.Zero;
            }
        }
        #endregion
        /// <summary>
        /// set primitive
        /// </summary>
        /// <param name="type"></param>
        public void setPrimitive(int type)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxGeomInfoSetPrimitive(_native, type);
            });

        }

        /// <summary>
        /// 各ジオメトリ更新時に呼ばれる
        /// </summary>
        /// <param name="invb">内部頂点バッファ</param>
        /// <param name="count">頂点数</param>
        public void update(VertexBuffer invb, int count)
        {
            if (_native == IntPtr.Zero) return;
            // Any of these three conditions means there is nothing to draw, so the vertex buffer
            // is cleared with descriptor handle -1 and submesh 0 is reset to zero indices.
            if (invb.getVertexDescriptorHandle() == -1 || invb.vbo == IntPtr.Zero || count == 0)
            {
                SharpZalvabex.Common.callPInvoke(() => { zalvabexGfxGeomInfoSetVertexBuffer(_native, IntPtr.Zero, -1); });
                SharpZalvabex.Common.callPInvoke(() => { zalvabexGfxGeomInfoSetSubMesh(_native, 0,0,0,0); });
            }
            else
            {
                SharpZalvabex.Common.callPInvoke(() => { zalvabexGfxGeomInfoSetVertexBuffer(_native, invb.vbo, invb.getVertexDescriptorHandle()); });
                // Submesh 0 uses material 0 and starts at index 0; for example, a count of 36
                // makes it cover indices 0 through 35.
                SharpZalvabex.Common.callPInvoke(() => { zalvabexGfxGeomInfoSetSubMesh(_native, 0, 0, 0, (uint)count); });
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    // Copies the VertexBuffer's six stored corner values into two Vector3s for the
                    // native bounding box.
                    zalvabexGfxGeomInfoSetMinMaxCorner(_native, new Vector3(invb.minCornerX, invb.minCornerY, invb.minCornerZ), new Vector3(invb.maxCornerX, invb.maxCornerY, invb.maxCornerZ));
                });
            }
        }

    }
}
