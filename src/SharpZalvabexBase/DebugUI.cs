/*
 * Exposes two native debug-overlay calls: one clears all develop hints, and one adds a hint string
 * with a background and a text color.
 */
using System.Runtime.InteropServices;
using SharpZalvabexGfx;

#pragma warning disable IDE1006

namespace SharpZalvabexBase
{
    public class DebugUI
    {
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseDebugUIClearDevelopHint();

        /// <summary>
        /// Colors are passed by value in the layout of SharpZalvabexGfx.Color.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseDebugUIAddDevelopHint(

           byte[] msg,
           Color bg,
           Color text
        );
        public static void clearDevelopHint()
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexBaseDebugUIClearDevelopHint();
            });

        }
        /// <summary>
        /// The hint goes through StringConv.convert as null-terminated UTF-8. A null hint throws
        /// there, before any native call is made.
        /// </summary>
        public static void addDevelopHint(string hint, Color bgColor, Color textColor)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexBaseDebugUIAddDevelopHint(
                    StringConv.convert(hint),
                    bgColor,
                    textColor
                    );
            });

        }
    }
}
