using SharpZalvabexBase;
using SharpZalvabexMath;
using System;

namespace SharpZalvabexGfx
{
    /// <summary>
    /// ネイティブのバッファに対応する
    /// </summary>
    public class InternalCommandBufferHandle
    {
        /// <summary>
        /// internal command buffer ptr
        /// </summary>
        public IntPtr _obj;
    }
}
