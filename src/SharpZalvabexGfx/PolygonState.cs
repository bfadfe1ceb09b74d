/*
 * Pairs a cull type with a polygon mode and asks native code for the handle that matches that
 * pair.
 */
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;
using SharpZalvabex;
namespace SharpZalvabexGfx
{
    public struct PolygonState
    {
        private CullType culltype;
        private PolygonMode polygonmode;
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxPolygonStateGetHandle")]
        private static extern int zalvabexGfxPolygonStateGetHandle(PolygonState ps);
        public PolygonState(CullType cull, PolygonMode pm)
        {
            culltype = cull;
            polygonmode = pm;
        }
        public int getHandle()
        {
            // A lambda inside a struct cannot capture this, so the struct is copied to a local and
            // passed by value.
            var tmp = this;
            return Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxPolygonStateGetHandle(tmp);
            });
        }
    }
}
