using System;

namespace SharpZalvabexGfx
{
    /// <summary>
    /// A font held by the native engine; SpriteBatch.drawText hands its pointer on.
    /// </summary>
    public class Font
    {
        IntPtr _native;

        public IntPtr getNativeFontPtr()
        {
            return _native;
        }
    }
}
