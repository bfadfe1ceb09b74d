/*
 * Base wrapper for a native physics node, holding the node's handle in a public field that
 * PhysicsBase reads when it removes bodies, colliders and vehicles. Each setter and getter checks
 * the handle against IntPtr.Zero first. With no handle it returns early or gives a fallback: an
 * empty name, the identity matrix, null or false. Otherwise it forwards to zalvabexCore.dll inside
 * SharpZalvabex.Common.callPInvoke or callPInvokeFunc. Native code receives only a notify target's
 * _native handle, while the node also keeps a managed reference to that target in currentTarget.
 */
using System;
using System.Runtime.InteropServices;

namespace SharpZalvabexPhysics
{
    public class PhysicsNode
    {
        /// <summary>
        /// Public so PhysicsBase can hand it to native removal calls; while it is zero, every
        /// method below does nothing or returns its fallback.
        /// </summary>
        public IntPtr obj = System.IntPtr.Zero;
        /// <summary>
        /// Managed reference to the target last passed to setNotifyTarget. Because native code
        /// holds only the target's _native handle, this field is what keeps the target object
        /// reachable for as long as the node is.
        /// </summary>
        public PhysicsNotifyTarget currentTarget;

        /// <summary>
        /// Stores the handle without validating it.
        /// </summary>
        public PhysicsNode (IntPtr ptr)
        {
            obj = ptr;
        }

        /// <summary>
        /// The finalizer only clears currentTarget; no native release happens here.
        /// </summary>
        ~PhysicsNode ()
        {
            currentTarget = null;
        }

