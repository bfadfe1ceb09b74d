/*
 * Wraps one native particle effect instance and forwards control calls to it: create it from a
 * path and display ID, start it with a transform, stop, pause, show or hide it, move it, and query
 * its bounds, lifetime and state. Every instance method first checks the native handle. Once the
 * handle is zero, after Dispose or Release, each method does nothing or returns a default. Scale
 * is kept on the managed side and only sent with posture updates. The static ParticleInitialize
 * and ParticleFinalize wrap module-wide native calls that take no instance.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;
using SharpZalvabexMath;
using SharpZalvabexBase;
using SharpZalvabex;

namespace SharpZalvabexGfx
{
    public class ParticleInstance : IDisposable
    {
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxGfxDriverEffekseerSetInitializeParam")]
        private static extern void zalvabexGfxGfxDriverEffekseerSetInitializeParam(int maxinstance, int maxsquare);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInitialize")]
        private static extern void zalvabexGfxParticleInitialize();
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleFinalize")]
        private static extern void zalvabexGfxParticleFinalize();
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceCreate")]
        private static extern IntPtr zalvabexGfxParticleInstanceCreate([In] byte[] path, uint displayID, bool useEfkTransformSetting);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceRemoveRef")]
        private static extern void zalvabexGfxParticleInstanceRemoveRef(IntPtr instance);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceStart")]
        private static extern void zalvabexGfxParticleInstanceStart(IntPtr instance, Matrix4 matrix, float prewarmSec);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceStopImmediate")]
        private static extern void zalvabexGfxParticleInstanceStopImmediate(IntPtr instance);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceStopEmission")]
        private static extern void zalvabexGfxParticleInstanceStopEmission(IntPtr instance);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstancePause")]
        private static extern void zalvabexGfxParticleInstancePause(IntPtr instance, bool flg);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceSetVisibility")]
        private static extern void zalvabexGfxParticleInstanceSetVisibility(IntPtr instance, bool flg);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceSetDisplayID")]
        private static extern void zalvabexGfxParticleInstanceSetDisplayID(IntPtr instance, uint id);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceGetMaxLifeTime")]
        private static extern float zalvabexGfxParticleInstanceGetMaxLifeTime(IntPtr instance);
        /// <summary>
        /// The native function returns a one-byte bool, hence the I1 marshaling; default bool
        /// marshaling would read four bytes.
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceGetUseDirection")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxParticleInstanceGetUseDirection(IntPtr instance);
        /// <summary>
        /// Public flag set only by the three-argument constructor; the two-argument constructor
        /// leaves it false. Nothing in this class reads it back.
        /// </summary>
        public bool useEfkTransform = false;
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceIsAlive")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxParticleInstanceIsAlive(IntPtr instance);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceSetColor")]
        private static extern void zalvabexGfxParticleInstanceSetColor(IntPtr instance, Color color);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceGetLegacyRoot")]
        private static extern IntPtr zalvabexGfxParticleInstanceGetLegacyRoot(IntPtr instance);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceSetTarget")]
        private static extern void zalvabexGfxParticleInstanceSetTarget(IntPtr instance, Vector3 target);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceStopPickup")]
        private static extern void zalvabexGfxParticleInstanceStopPickup(IntPtr instnace, bool stop);

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceSetPickupID")]
        private static extern void zalvabexGfxParticleInstanceSetPickupID(IntPtr instnace, System.UInt16 id);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceSetPosture")]
        private static extern void zalvabexGfxParticleInstanceSetPosture(IntPtr instance, Matrix4 mtx, float scale);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceGetPhysicsObject")]
        private static extern IntPtr zalvabexGfxParticleInstanceGetPhysicsObject(IntPtr instance);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceGetBound")]
        private static extern void zalvabexGfxParticleInstanceGetBound(IntPtr instance, out Vector3 min, out Vector3 max);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceGetBoundOne")]
        private static extern void zalvabexGfxParticleInstanceGetBoundOne(IntPtr instance, out Vector3 min, out Vector3 max);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxParticleInstanceReset")]
        private static extern void zalvabexGfxParticleInstanceReset(IntPtr instance);
        /// <summary>
        /// Native handle. Zero means the object was never created or is already released, and every
        /// method checks it.
        /// </summary>
        IntPtr _native = IntPtr.Zero;
        /// <summary>
        /// Scale sent by setPosture. It starts at 1 and changes only through setScale.
        /// </summary>
        float mScale = 1.0f;


        /// <summary>
        /// Same as the three-argument constructor with useEfkTransformSetting false. If native
        /// creation returns zero, the object stays empty and every call is a no-op.
        /// </summary>
        public ParticleInstance(string path, uint displayID)
        {
            _native = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxParticleInstanceCreate(StringConv.convert(path), displayID, false);
            });
        }

        public ParticleInstance(string path, uint displayID, bool useEfkTransformSetting)
        {
            _native = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxParticleInstanceCreate(StringConv.convert(path), displayID, useEfkTransformSetting);
            });
            useEfkTransform = useEfkTransformSetting;
        }
        /// <summary>
        /// A second call does nothing, because the first call zeroes the handle.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The disposing flag is not consulted. The native reference is dropped once, and the
        /// handle is zeroed so later calls skip native code.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_native != IntPtr.Zero)
            {
                Common.callPInvoke(() =>
                {
                    zalvabexGfxParticleInstanceRemoveRef(_native);
                });
                _native = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The prewarm value is multiplied by 60 before it reaches native code, so 0.5 is sent as
        /// 30 and 2 is sent as 120.
        /// </summary>
        public void start(Matrix4 mtx, float prewarm)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstanceStart(_native, mtx, prewarm * 60.0f);
            });

        }
        /// <summary>
        /// This overload stops immediately, the same as stopEmission(true), and does not use the
        /// emission-only stop.
        /// </summary>
        public void stopEmission()
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstanceStopImmediate(_native);
            });
        }
        /// <summary>
        /// True ends the effect at once through StopImmediate. False calls StopEmission instead.
        /// </summary>
        public void stopEmission(bool immediate)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            if (immediate == true)
            {
                Common.callPInvoke(() =>
                {
                    zalvabexGfxParticleInstanceStopImmediate(_native);
                });
            }
            else
            {
                Common.callPInvoke(() =>
                {
                    zalvabexGfxParticleInstanceStopEmission(_native);
                });
            }
        }
        /// <summary>
        /// The current mScale is sent with the matrix, so a setScale call only takes effect at the
        /// next setPosture.
        /// </summary>
        public void setPosture(Matrix4 mtx)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstanceSetPosture(_native, mtx, mScale);
            });
        }
        public void draw(Render tgt)
        {
        }
        /// <summary>
        /// Unlike Dispose, this resets the native instance before dropping the reference.
        /// Afterwards the handle is zero, so both Release and Dispose do nothing.
        /// </summary>
        public void Release()
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstanceReset(_native);
            });
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstanceRemoveRef(_native);
            });
            _native = IntPtr.Zero;
            return;
        }
        /// <summary>
        /// The pickup ID is passed through unchanged as a 16-bit value.
        /// </summary>
        public void setPickupID(ushort id)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstanceSetPickupID(_native, id);
            });
        }
        public void stopPickup(bool flg)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstanceStopPickup(_native, flg);
            });
        }
        public void pause(bool flg)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstancePause(_native, flg);
            });
        }
        public void setVisibility(bool flg)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstanceSetVisibility(_native, flg);
            });
        }
        /// <summary>
        /// Replaces the display ID that was given at construction.
        /// </summary>
        public void setDisplayID(uint id)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstanceSetDisplayID(_native, id);
            });
        }

        /// <summary>
        /// A lambda cannot capture ref parameters, so the values go through locals and are copied
        /// back after the call. With an empty handle, min and max keep the caller's values.
        /// </summary>
        public void getBound(ref SharpZalvabexMath.Vector3 min, ref SharpZalvabexMath.Vector3 max)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Vector3 tmin = min;
            Vector3 tmax = max;
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstanceGetBound(_native, out tmin, out tmax);
            });
            min = tmin;
            max = tmax;
        }
        /// <summary>
        /// Copies values the same way as getBound, but reads the bounds from the BoundOne entry
        /// point.
        /// </summary>
        public void getBoundOne(ref SharpZalvabexMath.Vector3 min, ref SharpZalvabexMath.Vector3 max)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Vector3 tmin = min;
            Vector3 tmax = max;
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstanceGetBoundOne(_native, out tmin, out tmax);
            });
            min = tmin;
            max = tmax;
        }
        /// <summary>
        /// Returns 0 for an empty handle, which looks the same as a zero lifetime reported by
        /// native code.
        /// </summary>
        public float getMaxLifeTime()
        {
            if (_native == IntPtr.Zero)
            {
                return 0f;
            }
            return Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxParticleInstanceGetMaxLifeTime(_native);
            }); ;
        }
        public bool getUseDirection()
        {
            if (_native == IntPtr.Zero)
            {
                return false;
            }
            return Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxParticleInstanceGetUseDirection(_native);
            });
        }
        /// <summary>
        /// Inverts the native alive flag. An empty handle yields false, so a released instance
        /// never reports that it has ended.
        /// </summary>
        public bool isEndPlaying()
        {
            if (_native == IntPtr.Zero)
            {
                return false;
            }
            return !Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxParticleInstanceIsAlive(_native);
            });
        }
        public void saveWithThumbnail(byte[] img, int sz, int width, int height)
        {
            return;
        }
        /// <summary>
        /// Returns null only for an empty handle. Otherwise the native result is wrapped in a new
        /// PhysicsObject on each call.
        /// </summary>
        public SharpZalvabexPhysics.PhysicsObject getPhysicsObject()
        {
            if (_native == IntPtr.Zero)
            {
                return null;
            }
            var tmp = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxParticleInstanceGetPhysicsObject(_native);
            });
            return new SharpZalvabexPhysics.PhysicsObject(tmp);
        }
        public void setTarget(Vector3 tgt)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstanceSetTarget(_native, tgt);
            });
        }
        public void setColor(Color color)
        {
            if (_native == IntPtr.Zero)
            {
                return;
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInstanceSetColor(_native, color);
            });
        }
        /// <summary>
        /// Only stores the value; nothing is sent to native code until setPosture runs.
        /// </summary>
        public void setScale(float s)
        {
            mScale = s;
        }
        /// <summary>
        /// Returns null both for an empty handle and when native code reports no legacy root. Each
        /// successful call returns a new wrapper.
        /// </summary>
        public LegacyParticleRoot getLegacyRoot()
        {
            if (_native == IntPtr.Zero)
            {
                return null;
            }
            IntPtr tmp = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxParticleInstanceGetLegacyRoot(_native);
            });
            if (tmp == IntPtr.Zero)
            {
                return null;
            }
            return new LegacyParticleRoot(tmp);
        }
        /// <summary>
        /// Both limits are handed to the driver before the particle initialize call runs. No
        /// instance is needed, so this can run before any ParticleInstance exists.
        /// </summary>
        public static void ParticleInitialize(int maxInstanceCount, int maxSquareCount)
        {
            Common.callPInvoke(() =>
            {
                zalvabexGfxGfxDriverEffekseerSetInitializeParam(maxInstanceCount, maxSquareCount);
            });
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleInitialize();
            });
        }
        /// <summary>
        /// Calls the native finalize entry point with no arguments.
        /// </summary>
        public static void ParticleFinalize()
        {
            Common.callPInvoke(() =>
            {
                zalvabexGfxParticleFinalize();
            });
        }

    }
}
