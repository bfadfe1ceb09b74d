/*
 * Exposes two static hooks that pass a file path to native code, one named for before a reimport
 * and one for after. Nothing here enforces that the two are paired or called in order.
 */
using System.Runtime.InteropServices;
using SharpZalvabexBase;
using SharpZalvabex;
namespace SharpZalvabexGfx
{
    public class ParticleRoot
    {
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxGfxDriverEffekseerPreReimport")]
        private static extern void zalvabexGfxGfxDriverEffekseerPreReimport([In] byte[] path);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxGfxDriverEffekseerPostReimport")]
        private static extern void zalvabexGfxGfxDriverEffekseerPostReimport([In] byte[] path);

        /// <summary>
        /// The path goes through StringConv.convert and is passed as a byte array.
        /// </summary>
        public static void preReimport(string path)
        {
            Common.callPInvoke(() =>
            {
                zalvabexGfxGfxDriverEffekseerPreReimport(StringConv.convert(path));
            });
        }
        public static void postReimport(string path)
        {
            Common.callPInvoke(() =>
            {
                zalvabexGfxGfxDriverEffekseerPostReimport(StringConv.convert(path));
            });
        }

    }
}
