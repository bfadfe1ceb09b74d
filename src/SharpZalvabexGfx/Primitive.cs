/*
 * Base for native-backed drawable primitives. Subclasses such as Plane store the native pointer in
 * _native, and these methods forward visibility, posture, display and pickup IDs, hidden drawing,
 * colour override and opacity to it. Each method does nothing, or returns null, while the handle
 * is zero. Display ID, pickup ID and pickup stopping are sent to physics-object entry points with
 * the same pointer.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabexMath;
using SharpZalvabexBase;
using SharpZalvabex;
namespace SharpZalvabexGfx
{
    public class Primitive
    {
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxPrimitiveSetVisibility")]
        private static extern void zalvabexGfxPrimitiveSetVisibility(IntPtr ptr, bool flg);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxPrimitiveSetPosture")]
        private static extern void zalvabexGfxPrimitiveSetPosture(IntPtr ptr, Matrix4 mtx);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsObjectSetDisplayID")]
        private static extern void zalvabexPhysicsPhysicsObjectSetDisplayID(IntPtr ptr, uint displayID);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsObjectSetPickupID")]
        private static extern void zalvabexPhysicsPhysicsObjectSetPickupID(IntPtr ptr, System.UInt16 displayID);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsObjectStopPickup")]
        private static extern void zalvabexPhysicsPhysicsObjectStopPickup(IntPtr ptr, bool flg);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxPrimitiveSetDrawHidden")]
        private static extern void zalvabexGfxPrimitiveSetDrawHidden(IntPtr ptr, bool flg);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxPrimitiveSetOverrideColor")]
        private static extern void zalvabexGfxPrimitiveSetOverrideColor(IntPtr ptr, Color color);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxPrimitiveSetOpacityMultiplier")]
        private static extern void zalvabexGfxPrimitiveSetOpacityMultiplier(IntPtr ptr, float v);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxPrimitiveGetMaterialInstance")]
        private static extern IntPtr zalvabexGfxPrimitiveGetMaterialInstance(IntPtr ptr);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxPrimitiveGetGeometryInstance")]
        private static extern IntPtr zalvabexGfxPrimitiveGetGeometryInstance(IntPtr ptr);

        /// <summary>
        /// Protected so subclasses can set it at construction and clear it on release. Zero means
        /// there is no native object.
        /// </summary>
        protected IntPtr _native = IntPtr.Zero;

        public void setVisibility(bool flg)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxPrimitiveSetVisibility(_native, flg);
            });

        }
        /// <summary>
        /// The matrix is passed by value and nothing is stored on the managed side, so there is no
        /// matching getter.
        /// </summary>
        public void setPosture(Matrix4 posture)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxPrimitiveSetPosture(_native, posture);
            });
        }
        /// <summary>
        /// Goes through the physics-object setter, not a primitive one.
        /// </summary>
        public void setDisplayID(uint id)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexPhysicsPhysicsObjectSetDisplayID(_native, id);
            });
        }
        public void setPickupID(UInt16 id)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexPhysicsPhysicsObjectSetPickupID(_native, id);
            });
        }
        /// <summary>
        /// The flag is passed straight through; true and false are both forwarded.
        /// </summary>
        public void stopPickup(bool flg)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexPhysicsPhysicsObjectStopPickup(_native, flg);
            });
        }
        public void setDrawHidden(bool flg)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxPrimitiveSetDrawHidden(_native, flg);
            });
        }
        /// <summary>
        /// The four floats are packed into one Color on each call. No clamping happens here, so
        /// values outside 0 to 1 pass through unchanged.
        /// </summary>
        public void setOverrideColor(float r, float g, float b, float a)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxPrimitiveSetOverrideColor(_native, new Color(r, g, b, a));
            });
        }
        /// <summary>
        /// The multiplier is forwarded unchanged, with no range check here.
        /// </summary>
        public void setOpacityMultiplier(float p)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxPrimitiveSetOpacityMultiplier(_native, p);
            });
        }
        /// <summary>
        /// Returns null for an empty handle or when native code returns zero. Otherwise each call
        /// returns a new MaterialInstance wrapper, so repeated calls give distinct objects.
        /// </summary>
        public MaterialInstance getMaterialInstance()
        {
            if (_native == IntPtr.Zero)
            {
                return null;
            }
            IntPtr tmp = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxPrimitiveGetMaterialInstance(_native);
            });
            if (tmp != IntPtr.Zero)
            {
                return new MaterialInstance(tmp);
            }
            return null;
        }
        /// <summary>
        /// Follows the same pattern as getMaterialInstance, for the geometry instance.
        /// </summary>
        public GeometryInstance getGeometryInstance()
        {
            if (_native == IntPtr.Zero)
            {
                return null;
            }
            IntPtr tmp = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxPrimitiveGetGeometryInstance(_native);
            });
            if (tmp != IntPtr.Zero)
            {
                return new GeometryInstance(tmp);
            }
            return null;
        }
    }

}
