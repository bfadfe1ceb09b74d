/*
 * Wraps a native rigid body whose handle is the obj field inherited from PhysicsNode; instances
 * are built around an existing pointer, for example by Vehicle.getRigidBody. Every method after
 * the constructor first checks obj against IntPtr.Zero. If obj is zero, the method returns at once
 * or yields a default (Vector3.zero or 0.0f) without touching native code. Otherwise it forwards
 * its arguments to the matching zalvabexCore.dll entry point inside Common.callPInvoke or
 * callPInvokeFunc. Only the masked setLinearVelocity and getGravity do any work of their own
 * around the native call.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabexMath;

namespace SharpZalvabexPhysics
{
    public class RigidBody : PhysicsNode
    {
        /// <summary>
        /// Hands the pointer to the PhysicsNode constructor; nothing native is created here.
        /// </summary>
        public RigidBody(IntPtr physicsnode) : base(physicsnode)
        {
        }

        public void activate(bool flg)
        {
            // The zero check comes before callPInvoke, so with no handle neither the wrapper nor
            // native code runs.
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodyActivate(obj, flg);
            });
        }

        #region native
        /// <summary>
        /// The bool argument uses default P/Invoke marshaling as a 4-byte Win32 BOOL, so the native
        /// export receives an int-sized value.
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodyActivate")]
        private static extern void zalvabexPhysicsRigidBodyActivate(IntPtr ptr, bool flg);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodyGetLinearVelocity")]
        private static extern Vector3 zalvabexPhysicsRigidBodyGetLinearVelocity(IntPtr ptr);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodySetLinearVelocity")]
        private static extern void zalvabexPhysicsRigidBodySetLinearVelocity(IntPtr ptr, Vector3 v);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodySetLinearFactor")]
        private static extern void zalvabexPhysicsRigidBodySetLinearFactor(IntPtr ptr, Vector3 v);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodySetToUseCCD")]
        private static extern void zalvabexPhysicsRigidBodySetToUseCCD(IntPtr ptr, float radius);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodySetPositionDamping")]
        private static extern void zalvabexPhysicsRigidBodySetPositionDamping(IntPtr ptr, float damping);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodySetAngularVelocity")]
        private static extern void zalvabexPhysicsRigidBodySetAngularVelocity(IntPtr ptr, Vector3 v);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodySetAngularFactor")]
        private static extern void zalvabexPhysicsRigidBodySetAngularFactor(IntPtr ptr, Vector3 v);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodySetAngularDamping")]
        private static extern void zalvabexPhysicsRigidBodySetAngularDamping(IntPtr ptr, float damping);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodyApplyForce")]
        private static extern void zalvabexPhysicsRigidBodyApplyForce(IntPtr ptr, Vector3 v, Vector3 pos);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodyApplyTorque")]
        private static extern void zalvabexPhysicsRigidBodyApplyTorque(IntPtr ptr, Vector3 v);
        /// <summary>
        /// The EntryPoint string is matched against the DLL export name character for character;
        /// applyImpulse binds through this declaration.
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodyApplyImpluse")]
        private static extern void zalvabexPhysicsRigidBodyApplyImpluse(IntPtr ptr, Vector3 v, Vector3 pos);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodyApplyCentralForce")]
        private static extern void zalvabexPhysicsRigidBodyApplyCentralForce(IntPtr ptr, Vector3 v);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodyApplyCentralImpulse")]
        private static extern void zalvabexPhysicsRigidBodyApplyCentralImpulse(IntPtr ptr, Vector3 v);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodyGetGravity")]
        private static extern Vector3 zalvabexPhysicsRigidBodyGetGravity(IntPtr ptr);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodySetGravity")]
        private static extern void zalvabexPhysicsRigidBodySetGravity(IntPtr ptr, Vector3 v);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodySetMass")]
        private static extern void zalvabexPhysicsRigidBodySetMass(IntPtr ptr, float mass, Vector3 inertia);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodyClearForces")]
        private static extern void zalvabexPhysicsRigidBodyClearForces(IntPtr ptr);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsRigidBodyDisableDeactivate")]
        private static extern void zalvabexPhysicsRigidBodyDisableDeactivate(IntPtr ptr);
        #endregion

        /// <summary>
        /// Returns Vector3.zero without a native call when there is no handle, so a zero result
        /// does not prove that the body is at rest.
        /// </summary>
        public Vector3 getLinearVelocity()
        {
            if (obj == IntPtr.Zero)
            {
                return Vector3.zero;
            }
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexPhysicsRigidBodyGetLinearVelocity(obj);
            });
        }

        /// <summary>
        /// Replaces all three components; the masked overload below changes only some of them.
        /// </summary>
        public void setLinearVelocity(Vector3 v)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodySetLinearVelocity(obj, v);
            });
        }

        /// <summary>
        /// Reads the current velocity, overwrites each component whose mask value is above zero,
        /// and writes the result back, all within one callPInvoke call. For example, current
        /// (1,2,3) with v = (9,9,9) and mask (1,0,0) gives (9,2,3); a mask value of 0 or below
        /// keeps the current component.
        /// </summary>
        public void setLinearVelocity(Vector3 v, Vector3 mask)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                var vec = zalvabexPhysicsRigidBodyGetLinearVelocity(obj);
                if (mask.x > 0.0f) vec.x = v.x;
                if (mask.y > 0.0f) vec.y = v.y;
                if (mask.z > 0.0f) vec.z = v.z;
                zalvabexPhysicsRigidBodySetLinearVelocity(obj, vec);
            });
        }

        /// <summary>
        /// v goes to the native linear factor setter unchanged, one value per axis.
        /// </summary>
        public void setLinearFactor(Vector3 v)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodySetLinearFactor(obj, v);
            });
        }

        /// <summary>
        /// radius is passed through as the only CCD setting.
        /// </summary>
        public void setToUseCcd(float radius)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodySetToUseCCD(obj, radius);
            });
        }

        /// <summary>
        /// d is forwarded to the native setter as given.
        /// </summary>
        public void setPositionDamping(float d)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodySetPositionDamping(obj, d);
            });
        }

        /// <summary>
        /// Replaces the angular velocity as a whole; unlike linear velocity, it has no masked
        /// overload.
        /// </summary>
        public void setAngularVelocity(Vector3 v)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodySetAngularVelocity(obj, v);
            });
        }

        /// <summary>
        /// v is forwarded as given to the angular factor setter.
        /// </summary>
        public void setAngularFactor(Vector3 v)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodySetAngularFactor(obj, v);
            });
        }

        /// <summary>
        /// d is forwarded to the native setter as given.
        /// </summary>
        public void setAngularDamping(float d)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodySetAngularDamping(obj, d);
            });
        }

        /// <summary>
        /// v is applied at pos, and both vectors go to the native call unchanged; the central
        /// variants below take no position.
        /// </summary>
        public void applyForce(Vector3 v, Vector3 pos)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodyApplyForce(obj, v, pos);
            });
        }

        /// <summary>
        /// Like applyCentralForce, this takes no point of application.
        /// </summary>
        public void applyTorque(Vector3 v)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodyApplyTorque(obj, v);
            });
        }

        /// <summary>
        /// Uses the same argument order as applyForce, v then pos, through the export bound above.
        /// </summary>
        public void applyImpulse(Vector3 v, Vector3 pos)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodyApplyImpluse(obj, v, pos);
            });
        }

        /// <summary>
        /// The central variants pass only v, with no point of application.
        /// </summary>
        public void applyCentralForce(Vector3 v)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodyApplyCentralForce(obj, v);
            });
        }

        public void applyCentralImpulse(Vector3 v)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodyApplyCentralImpulse(obj, v);
            });
        }

        /// <summary>
        /// Returns only the y component of the native gravity vector, or 0.0f when there is no
        /// handle; after setGravity((1, -9.8, 0)) this yields -9.8, and x and z are not reported.
        /// </summary>
        public float getGravity()
        {
            if (obj == IntPtr.Zero)
            {
                return 0.0f;
            }
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                // .y is taken inside the lambda, so the result type of callPInvokeFunc is float.
                return zalvabexPhysicsRigidBodyGetGravity(obj).y;
            });
        }

        /// <summary>
        /// Takes a full vector, unlike getGravity, which returns only y.
        /// </summary>
        public void setGravity(Vector3 g)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodySetGravity(obj, g);
            });
        }

        /// <summary>
        /// mass and inertia are set together in one native call.
        /// </summary>
        public void setMass(float mass, Vector3 inertia)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodySetMass(obj, mass, inertia);
            });
        }

        /// <summary>
        /// Called with only the handle; like the setters, it returns silently when obj is zero.
        /// </summary>
        public void clearForces()
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodyClearForces(obj);
            });
        }

        /// <summary>
        /// Returns silently when there is no handle, so callers cannot tell whether the call
        /// reached native code.
        /// </summary>
        public void disableDeactivate()
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsRigidBodyDisableDeactivate(obj);
            });
        }
    }
}
