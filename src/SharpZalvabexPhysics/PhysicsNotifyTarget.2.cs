/*
 * Lets managed objects receive native physics events (update, contact start/stay/end, destroy)
 * through handler methods found by name. The constructor binds any onUpdate, onStartContact,
 * onContact, onEndContact or onDestroy method on the runtime type. It then registers with the
 * native side, passing a bitmask of the bound handlers and one shared static callback, and gets
 * back an id. The instance is stored in a static id-to-weak-reference table. When native code
 * calls callbackA with an event type and ids, it looks both targets up in that table and invokes
 * the matching handler. Dispose removes the table entry and the native registration at once, while
 * the finalizer only queues them in s_deletedList until CleanUpDeleted runs.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using SharpZalvabexMath;

namespace SharpZalvabexPhysics
{
    public class PhysicsNotifyTarget : IDisposable
    {
        /// <summary>
        /// Signatures a subclass's handler methods must match; the constructor binds them by method
        /// name, not by overriding.
        /// </summary>
        public delegate void OnUpdateCallback();
        public delegate void OnStartContactCallback(PhysicsNotifyTarget other, Vector3 position, Vector3 normal);
        public delegate void OnContactCallback(PhysicsNotifyTarget other, Vector3 position, Vector3 normal);
        public delegate void OnEndContactCallback(PhysicsNotifyTarget other, Vector3 position, Vector3 normal);
        public delegate void OnDestroyCallback();
        /// <summary>
        /// Each stays null when the runtime type has no method of that name, and its mask bit is
        /// then left out.
        /// </summary>
        OnUpdateCallback onUpdate;
        OnStartContactCallback onStartContact;
        OnContactCallback onContact;
        OnEndContactCallback onEndContact;
        OnDestroyCallback onDestroy;

        /// <summary>
        /// Bits OR'ed together to tell the native side which events have handlers.
        /// </summary>
        private enum MethodMask
        {
            OnUpdate = 1,
            OnStartContact = 2,
            OnContact = 4,
            OnEndContact = 8,
            OnDestory = 16
        }
        /// <summary>
        /// Shape of the single native entry point: type picks the event (0 update, 1 start, 2
        /// contact, 3 end, 4 destroy, per callbackA), and id and otherID are table keys.
        /// </summary>
        delegate void PhysicsNotifyTargetCallback(int type, int id, int otherID, Vector3 position, Vector3 normal);

        /// <summary>
        /// Registers a target with the event mask; the native side writes the new id through the
        /// ref parameter and returns the handle kept in _native.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexPhysicsPhysicsNotifyTargetAdd(ref int id, PhysicsNotifyTargetCallback callback, int methodMask);
		[DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsNotifyTargetRemove(IntPtr ptr);
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexPhysicsPhysicsNotifyTargetSetSelfIdentity(IntPtr tgt, IntPtr identity);



        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable; every
        /// instance shares it and is told apart only by id.
        /// </summary>
        static PhysicsNotifyTargetCallback s_callback = new PhysicsNotifyTargetCallback(callbackA);
        static void callbackA(int type, int id, int otherID, Vector3 position, Vector3 normal)
        {
            // Unknown ids and collected objects both give null, so events for disposed or
            // garbage-collected targets are dropped silently.
            PhysicsNotifyTarget self = find(id);
            PhysicsNotifyTarget other = find(otherID);
            if (self == null)
                return;
            // For contact types 1 to 3 a missing other also drops the event, so contact handlers
            // never receive a null other.
            if (type != 0 && type != 4 && other == null) // destroyA and update called without 'other'
                return;

            // Type values outside 0 to 4 match no case and are ignored.
            switch (type)
            {
                case 0:
                    self.onUpdate?.Invoke();
                    break;
                case 1:
                    self.onStartContact?.Invoke(other, position, normal);
                    break;
                case 2:
                    self.onContact?.Invoke(other, position, normal);
                    break;
                case 3:
                    self.onEndContact?.Invoke(other, position, normal);
                    break;
                case 4:
                    self.onDestroy?.Invoke();
                    break;
            }
        }
        /// <summary>
        /// Weak references keep the table from holding instances alive, so an undisposed target can
        /// still be collected and finalized.
        /// </summary>
        static Dictionary<int, WeakReference<PhysicsNotifyTarget>> s_list = new Dictionary<int, WeakReference<PhysicsNotifyTarget>>();

        public class DeletedEntry
        {
            public int id;
            public IntPtr native = IntPtr.Zero;
        }
        /// <summary>
        /// Filled by the finalizer and drained by CleanUpDeleted; every access locks the list
        /// itself.
        /// </summary>
        public static List<DeletedEntry> s_deletedList = new List<DeletedEntry>();
        /// <summary>
        /// Must be called from normal code to finish removing finalized targets, because the
        /// finalizer makes no native call. It locks s_deletedList and then s_list for each entry.
        /// </summary>
        public static void CleanUpDeleted()
        {
            lock(s_deletedList)
            {
                foreach(var entry in s_deletedList)
                {
                    lock (s_list)
                    {
                        s_list.Remove(entry.id);
                    }
                    SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsNotifyTargetRemove(entry.native); });
                }
                s_deletedList.Clear();
            }
        }
        public IntPtr _native = IntPtr.Zero;
        /// <summary>
        /// -1 means unregistered or already disposed; Dispose uses this to run its removal at most
        /// once.
        /// </summary>
        int _id = -1;
        public PhysicsNotifyTarget()
        {
            onUpdate = findCallback<OnUpdateCallback>("onUpdate");
            onStartContact = findCallback<OnStartContactCallback>("onStartContact");
            onContact = findCallback<OnContactCallback>("onContact");
            onEndContact = findCallback<OnEndContactCallback>("onEndContact");
            onDestroy = findCallback<OnDestroyCallback>("onDestroy");

            // Example: a subclass defining only onUpdate and onContact gives 1 | 4 = 5.
            var mask = ((onUpdate != null ? (int)MethodMask.OnUpdate : 0) |
                        (onStartContact != null ? (int)MethodMask.OnStartContact : 0) |
                        (onContact != null ? (int)MethodMask.OnContact : 0) |
                        (onEndContact != null ? (int)MethodMask.OnEndContact : 0) | 
                        (onDestroy != null?(int)MethodMask.OnDestory:0) 
                ); 
            // The native call sets _id, and the table insert below depends on that.
            _native = SharpZalvabex.Common.callPInvokeFunc<IntPtr>(() => { return zalvabexPhysicsPhysicsNotifyTargetAdd(ref _id, s_callback, mask); });

            lock(s_list)
            {
                // The indexer replaces any earlier entry that has the same id instead of throwing.
                s_list[_id] = new WeakReference<PhysicsNotifyTarget>(this);
            }
        }
        /// <summary>
        /// Runs only when Dispose was not called, since Dispose suppresses finalization; it records
        /// the id and handle for CleanUpDeleted.
        /// </summary>
        ~PhysicsNotifyTarget()
        {
            lock(s_deletedList)
            {
                s_deletedList.Add(new DeletedEntry{ id = _id, native = _native});
            }
        }
        /// <summary>
        /// Searches public and non-public instance methods of the runtime type.
        /// Delegate.CreateDelegate throws ArgumentException when a method of that name has a
        /// signature that does not fit T, and GetMethod throws AmbiguousMatchException when the
        /// name is overloaded.
        /// </summary>
        private T findCallback<T>(string methodName) where T : Delegate
        {
            const System.Reflection.BindingFlags bindingFlags =
        System.Reflection.BindingFlags.Public |
        System.Reflection.BindingFlags.NonPublic |
        System.Reflection.BindingFlags.Instance |
        System.Reflection.BindingFlags.FlattenHierarchy;

            var info = GetType().GetMethod(methodName, bindingFlags);
            if (info != null)
                return (T)Delegate.CreateDelegate(typeof(T), this, info);
            else
                return null;
        }
        /// <summary>
        /// Checking and resetting _id under the same lock makes a second Dispose skip both the
        /// table removal and the native removal.
        /// </summary>
        private void Dispose(bool disposing)
        {
            bool wasAlive;
            lock (s_list)
            {
                wasAlive = _id >= 0;
                if (wasAlive)
                    s_list.Remove(_id);
                _id = -1;
            }
            if (wasAlive) // Only remove native side if it was added
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexPhysicsPhysicsNotifyTargetRemove(_native);
                });
        }
        #region IDisposable Support
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Returns null both for an id that was never registered and for one whose target has been
        /// collected.
        /// </summary>
        public static PhysicsNotifyTarget find(int id)
        {
            lock(s_list)
            {
                PhysicsNotifyTarget target = null;
                WeakReference<PhysicsNotifyTarget> weakref;
                s_list.TryGetValue(id, out weakref);
                if (weakref != null)
                {
                    if (weakref.TryGetTarget(out target))
                        return target;
                }
            }
            return null;
        }

        /// <summary>
        /// A null identity passes IntPtr.Zero to the native call.
        /// </summary>
        public void setSelfIdentity(PhysicsNotifyTarget identity)
        {
            SharpZalvabex.Common.callPInvoke(() => { zalvabexPhysicsPhysicsNotifyTargetSetSelfIdentity(_native, identity != null ? identity._native : IntPtr.Zero); });
        }
    }
}
