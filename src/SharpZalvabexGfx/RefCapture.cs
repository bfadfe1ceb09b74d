/*
 * Captures from a given position into a file, keeping the game view's handle referenced while its
 * raw pointer is in native use.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;
using SharpZalvabexMath;
using SharpZalvabexBase;
using SharpZalvabex;
namespace SharpZalvabexGfx
{
    public class RefCapture
    {
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxRefCaptureCapture")]
        private static extern void zalvabexGfxRefCaptureCapture([In] byte[] path, IntPtr gameview, Vector3 position, int size);
        public static void captureToFile(string path, GameView gameview, SharpZalvabexMath.Vector3 pos, int size)
        {
            bool success = false;
            try
            {
                // success becomes true only if the reference was added. Without it the capture is
                // skipped and no error is raised.
                gameview.DangerousAddRef(ref success);
                if (success)
                {
                    IntPtr rawHandle = gameview.DangerousGetHandle();
                    Common.callPInvoke(() =>
                    {
                        zalvabexGfxRefCaptureCapture(StringConv.convert(path), rawHandle, new SharpZalvabexMath.Vector3(pos.x, pos.y, pos.z), size);
                    });
                }
            }
            finally
            {
                // The release runs in finally and only after a successful add, so an exception
                // during the capture still drops the reference exactly once.
                if (success)
                {
                    gameview.DangerousRelease();
                }
            }
        }
    }
}
