/*
 * Exposes static, process-wide calls into the native graphics driver. initialize selects and sets
 * up the driver by name, two queries report its capabilities, and flushTextureTrashBox empties its
 * texture trash box. Per the remarks, initialize must run before any other graphics use.
 */
using System.Runtime.InteropServices;
using SharpZalvabexBase;

namespace SharpZalvabexGfx
{
    /// <summary>
    /// ネイティブグラフィックドライバ
    /// </summary>
    public class GfxDriver
    {

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGfxDriverInitialize(byte[] name);

        /// <summary>
        /// ドライバの初期化
        /// </summary>
        /// <param name="name">ドライバ名</param>
        /// <remarks>
        /// 初期化前にSharpKmyのグラフィックを使うと動かなくなります。
        /// ネイティブのグラフィックライブラリの初期化を行っています。
        /// </remarks>
        public static void initialize(string name)
        {
            // The name is converted to a byte array by StringConv.convert before crossing into
            // native code, which takes it as byte[].
            SharpZalvabex.Common.callPInvoke(() => { zalvabexGfxGfxDriverInitialize(SharpZalvabexBase.StringConv.convert(name)); });
        }

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxGfxDriverIsEnableCopyTextureToTexture();

        /// <summary>
        /// テクスチャtoテクスチャのコピー性
        /// </summary>
        /// <returns></returns>
        public static bool isEnableCopyTextureToTexture()
        {
            // Callers can check this before attempting a texture-to-texture copy; like the other
            // queries, it reports on the driver that initialize set up.
            return SharpZalvabex.Common.callPInvokeFunc(() => { return zalvabexGfxGfxDriverIsEnableCopyTextureToTexture(); });
        }

        /// <summary>
        /// Y軸の原点フラグ
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// DirectXとGLはYの原点が異なるのでそれを吸収するため
        /// </remarks>
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxGfxDriverIsRenderAxisYBottomOrigin();
        public static bool isRenderAxisYBottomOrigin()
        {
            // The answer depends on which driver initialize selected, so query it only after
            // initialization.
            return SharpZalvabex.Common.callPInvokeFunc(() => { return zalvabexGfxGfxDriverIsRenderAxisYBottomOrigin(); });
        }



        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxGfxDriverFlushTextureTrasnBox();

        /// <summary>
        /// テクスチャトレッシュボックスをクリアする
        /// </summary>
        public static void flushTextureTrashBox()
        {
            SharpZalvabex.Common.callPInvoke(() => { zalvabexGfxGfxDriverFlushTextureTrasnBox(); });
        }
    }
}