        /// <summary>
        /// Forwards the value unchanged; with a zero handle nothing is sent.
        /// </summary>
        public void setRestitution (float val)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexPhysicsPhysicsNodeSetRstitution(obj, val);
            });
        }

        /// <summary>
        /// The EntryPoint string must match the DLL export exactly, spelling included, or the call
        /// fails at runtime.
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeSetRstitution")]
        private static extern void zalvabexPhysicsPhysicsNodeSetRstitution(System.IntPtr obj, float f);

        public void setFriction (float val)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexPhysicsPhysicsNodeSetFriction(obj, val);
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeSetFriction")]
        private static extern void zalvabexPhysicsPhysicsNodeSetFriction (System.IntPtr obj, float f);

        /// <summary>
        /// The name is converted to bytes with SharpZalvabexBase.StringConv.convert before the
        /// native call.
        /// </summary>
        public void setName (string name)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            
            SharpZalvabex.Common.callPInvoke(() => {
		        zalvabexPhysicsPhysicsNodeSetName(obj, SharpZalvabexBase.StringConv.convert(name));
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeSetName")]
        private static extern void zalvabexPhysicsPhysicsNodeSetName (System.IntPtr obj, byte[] name);

        /// <summary>
        /// Native code reports a pointer and a length, and StringConv.New builds the managed string
        /// from them. ptr and length are locals captured by the lambda, so the values written
        /// through ref can still be read after callPInvoke returns.
        /// </summary>
        public string getName ()
        {
            if (obj == IntPtr.Zero)
            {
                return "";
            }
            
           IntPtr ptr = IntPtr.Zero;
 		   int length = 0;
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexPhysicsPhysicsNodeGetName(obj, ref ptr, ref length);
            });
		   return SharpZalvabexBase.StringConv.New(ptr, length);
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeGetName")]
        private static extern void zalvabexPhysicsPhysicsNodeGetName ( System.IntPtr ptr,
                                        ref System.IntPtr val,
                                        ref int length);

        public void setWorldMatrix (SharpZalvabexMath.Matrix4 mtx)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexPhysicsPhysicsNodeSetWorldMatrix(obj, mtx);
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeSetWorldMatrix")]
        private static extern void zalvabexPhysicsPhysicsNodeSetWorldMatrix(System.IntPtr ptr, SharpZalvabexMath.Matrix4 mtx);

        /// <summary>
        /// Returns the identity matrix, not a zero matrix, when there is no handle.
        /// </summary>
        public SharpZalvabexMath.Matrix4 getWorldMatrix ()
        {
            if (obj == IntPtr.Zero)
            {
                return SharpZalvabexMath.Matrix4.identity();
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                return zalvabexPhysicsPhysicsNodeGetWorldMatrix(obj);
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeGetWorldMatrix")]
        private static extern SharpZalvabexMath.Matrix4 zalvabexPhysicsPhysicsNodeGetWorldMatrix(System.IntPtr ptr);

        /// <summary>
        /// A null target is ignored, so this method cannot clear an existing target. currentTarget
        /// is assigned only after the native call, and only when the handle is non-zero.
        /// </summary>
        public void setNotifyTarget (PhysicsNotifyTarget tgt)
        {
            if (obj == IntPtr.Zero || tgt == null)
            {
                return;
            }
            
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexPhysicsPhysicsNodeSetNotifyTarget(obj, tgt._native);
            });
            currentTarget = tgt;
        }

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeSetNotifyTarget")]
        private static extern void zalvabexPhysicsPhysicsNodeSetNotifyTarget(System.IntPtr ptr, IntPtr tgt);


        /// <summary>
        /// Forwards id unchanged to the native entry point named SetFollowID.
        /// </summary>
        public void setFellowId (int id)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexPhysicsPhysicsNodeSetFollowID(obj, id);
            });
        }

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeSetFollowID")]
        private static extern void zalvabexPhysicsPhysicsNodeSetFollowID(System.IntPtr ptr, int id);

        /// <summary>
        /// The flag is kept only on the native side; nothing managed records it.
        /// </summary>
        public void setIgnoreFromRaycast (bool f)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexPhysicsPhysicsNodeSetIgnoreFromRaycast(obj, f);
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeSetIgnoreFromRaycast")]
        private static extern void zalvabexPhysicsPhysicsNodeSetIgnoreFromRaycast (System.IntPtr ptr, bool flg);

        /// <summary>
        /// Replaces the node's 16-bit filter mask, the same width as the mask taken by the
        /// PhysicsBase queries.
        /// </summary>
        public void setFilterMask (ushort m)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexPhysicsPhysicsNodeSetFilterMask(obj, m);
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeSetFilterMask")]
        private static extern void zalvabexPhysicsPhysicsNodeSetFilterMask(System.IntPtr ptr, ushort m);

        /// <summary>
        /// Native code returns an int rather than a handle, and PhysicsNotifyTarget.find maps that
        /// int to a managed target. currentTarget is neither read nor updated here.
        /// </summary>
        public PhysicsNotifyTarget getNotifyTarget ()
        {
            if (obj == IntPtr.Zero)
            {
                return null;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                return PhysicsNotifyTarget.find(zalvabexPhysicsPhysicsNodeGetNotifyTarget(obj));
            });
        }

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeGetNotifyTarget")]
        private static extern int zalvabexPhysicsPhysicsNodeGetNotifyTarget(System.IntPtr ptr);

        /// <summary>
        /// Builds a new PhysicsBase around the returned handle on every call, so repeated calls
        /// give distinct objects even when the handle is equal.
        /// </summary>
        public PhysicsBase getPhysicsBase ()
        {
            if (obj == IntPtr.Zero)
            {
                return null;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                return new PhysicsBase(zalvabexPhysicsPhysicsNodeGetPhysicsBase(obj));
            });
        }

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeGetPhysicsBase")]
        private static extern System.IntPtr zalvabexPhysicsPhysicsNodeGetPhysicsBase(System.IntPtr ptr);

        public void enable ()
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexPhysicsPhysicsNodeEnable(obj);
            });
        }

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeEnable")]
        private static extern  void  zalvabexPhysicsPhysicsNodeEnable(System.IntPtr ptr);

        public void disable ()
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexPhysicsPhysicsNodeDisable(obj);
            });
        }
        
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeDisable")]
        private static extern void zalvabexPhysicsPhysicsNodeDisable (System.IntPtr ptr);

        /// <summary>
        /// State is not tracked in managed code; enable and disable only forward, and this asks
        /// native code each time.
        /// </summary>
        public bool isEnabled () {
            if (obj == System.IntPtr.Zero)
            {
                return false;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                return zalvabexPhysicsPhysicsNodeIsEnabled(obj);
            });
        }

        /// <summary>
        /// Read back as a one-byte bool through UnmanagedType.I1.
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeIsEnabled")]
        [return: MarshalAsAttribute(UnmanagedType.I1)]
        private static extern bool zalvabexPhysicsPhysicsNodeIsEnabled (System.IntPtr ptr);


        /// <summary>
        /// Color components are passed as floats with no clamping to any range.
        /// </summary>
        public void setCustomDebugColor (float r, float g, float b)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexPhysicsPhysicsNodeSetCustomDebugColor(obj, r, g, b);
            });
        }

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeSetCustomDebugColor")]
        private static extern  void zalvabexPhysicsPhysicsNodeSetCustomDebugColor (System.IntPtr ptr, float r, float g, float b);

        /// <summary>
        /// Takes a 32-bit mask, wider than the 16-bit filter mask used elsewhere.
        /// </summary>
        public void setDebugVisibilityMask (uint mask)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexPhysicsPhysicsNodeSetDebugVisiblityMask(obj, mask);
            });
        }

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNodeSetDebugVisiblityMask")]
        private static extern  void zalvabexPhysicsPhysicsNodeSetDebugVisiblityMask (System.IntPtr ptr, uint mask);

    }

}
