/*
 * Wraps a native physics world held as an opaque handle and forwards each operation to
 * zalvabexCore.dll through P/Invoke. Every public method that reaches native code first tests the
 * handle against IntPtr.Zero. When it is unset, the method returns a neutral value instead:
 * nothing, false, null or DebugDrawError.None. Otherwise it runs the call inside
 * SharpZalvabex.Common.callPInvoke or callPInvokeFunc. Factory methods wrap the native handles
 * they get back as RigidBody, Collider or Vehicle objects, and the removal methods pass those
 * wrappers' obj handles back down. Queries copy native out-parameters into a RayCastHit supplied
 * by the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace SharpZalvabexPhysics
{
    public class PhysicsBase
    {
        /// <summary>
        /// Native world handle; while it is zero, every forwarding method below skips its native
        /// call. Only the constructor assigns it.
        /// </summary>
        private IntPtr obj = System.IntPtr.Zero;

        /// <summary>
        /// Stores the handle without validating it, so passing IntPtr.Zero gives an object whose
        /// native-calling methods all return early.
        /// </summary>
        public PhysicsBase(IntPtr ptr)
        {
            obj = ptr;
        }

        public void lockUpdate ()
        {
        }

        public void unlockUpdate ()
        {
        }

        /// <summary>
        /// Packs the three components into a SharpZalvabexMath.Vector3 and hands it to the native
        /// world; with no handle the request is dropped silently.
        /// </summary>
        public void setGravity (float x, float y, float z)
        {
            if (obj != System.IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() => {
                    zalvabexPhysicsPhysicsBaseSetGravity(obj, new SharpZalvabexMath.Vector3(x, y, z));
                });
            }
        }
        /// <summary>
        /// Vector3 goes by value, so its managed field layout has to match the struct the native
        /// entry point reads.
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseSetGravity")]
        private static extern void zalvabexPhysicsPhysicsBaseSetGravity(System.IntPtr ptr, SharpZalvabexMath.Vector3 gravity);

        /// <summary>
        /// Removal needs a live world handle, a non-null body and a non-zero body handle; if any is
        /// missing nothing happens and no error is raised. The managed wrapper, including its obj
        /// field, is not modified here.
        /// </summary>
        public void removeRigidBody (RigidBody r)
        {
            if (obj != System.IntPtr.Zero && r != null && r.obj != System.IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() => {
                    zalvabexPhysicsPhysicsBaseRemoveRigidBody(obj, r.obj);
                });
            }
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseRemoveRigidBody")]
        private static extern void zalvabexPhysicsPhysicsBaseRemoveRigidBody(System.IntPtr ptr, System.IntPtr rigidbody);

        /// <summary>
        /// Same three-part guard as removeRigidBody; the collider's public obj handle is what
        /// identifies it to native code.
        /// </summary>
        public void removeCollider (Collider c)
        {
            if (obj != System.IntPtr.Zero && c != null && c.obj != System.IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() => {
                    zalvabexPhysicsPhysicsBaseRemoveCollider(obj, c.obj);
                });
            }
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseRemoveCollider")]
        private static extern void zalvabexPhysicsPhysicsBaseRemoveCollider(System.IntPtr ptr, System.IntPtr collider);

        /// <summary>
        /// Same three-part guard again, this time for a Vehicle's obj handle.
        /// </summary>
        public void removeVehicle (Vehicle v)
        {
            if (obj != System.IntPtr.Zero && v != null && v.obj != System.IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() => {
                    zalvabexPhysicsPhysicsBaseRemoveVehicle(obj, v.obj);
                });
            }
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseRemoveVehicle")]
        private static extern void zalvabexPhysicsPhysicsBaseRemoveVehicle(System.IntPtr ptr, System.IntPtr vehicle);

        /// <summary>
        /// Shortest overload: self is null, type is 0xFFFF and fellowId is -1, then the full
        /// overload does the work.
        /// </summary>
        public bool rayCast (SharpZalvabexMath.Vector3 from, SharpZalvabexMath.Vector3 to, ushort mask, RayCastHit hit)
        {
            return rayCast(from, to, mask, hit, null, 0xFFFF, -1);
        }

        /// <summary>
        /// Adds a self target; type and fellowId still take the defaults 0xFFFF and -1.
        /// </summary>
        public bool rayCast (SharpZalvabexMath.Vector3 from, SharpZalvabexMath.Vector3 to, ushort mask, RayCastHit hit, PhysicsNotifyTarget self)
        {
            return rayCast(from, to, mask, hit, self, 0xFFFF, -1);
        }

        /// <summary>
        /// Adds type, so only fellowId defaults, to -1.
        /// </summary>
        public bool rayCast (SharpZalvabexMath.Vector3 from, SharpZalvabexMath.Vector3 to, ushort mask, RayCastHit hit, PhysicsNotifyTarget self, ushort type)
        {
            return rayCast(from, to, mask, hit, self, type, -1);
        }

        /// <summary>
        /// Full ray query. Native code receives the endpoints, mask, type, fellowId and self's
        /// _native handle, and writes the result through its ref and out parameters. Those values
        /// are copied into hit only when the result is true, so after a miss hit keeps whatever it
        /// held before. With no world handle the method returns false without calling native code.
        /// </summary>
        public bool rayCast (SharpZalvabexMath.Vector3 from, SharpZalvabexMath.Vector3 to, ushort mask, RayCastHit hit, PhysicsNotifyTarget self, ushort type, int fellowId)
        {
            if (obj == IntPtr.Zero)
            {
                return false;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
		        // Locals start zeroed so each ref parameter has a defined value on entry; on a
		        // miss they are simply discarded.
		        IntPtr physicsnode = System.IntPtr.Zero;
		        SharpZalvabexMath.Vector3 position = SharpZalvabexMath.Vector3.zero;
		        SharpZalvabexMath.Vector3 normal = SharpZalvabexMath.Vector3.zero;
		        float distance = 0;
                int triangleIndex = 0;
                bool isRigidBody = false;
                // A null self is sent as IntPtr.Zero.
                bool res = zalvabexPhysicsPhysicsBaseRayCast(obj, from, to, mask, (self == null) ? IntPtr.Zero : self._native, type, fellowId, ref physicsnode, ref position, ref normal, ref distance, ref triangleIndex, out isRigidBody);
                if (res)
                {
                    // The isRigidBody flag picks the wrapper type: true wraps the node handle as a
                    // RigidBody, otherwise as a Collider. A new wrapper is built on every hit, so
                    // two hits on the same node give distinct managed objects holding equal
                    // handles.
                    hit.node = isRigidBody ? (PhysicsNode)new RigidBody(physicsnode) : (PhysicsNode)new Collider(physicsnode);
                    hit.position = position;
                    hit.normal = normal;
                    hit.distance = distance;
                    hit.triangleIndex = triangleIndex;
                    return true;
                }
                return false;
            });
        }
        /// <summary>
        /// Return value is marshalled as a one-byte bool via UnmanagedType.I1 instead of the
        /// default four-byte BOOL.
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseRayCast")]
        [return: MarshalAsAttribute(UnmanagedType.I1)]
        private static extern bool zalvabexPhysicsPhysicsBaseRayCast (System.IntPtr ptr, SharpZalvabexMath.Vector3 from, SharpZalvabexMath.Vector3 to, ushort mask, IntPtr self, ushort type, int fellowID, ref IntPtr physicsnode, ref SharpZalvabexMath.Vector3 position, ref SharpZalvabexMath.Vector3 normal, ref float distance, ref int triangleIndex, out bool isRigidBody);


        /// <summary>
        /// Same defaults as the short rayCast: null self, type 0xFFFF and fellowId -1.
        /// </summary>
        public bool convexSweepTest(float radius, float height, SharpZalvabexMath.Vector3 from, SharpZalvabexMath.Vector3 to, ushort mask, RayCastHit hit)
        {
            return convexSweepTest(radius, height, from, to, mask, hit, null, 0xFFFF, -1);
        }

        /// <summary>
        /// Takes self and type; only fellowId defaults, to -1.
        /// </summary>
        public bool convexSweepTest (float radius, float height, SharpZalvabexMath.Vector3 from, SharpZalvabexMath.Vector3 to, ushort mask, RayCastHit hit, PhysicsNotifyTarget self, ushort type)
        {
            return convexSweepTest(radius, height, from, to, mask, hit, self, type, -1);
        }

        /// <summary>
        /// Sweeps a shape given by radius and height from one point to another and reports the
        /// contact in hit. Unlike rayCast, hit.distance is written as soon as native code reports
        /// true, before the node handle is checked. If that handle is zero, the method returns
        /// false with distance updated and node, position, normal and triangleIndex unchanged.
        /// </summary>
        public bool convexSweepTest (float radius, float height, SharpZalvabexMath.Vector3 from, SharpZalvabexMath.Vector3 to, ushort mask, RayCastHit hit, PhysicsNotifyTarget self, ushort type, int fellowId)
        {
            if (obj == IntPtr.Zero)
            {
                return false;
            }

            return SharpZalvabex.Common.callPInvokeFunc(() => {

                IntPtr physicsnode = System.IntPtr.Zero;
                SharpZalvabexMath.Vector3 position = SharpZalvabexMath.Vector3.zero;
                SharpZalvabexMath.Vector3 normal = SharpZalvabexMath.Vector3.zero;
                float distance = 0;
                int triangleIndex = 0;
                bool isRigidBody = false;

                // Here isRigidBody goes by ref rather than out, so native code sees its false
                // starting value.
                bool result = zalvabexPhysicsPhysicsBaseConvexSweepTest(obj, radius, height, from, to, mask, (self == null) ? IntPtr.Zero : self._native, type, fellowId, ref physicsnode, ref position, ref normal, ref distance, ref triangleIndex, ref isRigidBody);

                if (result) {

                    hit.distance = distance;
                    
                    if (physicsnode == IntPtr.Zero) {
                        return false;
                    }

                    // Same wrapper choice as in rayCast, driven by the native flag.
                    if (isRigidBody) {
                        hit.node = new RigidBody(physicsnode);
                    } else {
                        hit.node = new Collider(physicsnode);
                    }

                    hit.position = position;
                    hit.normal = normal;
                    hit.triangleIndex = triangleIndex;
                }
                // Reaching this line with result true means a non-zero node handle was also
                // returned, because the zero case has already returned false.
                return result;
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseConvexSweepTest")]
        [return: MarshalAsAttribute(UnmanagedType.I1)]
        private static extern bool zalvabexPhysicsPhysicsBaseConvexSweepTest(IntPtr ptr, float radius, float height, SharpZalvabexMath.Vector3 from, SharpZalvabexMath.Vector3 to, ushort mask, IntPtr self, ushort type, int fellowId, ref IntPtr physicsnode, ref SharpZalvabexMath.Vector3 position, ref SharpZalvabexMath.Vector3 normal, ref float distance, ref int triangleIndex, ref bool isRigidBody);

        /// <summary>
        /// Creates a box collider placed by mtx with the given group and mask. The returned handle
        /// is wrapped without a zero check, so a failed native creation still yields a Collider
        /// whose obj is IntPtr.Zero.
        /// </summary>
        public Collider createBoxCollider(float halfWidth, float halfHeight, float halfDepth, SharpZalvabexMath.Matrix4 mtx, ushort group, ushort mask)
        {
            if (obj == System.IntPtr.Zero)
            {
                return null;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                return new Collider(zalvabexPhysicsPhysicsBaseCreateBoxCollider(obj, halfWidth, halfHeight, halfDepth, mtx, group, mask));
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseCreateBoxCollider")]
        private static extern  System.IntPtr zalvabexPhysicsPhysicsBaseCreateBoxCollider(System.IntPtr ptr, float halfWidth, float halfHeight, float halfDepth, SharpZalvabexMath.Matrix4 mtx, ushort group, ushort mask);

        /// <summary>
        /// Sphere counterpart of createBoxCollider; its handle is likewise wrapped without a zero
        /// check.
        /// </summary>
        public Collider createSphereCollider(float radius, SharpZalvabexMath.Matrix4 mtx, ushort group, ushort mask)
        {
            if (obj == System.IntPtr.Zero)
            {
                return null;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                return new Collider(zalvabexPhysicsPhysicsBaseCreateSphereCollider(obj, radius, mtx, group, mask));
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseCreateSphereCollider")]
        private static extern System.IntPtr zalvabexPhysicsPhysicsBaseCreateSphereCollider(System.IntPtr ptr, float radius, SharpZalvabexMath.Matrix4 mtx, ushort group, ushort mask);

        /// <summary>
        /// Capsule collider; axis is forwarded as an int with no range check, so the values it
        /// accepts are settled entirely by the native side.
        /// </summary>
        public Collider createCapsuleCollider(float radius, float height, SharpZalvabexMath.Matrix4 mtx, ushort group, ushort mask, int axis)
        {
            if (obj == System.IntPtr.Zero)
            {
                return null;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                return new Collider(zalvabexPhysicsPhysicsBaseCreateCapsuleCollider(obj, radius, height, mtx, group, mask, axis));
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseCreateCapsuleCollider")]
        private static extern System.IntPtr zalvabexPhysicsPhysicsBaseCreateCapsuleCollider(System.IntPtr ptr, float radius, float height, SharpZalvabexMath.Matrix4 mtx, ushort group, ushort mask, int axis);

        /// <summary>
        /// Builds a mesh collider from raw arrays. verticesCount and indicesCount are sent
        /// separately and never compared with the arrays' Length, so the caller must keep them
        /// within what the arrays hold. A zero handle from native code becomes null.
        /// </summary>
        public Collider createTriMeshCollider(float[] vertices, ushort[] indices, SharpZalvabexMath.Matrix4 mtx, SharpZalvabexMath.Vector3 scl, ushort group, ushort mask, int verticesCount, int indicesCount)
        {
            if (obj == System.IntPtr.Zero)
            {
                return null;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                IntPtr c = zalvabexPhysicsPhysicsBaseCreateTriMeshCollider(obj, vertices, indices, mtx, scl, group, mask, verticesCount, indicesCount);
                if (c == IntPtr.Zero)
                {
                    return null;
                }
                
                return new Collider(c);
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseCreateTriMeshCollider")]
        private static extern System.IntPtr zalvabexPhysicsPhysicsBaseCreateTriMeshCollider(System.IntPtr ptr, float[] vertices, ushort[] indices, SharpZalvabexMath.Matrix4 mtx, SharpZalvabexMath.Vector3 scl, ushort group, ushort mask, int verticesCount, int indicesCount);

        /// <summary>
        /// Overload that names stored mesh data by Guid, converted to its native byte form by
        /// SharpZalvabexBase.GUID.ManagedGuidToNativeGuid. A zero handle from native code becomes
        /// null.
        /// </summary>
        public Collider createTriMeshCollider(Guid guid, SharpZalvabexMath.Matrix4 mtx, SharpZalvabexMath.Vector3 scl, ushort group, ushort mask)
        {
            if (obj == System.IntPtr.Zero)
            {
                return null;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                IntPtr c = zalvabexPhysicsPhysicsBaseCreateTriMeshColliderByGUID(obj, SharpZalvabexBase.GUID.ManagedGuidToNativeGuid(guid), mtx, scl, group, mask);
                if (c == IntPtr.Zero)
                {
                    return null;
                }
                
                return new Collider(c);
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseCreateTriMeshColliderByGUID")]
        private static extern System.IntPtr zalvabexPhysicsPhysicsBaseCreateTriMeshColliderByGUID(System.IntPtr ptr, byte[] guid, SharpZalvabexMath.Matrix4 mtx, SharpZalvabexMath.Vector3 scl, ushort group, ushort mask);

        /// <summary>
        /// boxes.Length is sent as boxesLength, so it is the raw float count rather than a box
        /// count. boxes must not be null, because its Length is read inside the call. As with the
        /// other primitive factories, the handle is wrapped without a zero check.
        /// </summary>
        public Collider createCompoundCollider(float[] boxes, SharpZalvabexMath.Matrix4 mtx, SharpZalvabexMath.Vector3 scl, ushort group, ushort mask)
        {
            if (obj == System.IntPtr.Zero)
            {
                return null;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                return new Collider(zalvabexPhysicsPhysicsBaseCreateCompoundCollider(obj, boxes, boxes.Length, mtx, scl, group, mask));
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseCreateCompoundCollider")]
        private static extern System.IntPtr zalvabexPhysicsPhysicsBaseCreateCompoundCollider(System.IntPtr ptr, float[] boxes, int boxesLength, SharpZalvabexMath.Matrix4 mtx, SharpZalvabexMath.Vector3 scl, ushort group, ushort mask);


        /// <summary>
        /// Rigid-body box factory: it takes the collider parameters plus mass and a kinematic flag,
        /// and it also wraps the returned handle without testing it for zero.
        /// </summary>
        public RigidBody createBoxRigidBody(float halfWidth, float halfHeight, float halfDepth, float mass, bool kinematic, SharpZalvabexMath.Matrix4 mtx, ushort group, ushort mask)
        {
            if (obj == System.IntPtr.Zero)
            {
                return null;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                return new RigidBody(zalvabexPhysicsPhysicsBaseCreateBoxRigidBody(obj, halfWidth, halfHeight, halfDepth, mass, kinematic, mtx, group, mask));
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseCreateBoxRigidBody")]
        private static extern System.IntPtr zalvabexPhysicsPhysicsBaseCreateBoxRigidBody(System.IntPtr ptr, float halfWidth, float halfHeight, float halfDepth, float mass, bool kinematic, SharpZalvabexMath.Matrix4 mtx, ushort group, ushort mask);

        /// <summary>
        /// Sphere rigid body; the handle is wrapped unchecked, as in createBoxRigidBody.
        /// </summary>
        public RigidBody createSphereRigidBody(float radius, float mass, bool kinematic, SharpZalvabexMath.Matrix4 mtx, ushort group, ushort mask)
        {
            if (obj == System.IntPtr.Zero)
            {
                return null;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                return new RigidBody(zalvabexPhysicsPhysicsBaseCreateSphereRigidBody(obj, radius, mass, kinematic, mtx, group, mask));
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseCreateSphereRigidBody")]
        private static extern IntPtr zalvabexPhysicsPhysicsBaseCreateSphereRigidBody(IntPtr ptr, float radius, float mass, bool kinematic, SharpZalvabexMath.Matrix4 mtx, ushort group, ushort mask);

        /// <summary>
        /// Capsule rigid body; axis goes to native code untouched.
        /// </summary>
        public RigidBody createCapsuleRigidBody(float radius, float height, float mass, bool kinematic, SharpZalvabexMath.Matrix4 mtx, ushort group, ushort mask, int axis)
        {
            if (obj == System.IntPtr.Zero)
            {
                return null;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                return new RigidBody(zalvabexPhysicsPhysicsBaseCreateCapsuleRigidBody(obj, radius, height, mass, kinematic, mtx, group, mask, axis));
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseCreateCapsuleRigidBody")]
        private static extern IntPtr zalvabexPhysicsPhysicsBaseCreateCapsuleRigidBody(IntPtr ptr, float radius, float height, float mass, bool kinematic, SharpZalvabexMath.Matrix4 mtx, ushort group, ushort mask, int axis);

        /// <summary>
        /// Flat boxes array as in createCompoundCollider, plus mass and kinematic; boxes.Length is
        /// again the raw element count and boxes must not be null.
        /// </summary>
        public RigidBody createCompoundRigidBody(float[] boxes, float mass, bool kinematic, SharpZalvabexMath.Matrix4 mtx, SharpZalvabexMath.Vector3 scl, ushort group, ushort mask)
        {
            if (obj == System.IntPtr.Zero)
            {
                return null;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                return new RigidBody(zalvabexPhysicsPhysicsBaseCreateCompoundRigidBody(obj, boxes, boxes.Length, mass, kinematic, mtx, scl, group, mask));
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseCreateCompoundRigidBody")]
        private static extern IntPtr zalvabexPhysicsPhysicsBaseCreateCompoundRigidBody(IntPtr ptr, float[] boxes, int boxesLength, float mass, bool kinematic, SharpZalvabexMath.Matrix4 mtx, SharpZalvabexMath.Vector3 scl, ushort group, ushort mask);


        /// <summary>
        /// Mesh rigid body found by Guid, with massCenter passed alongside mass. Unlike the other
        /// rigid-body factories, it returns null when native code gives back a zero handle.
        /// </summary>
        public RigidBody createTriMeshRigidBody(Guid guid, SharpZalvabexMath.Vector3 massCenter, float mass, bool kinematic, SharpZalvabexMath.Matrix4 mtx, SharpZalvabexMath.Vector3 scl, ushort group, ushort mask)
        {
            if (obj == System.IntPtr.Zero)
            {
                return null;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {

                IntPtr res = zalvabexPhysicsPhysicsBaseCreateTriMeshRigidBody(obj, SharpZalvabexBase.GUID.ManagedGuidToNativeGuid(guid), massCenter, mass, kinematic, mtx, scl, group, mask);

                if (res == IntPtr.Zero) {
                    return null;
                }

                return new RigidBody(res);
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseCreateTriMeshRigidBody")]
        private static extern IntPtr zalvabexPhysicsPhysicsBaseCreateTriMeshRigidBody(IntPtr ptr, byte[] guid, SharpZalvabexMath.Vector3 massCenter, float mass, bool kinematic, SharpZalvabexMath.Matrix4 mtx, SharpZalvabexMath.Vector3 scl, ushort group, ushort mask);


        /// <summary>
        /// Every vehicle setting is a separate float passed in the exact order of the native
        /// signature, so swapping two arguments compiles but changes behaviour. The zero-handle
        /// test runs after callPInvokeFunc returns, outside the delegate, and turns a zero handle
        /// into null; any other handle is wrapped in a Vehicle.
        /// </summary>
        public Vehicle createVehicle(float width, float height, float depth, float wheelRadius, float wheelWidth, float wheelFriction, float suspensionRestLength, float connectionHeight, float suspensionStiffness, float suspensionDamping, float suspensionCompression, float rigidbodyOffsetX, float rigidbodyOffsetY, float rigidbodyOffsetZ, float positionX, float positionY, float positionZ, float mass)
        {
            if (obj == System.IntPtr.Zero)
            {
                return null;
            }
            
            IntPtr r = SharpZalvabex.Common.callPInvokeFunc(() => {
                return zalvabexPhysicsPhysicsBaseCreateVehicle(obj, width, height, depth, wheelRadius, wheelWidth, wheelFriction, suspensionRestLength, connectionHeight, suspensionStiffness, suspensionDamping, suspensionCompression, rigidbodyOffsetX, rigidbodyOffsetY, rigidbodyOffsetZ, positionX, positionY, positionZ, mass);
            });

            if (r == IntPtr.Zero)
            {
                return null;
            }

            return new Vehicle(r);
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseCreateVehicle")]
        private static extern IntPtr zalvabexPhysicsPhysicsBaseCreateVehicle(IntPtr ptr, float width, float height, float depth, float wheelRadius, float wheelWidth, float wheelFriction, float suspensionRestLength, float connectionHeight, float suspensionStiffness, float suspensionDamping, float suspensionCompression, float rigidbodyOffsetX, float rigidbodyOffsetY, float rigidbodyOffsetZ, float positionX, float positionY, float positionZ, float mass);


        /// <summary>
        /// Advances the native world by delta, passed straight through with no clamp and no check
        /// for zero or negative values.
        /// </summary>
        public void update (float delta) {
            if (obj == System.IntPtr.Zero)
            {
                return;
            }
            

            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexPhysicsPhysicsBaseUpdate(obj, delta);
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseUpdate")]
        private static extern void zalvabexPhysicsPhysicsBaseUpdate(IntPtr ptr, float delta);


        /// <summary>
        /// Reads an int from native code and casts it to DebugDrawError with no range check, so an
        /// int with no matching member comes back as that raw value. Without a world handle the
        /// method returns DebugDrawError.None.
        /// </summary>
        public DebugDrawError getDebugDrawError ()
        {
            if (obj == System.IntPtr.Zero)
            {
                return DebugDrawError.None;
            }
            
            return SharpZalvabex.Common.callPInvokeFunc(() => {
                return (DebugDrawError)(zalvabexPhysicsPhysicsBaseGetDebugDrawError(obj));
            });
        }
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsBaseGetDebugDrawError")]
        private static extern int zalvabexPhysicsPhysicsBaseGetDebugDrawError(IntPtr ptr);

    }
}
