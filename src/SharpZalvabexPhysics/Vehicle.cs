/*
 * Wraps a native vehicle handle given to the constructor. Both methods return early when obj is
 * IntPtr.Zero, getRigidBody returning null. setForce passes the engine, brake and steering values
 * in one native call. getRigidBody wraps whatever body pointer the native side returns in a new
 * RigidBody, so two calls never return the same managed object.
 */
using System;
using System.Runtime.InteropServices;

namespace SharpZalvabexPhysics
{
    public class Vehicle
    {
        public IntPtr obj = new IntPtr();

        public Vehicle(IntPtr ptr)
        {
            obj = ptr;
        }

        public void setForce(float engineForce, float breakForce, float steering)
        {
            if (obj == IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsVehicleSetForce(obj, engineForce, breakForce, steering);
            });
        }

        public RigidBody getRigidBody()
        {
            if (obj == IntPtr.Zero)
            {
                return null;
            }
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return new RigidBody(zalvabexPhysicsVehicleGetRigidBody(obj));
            });
        }

        #region native
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsVehicleSetForce")]
        static extern void zalvabexPhysicsVehicleSetForce(IntPtr ptr, float engineForce, float breakForce, float steering);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsVehicleGetRigidBody")]
        static extern IntPtr zalvabexPhysicsVehicleGetRigidBody(IntPtr ptr);
        #endregion
    }
}
