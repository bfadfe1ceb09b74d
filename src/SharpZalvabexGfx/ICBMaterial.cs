/*
 * Holds the render settings for a command-buffer draw (shader, blend, state, cull mode, polygon
 * mode and line width) plus a 256-byte uniform block. The block is pinned for the object's life so
 * its address, exposed as MaterialUniform, stays fixed for native code. writeUniform asks the
 * native shader to place a named float, vec2, vec3 or vec4 value into that block, and Dispose
 * unpins it.
 */
using SharpZalvabexBase;
using SharpZalvabexMath;
using System;
using System.Runtime.InteropServices;

namespace SharpZalvabexGfx
{
    /// <summary>
    /// ICBマテリアル
    /// </summary>
    public class ICBMaterial : IDisposable
    {
        /// <summary>
        /// pointer is the address of the pinned _materialUniform and is valid only until Dispose
        /// frees pinnedArray.
        /// </summary>
        GCHandle pinnedArray; IntPtr pointer;
        public Shader _shader;
        public BlendInfo _bi;
        public StateInfo _si;
        public CullType _cull;
        public PolygonMode _pm;
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxShaderSetParameterF(IntPtr shader, byte[] slotname, byte[] buffer, float f0, float f1, float f2, float f3);

        /// <summary>
        /// Set to 256 bytes by the constructor; every writeUniform passes the whole array to the
        /// native setter.
        /// </summary>
        public byte[] _materialUniform;
        /// <summary>
        /// 線のサイズ
        /// </summary>
        public float _lineWidth = 1.0f;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ICBMaterial()
        {
            _materialUniform = new byte[256];
            // Pinning stops the garbage collector from moving the array, so the address taken next
            // stays valid across native calls.
            pinnedArray = GCHandle.Alloc(_materialUniform, GCHandleType.Pinned);
            pointer = pinnedArray.AddrOfPinnedObject();
        }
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
            // The IsAllocated check makes a second Dispose do nothing; with no finalizer, the
            // array stays pinned until Dispose runs.
            if (pinnedArray.IsAllocated) pinnedArray.Free();
        }

        /// <summary>
        /// ユニフォームの書き込み
        /// </summary>
        /// <param name="name">シェーダ―変数名</param>
        /// <param name="v">値</param>
        public void writeUniform(string name,float v)
        {
            StringConv.convert(name);
            // Every overload needs _shader set; when its native pointer is zero the write is
            // skipped and the buffer is left unchanged.
            if (_shader.getShaderNativePtr() == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                // Unused components are passed as 0.
                zalvabexGfxShaderSetParameterF(_shader.getShaderNativePtr(), StringConv.convert(name), _materialUniform, v, 0.0f , 0.0f , 0.0f);
            });

        }

        /// <summary>
        /// ユニフォームの書き込み2
        /// </summary>
        /// <param name="name">シェーダ―変数名</param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void writeUniform(string name, float x, float y)
        {
            if (_shader.getShaderNativePtr() == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                // The name is converted to bytes on each call, and x and y fill the first two
                // components.
                zalvabexGfxShaderSetParameterF(_shader.getShaderNativePtr(), StringConv.convert(name), _materialUniform, x, y, 0.0f, 0.0f);
            });

        }

        /// <summary>
        /// ユニフォームの書き込み
        /// </summary>
        /// <param name="name">シェーダ―変数名</param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public void writeUniform(string name, float x, float y, float z)
        {
            if (_shader.getShaderNativePtr() == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxShaderSetParameterF(_shader.getShaderNativePtr(), StringConv.convert(name), _materialUniform, x, y, z, 0.0f);
            });

        }

        /// <summary>
        /// ユニフォームの書き込み4
        /// </summary>
        /// <param name="name">シェーダ―変数名</param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void writeUniform(string name, float x, float y , float z , float w)
        {
            if (_shader.getShaderNativePtr() == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxShaderSetParameterF(_shader.getShaderNativePtr(), StringConv.convert(name), _materialUniform, x, y,z,w);
            });

        }


        #endregion

        /// <summary>
        /// _materialUniformポインタ
        /// </summary>
        public IntPtr MaterialUniform { get => pointer; }

    }

}
