/*
 * Lets managed code draw into the game view. Constructing an instance registers a native draw hook
 * that carries a GCHandle to the instance. When native code fires the hook, the static callback
 * turns that handle back into the instance and calls its virtual gameviewHookDraw with a wrapped
 * command buffer and the hook point. Subclasses override gameviewHookDraw, and Dispose unregisters
 * the hook and releases the handle.
 */
using SharpZalvabexMath;
using System;
using System.Runtime.InteropServices;

namespace SharpZalvabexGfx
{
    /// <summary>
    /// GameViewDrawHook
    /// </summary>
    public class GameViewDrawHook : IDisposable
    {
        internal delegate void DrawHookCallback(IntPtr ptr, IntPtr icb, GameViewDrawHookPoint point);
        /// <summary>
        /// Kept in a static field so the delegate, whose function pointer native code holds for
        /// every hook, is not garbage-collected.
        /// </summary>
        internal static DrawHookCallback s_drawHookCallback = new DrawHookCallback(callback);
        /// <summary>
        /// gamevieDrawhookコールバック化
        /// </summary>
        /// <param name="ptr"></param>
        /// <param name="icb"></param>
        /// <param name="point"></param>
        static void callback(IntPtr ptr, IntPtr icb, GameViewDrawHookPoint point)
        {
            // ptr is the body pointer passed at creation, so it resolves to the GameViewDrawHook
            // that registered this hook.
            var gdh = (GCHandle.FromIntPtr(ptr)).Target as GameViewDrawHook;
            {
                InternalCommandBuffer icmdbuffer = new InternalCommandBuffer(icb);
                gdh.gameviewHookDraw(icmdbuffer, point);
            }
        }
        GCHandle handle;
        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexGfxGameViewCreateNativeDrawHook(DrawHookCallback callback, IntPtr body);
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GameViewDrawHook()
        {

            // A normal, unpinned handle keeps this object reachable while native code holds its
            // address, until Dispose frees it.
            handle = GCHandle.Alloc(this);
            _ptr = GCHandle.ToIntPtr(handle);
            _native = SharpZalvabex.Common.callPInvokeFunc(() => { return zalvabexGfxGameViewCreateNativeDrawHook(s_drawHookCallback, _ptr); });
        }

        internal IntPtr _ptr;

        /// <summary>
        /// GameView描画フックイベント
        /// </summary>
        /// <param name="icb">internal command buffer</param>
        /// <param name="point">フックポイント</param>
        public virtual void gameviewHookDraw(InternalCommandBuffer icb, GameViewDrawHookPoint point)
        {
        }

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGameViewDeleteNativeDrawHook(IntPtr ptr);
        internal IntPtr _native;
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
        /// IDisposable.
        /// </summary>
        /// <param name="disposing"></param>
        void Dispose(bool disposing)
        {
            // _native is zeroed afterwards, so a second Dispose does nothing.
            if (_native != IntPtr.Zero)
            {
                handle.Free();
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexGfxGameViewDeleteNativeDrawHook(_native);
                });

                _native = IntPtr.Zero;
            }
        }
        #endregion
    }
}
