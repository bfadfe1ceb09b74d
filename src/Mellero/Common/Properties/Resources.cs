using System.Drawing;

namespace Mellero.Common.Properties
{
    internal static class Resources
    {
        internal static string str_warning = "Warning";
        internal static string str_noChange = "(No change)";

        /// <summary>
        /// Placeholder image for a texture that cannot be loaded: a new blank bitmap on each get.
        /// </summary>
        internal static Bitmap ErrorTexture
        {
            get { return new Bitmap(64, 64); }
        }
    }
}
