/*
 * Connects native physics notifications to managed objects. Each new instance binds any methods
 * named onUpdate, onStartContact, onContact, onEndContact or onDestroy found on its runtime type.
 * It registers natively with a bitmask of the ones found and gets back an id and a handle. The
 * instance is then entered in a static id-to-weak-reference map, through which the single static
 * callback dispatches events. Dispose unregisters at once, while the finalizer only queues the
 * entry until CleanUpDeleted runs.
 */
using SharpZalvabexMath;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SharpZalvabexPhysics
{
    public class PhysicsNotifyTarget : IDisposable
    {
        public class DeletedEntry
        {
            public int id;
            public IntPtr native = new IntPtr();
        }
        /// <summary>
        /// Filled by the finalizer and emptied by CleanUpDeleted; it is locked because finalizers
        /// run on their own thread.
        /// </summary>
        public static List<DeletedEntry> s_deletedList = new List<DeletedEntry>();
        /// <summary>
        /// One bit per callback; for example, a subclass with onUpdate and onEndContact yields 0x01
        /// | 0x08 = 0x09.
        /// </summary>
        private enum MethodMask
        {
            OnUpdate = 0x01,
            OnStartContact = 0x02,
            OnContact = 0x04,
            OnEndContact = 0x08,
            OnDestory = 0x10,
        }

        public IntPtr _native = IntPtr.Zero;
        /// <summary>
        /// _id is -1 until the native add writes it, and it returns to -1 after Dispose.
        /// </summary>
        private int _id = -1;

        private OnUpdateCallback onUpdate;
        private OnStartContactCallback onStartContact;
        private OnContactCallback onContact;
        private OnEndContactCallback onEndContact;
        private OnDestroyCallback onDestroy;

        private delegate void PhysicsNotifyTargetCallback(int type, int id, int otherID, Vector3 position, Vector3 normal);
        /// <summary>
        /// Held in a static field so that the delegate handed to native code stays reachable for
        /// the whole program, as a delegate that native code keeps calling must.
        /// </summary>
        static PhysicsNotifyTargetCallback s_callback = new PhysicsNotifyTargetCallback(callbackA);

        /// <summary>
        /// Entries for collected targets stay here until Dispose or CleanUpDeleted removes them.
        /// </summary>
        static Dictionary<int, WeakReference<PhysicsNotifyTarget>> s_list =
            new Dictionary<int, WeakReference<PhysicsNotifyTarget>>();

        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNotifyTargetAdd")]
        private static extern IntPtr zalvabexPhysicsPhysicsNotifyTargetAdd(ref int id, PhysicsNotifyTargetCallback callback, int methodMask);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNotifyTargetRemove")]
        private static extern void zalvabexPhysicsPhysicsNotifyTargetRemove(IntPtr ptr);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexPhysicsPhysicsNotifyTargetSetSelfIdentity")]
        private static extern void zalvabexPhysicsPhysicsNotifyTargetSetSelfIdentity(IntPtr tgt, IntPtr identity);
        /// <summary>
        /// Codes are 0 update, 1 start contact, 2 contact, 3 end contact and 4 destroy. Nothing is
        /// called if id does not resolve, or, for codes 1–3, if otherID does not resolve; any other
        /// code does nothing.
        /// </summary>
        private static void callbackA(int type, int id, int otherID, Vector3 position, Vector3 normal)
        {
            PhysicsNotifyTarget tgt = find(id);
            PhysicsNotifyTarget other = find(otherID);
            if (tgt == null) return;
            switch (type)
            {
                case 0: break;
                case 4: break;
                default:
                    if (other == null) return;
                    break;
            }

            switch (type)
            {
                case 0:
                    tgt.onUpdate?.Invoke();
                    break;
                case 1:
                    tgt.onStartContact?.Invoke(other, position, normal);
                    break;
                case 2:
                    tgt.onContact?.Invoke(other, position, normal);
                    break;
                case 3:
                    tgt.onEndContact?.Invoke(other, position, normal);
                    break;
                case 4:
                    tgt.onDestroy?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Locks s_deletedList first and s_list inside it; no other method holds both locks. Each
        /// queued handle is removed natively before the queue is cleared.
        /// </summary>
        public static void CleanUpDeleted()
        {
            lock (s_deletedList)
            {
                foreach (var entry in s_deletedList)
                {
                    lock (s_list)
                    {
                        s_list.Remove(entry.id);
                    }
                    SharpZalvabex.Common.callPInvoke(() =>
                    {
                        zalvabexPhysicsPhysicsNotifyTargetRemove(entry.native);
                    });
                }
                s_deletedList.Clear();
            }
        }

        /// <summary>
        /// Finds an instance method of any visibility by name and binds it to this, or returns
        /// null; CreateDelegate throws if the method's signature does not fit T.
        /// </summary>
        private T findCallback<T>(string methodName) where T : Delegate
        {
            System.Reflection.BindingFlags flags =
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.FlattenHierarchy;

            var m = this.GetType().GetMethod(methodName, flags);
            if (m != null)
            {
                return (T)Delegate.CreateDelegate(typeof(T), this, m);
            }
            return null;
        }

        /// <summary>
        /// The mask has to be built from the bound callbacks before registering, because native
        /// code learns only which bits are set; _id is filled in through ref.
        /// </summary>
        public PhysicsNotifyTarget()
        {
            onUpdate = findCallback<OnUpdateCallback>("onUpdate");
            onStartContact = findCallback<OnStartContactCallback>("onStartContact");
            onContact = findCallback<OnContactCallback>("onContact");
            onEndContact = findCallback<OnEndContactCallback>("onEndContact");
            onDestroy = findCallback<OnDestroyCallback>("onDestroy");

            int mask =
                (onUpdate == null ? 0 : (int)MethodMask.OnUpdate) |
                (onStartContact == null ? 0 : (int)MethodMask.OnStartContact) |
                (onContact == null ? 0 : (int)MethodMask.OnContact) |
                (onEndContact == null ? 0 : (int)MethodMask.OnEndContact) |
                (onDestroy == null ? 0 : (int)MethodMask.OnDestory);

            _native = SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexPhysicsPhysicsNotifyTargetAdd(ref _id, s_callback, mask);
            });
            lock (s_list)
            {
                s_list[_id] = new WeakReference<PhysicsNotifyTarget>(this);
            }
        }

        /// <summary>
        /// Does no native work and only queues the id and handle for CleanUpDeleted. Disposed
        /// objects never reach this, because Dispose suppresses finalization.
        /// </summary>
        ~PhysicsNotifyTarget()
        {
            lock (s_deletedList)
            {
                s_deletedList.Add(new DeletedEntry() { id = _id, native = _native });
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _id &gt;= 0 test under the lock makes a second Dispose a no-op, so Dispose runs the
        /// native remove at most once per instance.
        /// </summary>
        private void Dispose(bool disposing)
        {
            bool toDelete;
            lock (s_list)
            {
                toDelete = _id >= 0;
                if (toDelete)
                {
                    s_list.Remove(_id);
                }
                _id = -1;
            }
            if (toDelete)
            {
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexPhysicsPhysicsNotifyTargetRemove(_native);
                });
            }
        }

        /// <summary>
        /// Passes the other target's native handle, or IntPtr.Zero when identity is null.
        /// </summary>
        public void setSelfIdentity(PhysicsNotifyTarget identity)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexPhysicsPhysicsNotifyTargetSetSelfIdentity(
                    _native, identity == null ? IntPtr.Zero : identity._native);
            });
        }

        public int getID()
        {
            return _id;
        }

        /// <summary>
        /// Returns null when the id is unknown or its object has been collected.
        /// </summary>
        public static PhysicsNotifyTarget find(int id)
        {
            lock (s_list)
            {
                PhysicsNotifyTarget target = null;
                WeakReference<PhysicsNotifyTarget> res;
                s_list.TryGetValue(id, out res);
                if (res?.TryGetTarget(out target) == true)
                {
                    return target;
                }
            }
            return null;
        }

        public delegate void OnUpdateCallback();
        public delegate void OnStartContactCallback(PhysicsNotifyTarget other, Vector3 position, Vector3 normal);
        public delegate void OnContactCallback(PhysicsNotifyTarget other, Vector3 position, Vector3 normal);
        public delegate void OnEndContactCallback(PhysicsNotifyTarget other, Vector3 position, Vector3 normal);
        public delegate void OnDestroyCallback();
    }
}
