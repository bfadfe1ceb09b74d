/*
 * Wraps one native light handle made by the core library and lets managed code set its look,
 * picking id, display id, selection and shadow settings. Every setter forwards its arguments
 * unchanged through Common.callPInvoke to the matching native function, and returns early once the
 * handle is zero. Dispose hands the handle back and zeroes it, so every later call does nothing.
 * getPhysicsObject exposes the same handle to the physics layer.
 */
using SharpZalvabex;
using SharpZalvabexPhysics;
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SharpZalvabexGfx
{
    /// <summary>
    /// Owns the handle it creates in its constructor; nothing else in this class sets _native to a
    /// non-zero value.
    /// </summary>
    public class LocalLight:IDisposable
    {
        #region PInvoke

        [DllImport("zalvabexCore.dll")]
        extern static IntPtr zalvabexGfxLocalLightCreate();

        /// <summary>
        /// The light handle is released through the physics object reference entry point, the same
        /// handle that getPhysicsObject wraps in a PhysicsObject.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexPhysicsPhysicsObjectRemoveRef(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxLocalLightSetType(IntPtr ptr, bool isPoint);

        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxLocalLightSetColor(IntPtr ptr, byte r, byte g, byte b);

        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxLocalLightSetIntensity(IntPtr ptr, float v);

        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxLocalLightSetAngle(IntPtr ptr, float inner, float outer);

        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxLocalLightSetRadius(IntPtr ptr, float radius);

        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxLocalLightSetPickupID(IntPtr ptr, uint id);

        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxLocalLightStopPickup(IntPtr ptr, bool flg);

        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxLocalLightSetDisplayID(IntPtr ptr, uint id);

        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxLocalLightSetSpecularScale(IntPtr ptr, float v);

        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxLocalLightSelect(IntPtr ptr, bool flg);

        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxLocalLightSetShadowEnabled(IntPtr ptr, bool enabled);
        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxLocalLightSetShadowBias(IntPtr ptr, float bias);
        #endregion

        /// <summary>
        /// Zero means the handle is not yet created or has been disposed; every public method
        /// checks it first.
        /// </summary>
        IntPtr _native = IntPtr.Zero;

        public LocalLight()
        {
            // The handle returned here is stored as is.
            _native = Common.callPInvokeFunc<IntPtr>(() =>
            {
                return zalvabexGfxLocalLightCreate();
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            // Only the first Dispose removes the reference; a second call finds the handle already
            // zero and skips the native call.
            if (_native != IntPtr.Zero)
            {
                Common.callPInvoke(() =>
                {
                    zalvabexPhysicsPhysicsObjectRemoveRef(_native);
                });
                // Clearing the field after the release turns every setter into a silent no-op and
                // makes getPhysicsObject return null.
                _native = IntPtr.Zero;
            }
        }

        public void setType(bool isPoint)
        {
            // After Dispose, setters return quietly instead of throwing.
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxLocalLightSetType(_native, isPoint);
            });
        }

        public void setColor(byte r, byte g, byte b)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxLocalLightSetColor(_native, r, g, b);
            });
        }

        public void setIntensity(float i)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxLocalLightSetIntensity(_native, i);
            });
        }

        /// <summary>
        /// Both angles go to native code as given, with no range check and no check that inner is
        /// below outer.
        /// </summary>
        public void setAngle(float inner, float outer)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxLocalLightSetAngle(_native, inner, outer);
            });
        }

        public void setRadius(float radius)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxLocalLightSetRadius(_native, radius);
            });
        }

        /// <summary>
        /// The UInt16 argument is widened to the native uint, so ids above 65535 cannot be set
        /// through this method.
        /// </summary>
        public void setPickupID(UInt16 id)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxLocalLightSetPickupID(_native, id);
            });
        }

        public void stopPickup(bool flg)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxLocalLightStopPickup(_native, flg);
            });
        }

        public void setDisplayID(UInt32 id)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxLocalLightSetDisplayID(_native, id);
            });
        }

        public void setSpecularScale(float v)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxLocalLightSetSpecularScale(_native, v);
            });
        }

        public void setShadowEnabled(bool enabled)
        {
            if (_native == IntPtr.Zero) return;
            // The expression-bodied lambda works like the block lambdas in the other setters.
            Common.callPInvoke(() => zalvabexGfxLocalLightSetShadowEnabled(_native, enabled));
        }
        public void setShadowBias(float bias)
        {
            if (_native == IntPtr.Zero) return;
            Common.callPInvoke(() => zalvabexGfxLocalLightSetShadowBias(_native, bias));
        }

        public void select(bool flg)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxLocalLightSelect(_native, flg);
            });
        }

        /// <summary>
        /// Each call builds a new PhysicsObject around the same native handle; it does not create a
        /// second light.
        /// </summary>
        public PhysicsObject getPhysicsObject()
        {
            // Returns null once the light has been disposed.
            if (_native == IntPtr.Zero) return null;
            return new PhysicsObject(_native);
        }

    }//LocalLight
}
