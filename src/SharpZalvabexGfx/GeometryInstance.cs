/*
 * Wraps a native geometry instance, which pairs a GeomCluster with a MaterialInstance. It carries
 * per-instance display and pick IDs, visibility, picking and VAO flags, a material lookup and
 * extra command-buffer makers. There are two modes: the cluster-and-material constructor creates
 * the native object and owns it, while the IntPtr constructor only wraps an existing pointer and
 * never deletes it. Each accessor checks _native first, so after Dispose of an owning instance the
 * setters do nothing and the getters return 0, false or null.
 */
using System;
using System.Runtime.InteropServices;
namespace SharpZalvabexGfx
{
    /// <summary>
    /// Geometryインスタンス
    /// </summary>
    public class GeometryInstance : IDisposable
    {
        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexGfxGeometryInstanceCreate(IntPtr geomCluster, IntPtr materialInstance);

        /// <summary>
        /// True only when this wrapper created the native instance; Dispose deletes the native
        /// object only in that case.
        /// </summary>
        private bool ownptr;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="gc">ジオメトリクラスタ</param>
        /// <param name="m">マテリアルインスタンス</param>
        public GeometryInstance(GeomCluster gc, MaterialInstance m)
        {
            // Only the native pointers of the cluster and material are passed; this class keeps no
            // reference to the managed wrappers.
            _native = SharpZalvabex.Common.callPInvokeFunc(() => { return zalvabexGfxGeometryInstanceCreate(gc._native, m._native); });
            ownptr = true;
        }

        /// <summary>
        /// native object
        /// </summary>
        /// <param name="obj"></param>
        public GeometryInstance(IntPtr obj)
        {
            // ownptr stays false here, so Dispose leaves the wrapped native object alone and the
            // caller keeps ownership.
            _native = obj;
        }

        /// <summary>
        /// ネイティブ化したジオメトリインスタンス
        /// </summary>
        private IntPtr _native = IntPtr.Zero;

        /// <summary>
        /// ネイティブのポインタを取得する
        /// </summary>
        /// <returns>ネイティブポインタ</returns>
        public IntPtr getNativePtr()
        {
            // Returns IntPtr.Zero after an owning instance is disposed; a non-owning wrapper keeps
            // returning the wrapped pointer.
            return _native;
        }

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeometryInstanceDelete(IntPtr ptr);

        #region  IDisposable

        /// <summary>
        /// IDisposable.Dispose
        /// </summary>
        public void Dispose()
        {
            // No finalizer is declared, so the native instance is deleted only when Dispose is
            // called.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// IDisposable.Dispose
        /// </summary>
        /// <param name="disposing"></param>
        void Dispose(bool disposing)
        {
            // For a non-owning wrapper nothing happens and _native stays set, so the wrapper
            // remains usable after Dispose.
            if (ownptr && _native != IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexGfxGeometryInstanceDelete(_native);
                });

                _native = IntPtr.Zero;
            }
        }
        #endregion


        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeometryInstanceSetDisplayID(IntPtr ptr, uint id);

