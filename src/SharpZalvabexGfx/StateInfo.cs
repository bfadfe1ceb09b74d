/*
 * Holds depth, stencil and color-write settings and passes them by value to native code, which
 * returns an integer handle for them. standard() gives the default state: depth test and write
 * with less-or-equal, stencil test off with always and keep, and all four color channels written.
 */
using SharpZalvabex;
using System.Runtime.InteropServices;

namespace SharpZalvabexGfx
{
    public struct StateInfo
    {
        /// <summary>
        /// The struct is marshaled by value in sequential layout, so the order and types of its
        /// fields define what native code reads. Adding or reordering fields changes that layout.
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxStateInfoGetHandle")]
        static extern int zalvabexGfxStateInfoGetHandle(StateInfo info);

        /// <summary>深度比較関数</summary>
		public FUNCTYPE depthFunc;
        /// <summary>ステンシル比較関数</summary>
		public FUNCTYPE stencilFunc;
        /// <summary>ステンシルテストに失敗</summary>
		public STENCILOP stencilOpFail;
        /// <summary>深度テストに失敗</summary>
		public STENCILOP stencilOpDepthFail;
        /// <summary>深度もステンシルもパス</summary>
		public STENCILOP stencilOpPass;
		/// <summary>
		/// A per-channel color write mask.
		/// </summary>
		public bool colorWriteR;
		public bool colorWriteG;
		public bool colorWriteB;
		public bool colorWriteA;
        /// <summary>深度テスト有効化</summary>
		public bool depthTest;
        /// <summary>深度の書き込み許可</summary>
		public bool depthWrite;
        /// <summary>ステンシルテスト有効化</summary>
		public bool stencilTest;
        /// <summary>ステンシルテストに使用する比較値</summary>
		public uint stencilRef;
        /// <summary>ステンシルテストに使用するマスク</summary>
		public uint stencilMask;

        public int getHandle()
        {
            // Copies this into a local because an anonymous method inside a struct can't capture
            // this.
            StateInfo tmp = this;
            return Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxStateInfoGetHandle(tmp);
            });
        }

        public static StateInfo standard()
        {
            return new StateInfo()
            {
                depthFunc = FUNCTYPE.kLEQUAL,
                stencilFunc = FUNCTYPE.kALWAYS,
                stencilOpFail = STENCILOP.kKEEP,
                stencilOpDepthFail = STENCILOP.kKEEP,
                stencilOpPass = STENCILOP.kKEEP,
                depthTest = true,
                depthWrite = true,
                stencilTest = false,
                stencilRef = 0,
                stencilMask = 0,
                colorWriteR = true,
                colorWriteG = true,
                colorWriteB = true,
                colorWriteA = true
            };
        }
    }
}
