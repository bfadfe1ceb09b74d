/*
 * Wraps a native physics object handle and forwards transform, body, collider, constraint,
 * hierarchy and enable-state calls to the native library through SharpZalvabex.Common. The
 * parameterless constructor creates a native object that this wrapper owns and releases in
 * Dispose. The IntPtr constructor wraps an existing handle without taking ownership, so Dispose
 * leaves it alone. Each instance method first checks that _self is non-zero. Once an owned handle
 * is disposed, setters do nothing and getters return identity, null, false or 0. String arguments
 * are converted with StringConv.convert before the call, and the static methods act on a global
 * inactive display id set that needs no handle.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabexMath;
using SharpZalvabexBase;

namespace SharpZalvabexPhysics
{
    /// <summary>
    /// ネイティブのPhysicsObjectに対応する
    /// </summary>
    public class PhysicsObject :IDisposable
    {
        /// <summary>
        /// The only path that sets ownptr, so only wrappers built here release their native object.
        /// </summary>
        public PhysicsObject()
        {
            _self = SharpZalvabex.Common.callPInvokeFunc<IntPtr>(() =>{return zalvabexPhysicsPhysicsObjectCreateEmpty(StringConv.convert("emptyPhysicsObject"));});
            ownptr = true;
        }
        /// <summary>
        /// Wraps a handle without owning it; Dispose will not release it, so its lifetime stays
        /// with whoever created it.
        /// </summary>
        public PhysicsObject(System.IntPtr obj)
        {
            _self = obj;
        }

		#region DllImport
        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexPhysicsPhysicsObjectCreateEmpty(byte[] name);
		[DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectRemoveRef(IntPtr ptr);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectClearPhysics(IntPtr ptr);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectSetFellowId(IntPtr ptr, Int32 id);

        //変形関係
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectSetLocalMatrix(IntPtr ptr, Matrix4 mtx);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectSetTranslate(IntPtr ptr, Vector3 t);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectSetRotate(IntPtr ptr, Quat t);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectSetScale(IntPtr ptr, Vector3 s);
        /// <summary>
        /// The final flag receives controlRigidBody from addRigidBody and is always true from
        /// setRigidBody.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectAddRigidBody(IntPtr ptr, IntPtr rigidbody, byte[] nodename,Matrix4 mtx,byte[] name,bool isControl);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectAddCollider(IntPtr ptr, IntPtr collider, byte[] nodename, Matrix4 mtx, byte[] name);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectAddSixDofConstraint(IntPtr ptr, byte[] nameA,byte[] nameB,Vector3 worldPivot,Vector3 lowerSlideLimit, Vector3 upperSlideLimit,Vector3 lowerAngularLimit, Vector3 upperAngularLimit,bool[] spring,float[] stiffnes,float[] damping);
        //データ抽出
        [DllImport("zalvabexCore.dll")]
        private static extern Matrix4 zalvabexPhysicsPhysicsObjectGetNodeWorldMatrix(IntPtr ptr, byte[] nameA);
        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexPhysicsPhysicsObjectGetRigidBody(IntPtr ptr, byte[] nameA);
        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexPhysicsPhysicsObjectGetCollider(IntPtr ptr, byte[] nameA);
        //ビューワ関係
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectSetDisplayID(IntPtr ptr, UInt32 displayID);
        [DllImport("zalvabexCore.dll")]
        private static extern UInt32 zalvabexPhysicsPhysicsObjectGetDisplayID(IntPtr ptr);

        //要素間関係
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectSetParent(IntPtr ptr, IntPtr parent,byte[] nodename);

        //フレーム関係


        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectUpdateMatrix(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern Matrix4 zalvabexPhysicsPhysicsObjectGetWorldMatrix(IntPtr ptr);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectEnable(IntPtr ptr);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectDisable(IntPtr ptr);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectActivate(IntPtr ptr);
        /// <summary>
        /// The native bool is read as one byte; without I1 the default marshalling would read a
        /// four-byte Win32 BOOL.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        [DllImport("zalvabexCore.dll")]
        private static extern bool zalvabexPhysicsPhysicsObjectIsEnableSelf(IntPtr ptr);
        [return: MarshalAs(UnmanagedType.I1)]
        [DllImport("zalvabexCore.dll")]
        private static extern bool zalvabexPhysicsPhysicsObjectIsEnableInHierarchy(IntPtr ptr);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectAddInactiveDispayID(UInt32 displayID);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectRemoveInactiveDispayID(UInt32 displayID);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsObjectClearInactiveDispayID();

        #endregion

        /// <summary>
        /// Zero after an owning Dispose, or when native creation returned zero; every instance
        /// method checks it first.
        /// </summary>
        IntPtr _self = IntPtr.Zero;
        bool ownptr;
        
        /// <summary>
        /// The class declares no finalizer, so an owned native object is released only through
        /// Dispose. Zeroing _self makes a repeat call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (ownptr && _self != IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexPhysicsPhysicsObjectRemoveRef(_self);
                });
                _self = IntPtr.Zero;
            }
        }
        #region IDisposable Support
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }        

        public void clearPhysics()
        {
            if (_self != IntPtr.Zero)
                SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectClearPhysics(_self); });
        }
        public void setFellowId(int id)
        {
            if (_self != IntPtr.Zero)
                SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectSetFellowId(_self, id); });
        }
        public void setLocalMatrix(Matrix4 mtx)
        {
            if (_self != IntPtr.Zero)
                SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectSetLocalMatrix(_self, mtx); });
        }
        /// <summary>
        /// Differs from setLocalMatrix only in passing mtx.scaleIdentity() in place of mtx.
        /// </summary>
        public void setLocalMatrixWithoutScale(Matrix4 mtx)
        {
            if (_self != IntPtr.Zero)
                SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectSetLocalMatrix(_self, mtx.scaleIdentity()); });
        }
        public void setTranslate(Vector3 trans)
        {
            if (_self != IntPtr.Zero)
                SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectSetTranslate(_self, trans); });
        }
        public void setRotate(Quat q)
        {
            if (_self != IntPtr.Zero)
                SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectSetRotate(_self, q); });
        }
        public void setScale(Vector3 scale)
        {
            if (_self != IntPtr.Zero)
                SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectSetScale(_self, scale); });
        }


        /// <summary>
        /// Attaches rb at node "_root" under the fixed name "noname" as a controlling body, and
        /// passes the inverse of offset. Example: an offset translating by (1,0,0) reaches the
        /// native side as a translation by (-1,0,0). addRigidBody passes its offset unchanged.
        /// </summary>
        public void setRigidBody(RigidBody rb,Matrix4 offset)
        {
            // rb is dereferenced here, so a null rb throws NullReferenceException; a body with a
            // zero handle is skipped.
            if (_self != IntPtr.Zero && rb.obj != IntPtr.Zero)
                SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectAddRigidBody(_self, rb.obj, StringConv.convert("_root"), Matrix4.inverse(offset), StringConv.convert("noname"), true); });
        }

        /// <summary>
        /// Unlike setRigidBody, the caller chooses the node, the object name, whether the body is
        /// controlling, and the offset, which is passed unchanged.
        /// </summary>
        public void addRigidBody(RigidBody rb,string nodename, Matrix4 offset,string objname,bool controlRigidBody)
        {
            if (_self != IntPtr.Zero && rb.obj != IntPtr.Zero)
                SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectAddRigidBody(_self, rb.obj, StringConv.convert(nodename), offset, StringConv.convert(objname), controlRigidBody); });
        }

        /// <summary>
        /// cd must be non-null; a collider with a zero obj handle is skipped without error.
        /// </summary>
        public void addCollider(Collider cd, string nodename, Matrix4 offset, string objname)
        {
            if (_self != IntPtr.Zero && cd.obj != IntPtr.Zero)
                SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectAddCollider(_self, cd.obj, StringConv.convert(nodename), offset, StringConv.convert(objname)); });
        }

        /// <summary>
        /// nameA and nameB are only converted and passed on; this method checks neither them nor
        /// the array arguments.
        /// </summary>
        public void addSixDofConstraint(string nameA, string nameB, Vector3 worldPivot, Vector3 lowerSlideLimit, Vector3 upperSlideLimit, Vector3 lowerAngularLimit, Vector3 upperAngularLimit, bool[] spring, float[] stiffnes, float[] damping)
        {
            if (_self == IntPtr.Zero)
                return;
            SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectAddSixDofConstraint(_self, StringConv.convert(nameA), StringConv.convert(nameB), worldPivot, lowerSlideLimit, upperSlideLimit, lowerAngularLimit, upperAngularLimit, spring, stiffnes, damping); });
        }

        public void resetRigidBodyPosition()
        {

        }

        /// <summary>
        /// Without a handle it returns identity, which the caller cannot tell apart from a real
        /// identity result.
        /// </summary>
        public Matrix4 getNodeWorldMatrix(string name)
        {
            if (_self == IntPtr.Zero)
                return Matrix4.identity();
            return SharpZalvabex.Common.callPInvokeFunc<Matrix4>(() => { return zalvabexPhysicsPhysicsObjectGetNodeWorldMatrix(_self, StringConv.convert(name)); });
        }
        /// <summary>
        /// Each successful call builds a new RigidBody around the returned pointer, so two calls
        /// give separate wrapper objects; a zero pointer gives null.
        /// </summary>
        public RigidBody getRigidBody(string name)
        {
            if (_self == IntPtr.Zero)
                return null ;
            IntPtr ptr = SharpZalvabex.Common.callPInvokeFunc<IntPtr>(() => { return zalvabexPhysicsPhysicsObjectGetRigidBody(_self, StringConv.convert(name)); });
            if (ptr == IntPtr.Zero)
                return null;
            return new RigidBody(ptr);
        }
        /// <summary>
        /// Same lookup pattern as getRigidBody: null without a handle or when the native side
        /// returns zero.
        /// </summary>
        public Collider getCollider(string name)
        {
            if (_self == IntPtr.Zero)
                return null;
            IntPtr ptr = SharpZalvabex.Common.callPInvokeFunc<IntPtr>(() => { return zalvabexPhysicsPhysicsObjectGetCollider(_self, StringConv.convert(name)); });
            if (ptr == IntPtr.Zero)
                return null;
            return new Collider(ptr);
        }

        public void setDisplayID(UInt32 displayID)
        {
            if (_self == IntPtr.Zero)
                return;
            SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectSetDisplayID(_self, displayID); });
        }

        /// <summary>
        /// Returns 0 when there is no handle.
        /// </summary>
        UInt32 getDisplayID()
        {
            if (_self == IntPtr.Zero)
                return 0;
            return SharpZalvabex.Common.callPInvokeFunc<UInt32>(() => { return zalvabexPhysicsPhysicsObjectGetDisplayID(_self); });
        }
        
        /// <summary>
        /// parent must be non-null. A disposed owning parent passes a zero handle, because its
        /// _self has been cleared.
        /// </summary>
        public void setParent(PhysicsObject parent,string nodename)
        {
            if (_self == IntPtr.Zero)
                return;
            SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectSetParent(_self, parent._self,StringConv.convert(nodename)); });
        }


        public void updateMatrix()
        {
            if (_self == IntPtr.Zero)
                return;
            SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectUpdateMatrix(_self); });
        }

        /// <summary>
        /// Returns identity without a handle, as getNodeWorldMatrix does.
        /// </summary>
        public Matrix4 getWorldMatrix()
        {
            if (_self == IntPtr.Zero)
                return Matrix4.identity();
            return SharpZalvabex.Common.callPInvokeFunc<Matrix4>(() => { return zalvabexPhysicsPhysicsObjectGetWorldMatrix(_self); });
        }

        /// <summary>
        /// enable, disable and activate all do nothing after an owning Dispose.
        /// </summary>
        public void enable()
        {
            if (_self == IntPtr.Zero)
                return;
            SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectEnable(_self); });
        }
        public void disable()
        {
            if (_self == IntPtr.Zero)
                return;
            SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectDisable(_self); });
        }
        public void activate()
        {
            if (_self == IntPtr.Zero)
                return;
            SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectActivate(_self); });
        }
        /// <summary>
        /// false without a handle, the same result as a disabled object.
        /// </summary>
        public bool isEnableSelf()
        {
            if (_self == IntPtr.Zero)
                return false;
            return SharpZalvabex.Common.callPInvokeFunc<bool>(() => { return zalvabexPhysicsPhysicsObjectIsEnableSelf(_self); });
        }
        /// <summary>
        /// Also false without a handle.
        /// </summary>
        public bool isEnableInHierarchy()
        {
            if (_self == IntPtr.Zero)
                return false;
            return SharpZalvabex.Common.callPInvokeFunc<bool>(() => { return zalvabexPhysicsPhysicsObjectIsEnableInHierarchy(_self); });
        }
        /// <summary>
        /// These three static methods need no handle and change one display id set shared across
        /// the native library.
        /// </summary>
        public static void addInactiveDisplayID(UInt32 id)
        {
            SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectAddInactiveDispayID(id); });
        }
        public static void removeInactiveDisplayID(UInt32 id)
        {
            SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectRemoveInactiveDispayID(id); });
        }
        public static void clearInactiveDisplayID()
        {
            SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsObjectClearInactiveDispayID(); });
        }
    }
}