        /// <summary>
        /// 表示IDの設定
        /// </summary>
        /// <param name="id">ID</param>
        public void setDisplayID(uint id)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxGeometryInstanceSetDisplayID(_native, id);
            });

        }

        [DllImport("zalvabexCore.dll")]
        private static extern uint zalvabexGfxGeometryInstanceGetDisplayID(IntPtr ptr);

        /// <summary>
        /// 表示IDの取得
        /// </summary>
        /// <returns>表示ID</returns>
        public uint getDisplayID()
        {
            // 0 is also what a missing native object yields, so it cannot be told apart from a
            // real display ID of 0.
            if (_native == IntPtr.Zero) return 0;
            return SharpZalvabex.Common.callPInvokeFunc(() => { return zalvabexGfxGeometryInstanceGetDisplayID(_native); });
        }

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeometryInstanceSetPickupID(IntPtr ptr, ushort id);

        /// <summary>
        /// Pick ID の設定
        /// </summary>
        /// <param name="id">ID</param>
        public void setPickupID(ushort id)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxGeometryInstanceSetPickupID(_native, id);
            });

        }

        [DllImport("zalvabexCore.dll")]
        private static extern ushort zalvabexGfxGeometryInstanceGetPickupID(IntPtr ptr);

        /// <summary>
        /// Pick IDの取得
        /// </summary>
        /// <returns>Pick ID</returns>
        public ushort getPickupID()
        {
            // As with getDisplayID, a disposed or empty wrapper reports Pick ID 0.
            if (_native == IntPtr.Zero) return 0;
            return SharpZalvabex.Common.callPInvokeFunc(() => { return zalvabexGfxGeometryInstanceGetPickupID(_native); });
        }

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeometryInstanceSetVisibility(IntPtr ptr, bool flg);

        /// <summary>
        /// 表示の設定
        /// </summary>
        /// <param name="flg">true で表示</param>
        public void setVisibility(bool flg)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxGeometryInstanceSetVisibility(_native, flg);
            });

        }

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxGeometryInstanceGetVisibility(IntPtr ptr);

        /// <summary>
        /// 表示
        /// </summary>
        /// <returns>true で表示</returns>
        public bool getVisibility()
        {
            // A missing native object reports the instance as hidden.
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() => { return zalvabexGfxGeometryInstanceGetVisibility(_native); });
        }


        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeometryInstanceStopPickup(IntPtr ptr, bool flg);

        /// <summary>
        /// pickingを止める
        /// </summary>
        /// <param name="flg">true ならpickingを止める</param>
        public void stopPickup(bool flg)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxGeometryInstanceStopPickup(_native, flg);
            });

        }

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeometryInstanceUseVAO(IntPtr ptr, bool flg);

        /// <summary>
        /// 描画にVAOを利用するかどうか
        /// </summary>
        /// <param name="flg">true なら利用する</param>
        /// <remarks>
        /// 通常はVertexBufferが書き換わることがなく、またOpenGLしかレンダリングするサーフェスがないケースで利用される</remarks>
        public void useVAO(bool flg)
        {
            // The flag only affects drawing; per the remarks, leave it off for geometry whose
            // vertex buffer is rewritten, or call invaidateVAO after each data update.
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxGeometryInstanceUseVAO(_native, flg);
            });

        }
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeometryInstanceInvalidateVAO(IntPtr ptr);

        /// <summary>
        /// VAOをゾンビ化する
        /// </summary>
        /// <remarks>データの更新後、この関数を呼ぶ。
        /// 使用頻度が高い場合はVAOは利用しないでください。</remarks>
        public void invaidateVAO()
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxGeometryInstanceInvalidateVAO(_native);
            });

        }

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeometryInstanceBoundaryInvalidate(IntPtr ptr);

        /// <summary>
        /// バウンダリーを無効化する
        /// </summary>
        /// <remarks>ジオメトリが更新された場合は呼び出してください。</remarks>
        public void boundaryInvalidate()
        {
            // Pairs with GeomCluster.update, which writes new min/max corners; per the remark,
            // call this after the geometry changes so the instance does not keep old bounds.
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxGeometryInstanceBoundaryInvalidate(_native);
            });

        }

        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexGfxGeometryInstanceGetMaterialInstance(IntPtr ptr);

        /// <summary>
        /// マテリアルインスタンスの取得
        /// </summary>
        /// <returns>ネイティブマテリアルインスタンスポインタ</returns>
        public MaterialInstance getMaterialInstance()
        {
            // Each call builds a new MaterialInstance wrapper around the returned pointer, so two
            // calls give two distinct wrappers; null comes back both for a missing native instance
            // and for one without a material.
            if (_native == IntPtr.Zero) return null;
            IntPtr instance = SharpZalvabex.Common.callPInvokeFunc(() => { return zalvabexGfxGeometryInstanceGetMaterialInstance(_native); });
            if (instance != IntPtr.Zero) return new MaterialInstance(instance); else return null;
        }

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGeometryInstanceAddCommandBuffeMaker(IntPtr ptr, IntPtr live2d);

        /// <summary>
        /// ネイティブバッファ生成オブジェクトの追加
        /// </summary>
        /// <param name="maker"></param>
        public void addLive2DCommandBufferMaker(IntPtr maker)
        {
            // Both pointers must be non-zero; otherwise the maker is silently not added.
            if (_native == IntPtr.Zero) return;
            if (maker == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {

                zalvabexGfxGeometryInstanceAddCommandBuffeMaker(_native, maker);
            });

        }
    }
}
