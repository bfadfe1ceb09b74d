/*
 * Creates a native grid primitive from a Material and lets the caller set its horizontal and
 * vertical division counts. The native pointer lives in the _native field inherited from
 * Primitive. Dispose releases it through zalvabexPhysicsPhysicsObjectRemoveRef and zeroes it,
 * after which setCount does nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace SharpZalvabexGfx
{
    /// <summary>
    /// Grid
    /// </summary>
    public class Grid : Primitive, IDisposable
    {
        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexGfxGridCreate(IntPtr mtl);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectRemoveRef(IntPtr ptr);

        /// <summary>
        /// グリッドの生成
        /// </summary>
        /// <param name="m">マテリアル</param>
        public Grid(Material m)
        {
            // Only m's native pointer is passed to the native grid constructor.
            _native = SharpZalvabex.Common.callPInvokeFunc(() => { return zalvabexGfxGridCreate(m._native); });

        }
        #region IDisposable Support
        /// <summary>
        /// IDisposable Support
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// IDisposable
        /// </summary>
        /// <param name="disposing"></param>
        void Dispose(bool disposing)
        {
            // Zeroing _native after the release makes a second Dispose a no-op.
            if (_native != IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexPhysicsPhysicsObjectRemoveRef(_native);
                });

                _native = IntPtr.Zero;
            }
        }
        #endregion

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGridSetCount(IntPtr ptr, uint h, uint v);

        /// <summary>
        /// 分割数の設定
        /// </summary>
        /// <param name="hcount">横方向の分割数</param>
        /// <param name="vcount">縦方向の分割数</param>
        public void setCount(uint hcount, uint vcount)
        {

            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {

                // Both counts are passed through unchanged as unsigned values; for example,
                // setCount(10, 4) asks for 10 horizontal and 4 vertical divisions.
                zalvabexGfxGridSetCount(_native, hcount, vcount);

            });
        }
    }
}
