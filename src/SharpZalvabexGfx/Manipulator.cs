/*
 * Drives a native transform manipulator through a pointer supplied by the caller. setOrigin
 * converts managed Transform objects into a packed interop struct array and passes it to native
 * code. begin takes a screen point and a forced id, and proc sends later points with the
 * transforms and then copies the values native code wrote into the pinned array back onto the
 * caller's Transform objects. end, hilight, visibility and axis queries act on the same pointer.
 * Each method returns early, or returns a fallback value, when the pointer is zero.
 */
using SharpZalvabex;
using SharpZalvabexMath;
using System;
using System.Runtime.InteropServices;

namespace SharpZalvabexGfx
{
    /// <summary>
    /// Not disposable: it never releases the pointer it holds.
    /// </summary>
    public class Manipulator
    {
        #region PInvoke
        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxManipulatorSetOrigin(IntPtr ptr, int mode, bool global, bool center, TransformSTR[] list, int count);
        [DllImport("zalvabexCore.dll")]
        extern static Vector3 zalvabexGfxManipulatorGetOrigin(IntPtr ptr);
        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxManipulatorBegin(IntPtr ptr, float x, float y, UInt16 forced);
        /// <summary>
        /// Takes a raw pointer rather than an array, so the struct values native code writes during
        /// the call land in the managed buffer that proc reads afterwards.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        extern unsafe static void zalvabexGfxManipulatorProc(IntPtr ptr, float x, float y, TransformSTR* list, int count);
        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxManipulatorEnd(IntPtr ptr);
        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxManipulatorHilight(IntPtr ptr, int pickupid);
        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxManipulatorSetScalePerWidth(IntPtr ptr, bool up);
        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxManipulatorHide(IntPtr ptr);
        [DllImport("zalvabexCore.dll")]
        extern static void zalvabexGfxManipulatorSetVisibility(IntPtr ptr, bool visibility);
        [DllImport("zalvabexCore.dll")]
        extern static int zalvabexGfxManipulatorGetTransformAxis(IntPtr ptr);
        #endregion

        #region structure

        /// <summary>
        /// The numbers match the int returned by the native axis query. getTransformAxis casts that
        /// int without a range check, so an unlisted value comes back as an unnamed enum value.
        /// </summary>
        public enum TransformAxis {
            X = 0,
            Y = 1,
            Z = 2,
            XY = 3,
            YZ = 4,
            ZX = 5,
            SCR = 6
        };

        /// <summary>
        /// Field order and packing must match the native struct, because arrays of it cross the
        /// interop boundary in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 16)]
        struct TransformSTR
        {
            public Vector3 translate;
            public Vector3 rotate;
            public Vector3 scale;
        };

        #endregion

        IntPtr _native = IntPtr.Zero;

        public Manipulator(IntPtr ptr)
        {
            _native = ptr;//これ本来はstaticなポインタなので解放は行わない
        }

        public void setOrigin(int mode, bool global, bool center, Transform[] list)
        {
            if (_native == IntPtr.Zero) return;

            // A null or empty list still reaches native code, with a null array and a count of
            // zero, so mode, global and center are sent without transforms.
            if (list == null || list.Length == 0)
            {
                zalvabexGfxManipulatorSetOrigin(_native, mode, global, center, null, 0);
                return;
            }
            // Copies only translate, rotate and scale. Three transforms, for example, give a
            // three-element array and a count of 3.
            TransformSTR[] transforms = new TransformSTR[list.Length];
            for (int i = 0; i < transforms.Length; i++)
            {
                transforms[i].translate = list[i].translate;
                transforms[i].rotate = list[i].rotate;
                transforms[i].scale = list[i].scale;
            }

            Common.callPInvoke(() =>
            {
                zalvabexGfxManipulatorSetOrigin(_native, mode, global, center, transforms, list.Length);
            });
        }

        public Vector3 getOrigin()
        {
            // With no pointer this returns Vector3.zero, which looks the same as a real origin at
            // zero.
            if (_native == IntPtr.Zero) return Vector3.zero;
            return Common.callPInvokeFunc<Vector3>(() =>
            {
                return zalvabexGfxManipulatorGetOrigin(_native);
            });
        }

        public void begin(float x, float y, UInt16 forceId)
        {
            if (_native == IntPtr.Zero) return;

            Common.callPInvoke(() =>
            {
                zalvabexGfxManipulatorBegin(_native, x, y, forceId);
            });
        }

        public unsafe void proc(float x, float y, Transform[] list)
        {
            if (_native == IntPtr.Zero) return;

            // Unlike setOrigin, an empty list here skips the native call entirely.
            if (list == null || list.Length == 0)
            {
                return;
            }
            TransformSTR[] transforms = new TransformSTR[list.Length];
            for (int i = 0; i < transforms.Length; i++)
            {
                transforms[i].translate = list[i].translate;
                transforms[i].rotate = list[i].rotate;
                transforms[i].scale = list[i].scale;
            }

            Common.callPInvoke(() =>
            {
                // Pinning keeps the array from moving while native code reads and writes through
                // the pointer.
                fixed(TransformSTR* ptr = transforms)
                    zalvabexGfxManipulatorProc(_native, x, y, ptr, list.Length);
            });

            // Overwrites the caller's transforms in place with the values native code left in the
            // array.
            for (int i = 0; i < transforms.Length; i++)
            {
                list[i].translate = transforms[i].translate;
                list[i].rotate = transforms[i].rotate;
                list[i].scale = transforms[i].scale;
            }
        }

        public void end()
        {
            if (_native == IntPtr.Zero) return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxManipulatorEnd(_native);
            });
        }

        public void hilight(int pickupid)
        {
            if(_native == IntPtr.Zero) return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxManipulatorHilight(_native, pickupid);
            });
        }

        public void setScalePerWidth(bool up)
        {
            if (_native == IntPtr.Zero) return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxManipulatorSetScalePerWidth(_native, up);
            });
        }

        public void hide()
        {
            if (_native == IntPtr.Zero) return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxManipulatorHide(_native);
            });
        }

        public void setVisibility(bool visibility)
        {
            if (_native == IntPtr.Zero) return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxManipulatorSetVisibility(_native, visibility);
            });
        }

        public TransformAxis getTransformAxis()
        {
            // With no pointer this returns ZX (5), the same value a real ZX result gives.
            if (_native == IntPtr.Zero) return TransformAxis.ZX;
            return (TransformAxis)Common.callPInvokeFunc<int>(() =>
            {
                return zalvabexGfxManipulatorGetTransformAxis(_native);
            });
        }
    }
}
