/*
 * Drives managed Task subclasses from the native task system. Each Task takes a unique id and
 * joins a static list at construction. addTask registers the id with native code and one shared
 * static callback, and native code calls back with an id, a phase code and a delta. The callback
 * looks up the Task by id and dispatches the code to one of its lifecycle virtuals. run, shutdown
 * and setTimeScale control the native scheduler as a whole. Release only drops the Task from the
 * lookup list, while removeTask and Dispose act on its native registration.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace SharpZalvabexBase
{
    public class Task
    {
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexBaseTaskAddExternalTask(
            int id,
            TaskCallback proc
           );
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseTaskRemoveExternalTask(IntPtr ptr);
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexBaseTaskDeleteExternalTask(IntPtr ptr);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseTaskRun(bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseTaskShutDown();
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseTaskSetTimeScale(float scale);

        delegate void TaskCallback(
            int id,
            int type,
            float delta);

        /// <summary>
        /// Static so the delegate given to native code stays reachable while native code may call
        /// it.
        /// </summary>
        static TaskCallback s_callback = MyTaskCallback;
        /// <summary>
        /// An unknown id, or a type outside 0 to 5, is ignored. Example: (7, 1, 0.016f) finds the
        /// Task with id 7 and calls update(0.016f); type 5 calls finalize.
        /// </summary>
        static void MyTaskCallback(int id, int type, float delta)
        {
            Task t = find(id);
            if (t != null)
            {

                switch (type)
                {
                    case 0:
                        t.initialize();
                        break;
                    case 1:
                        t.update(delta);
                        break;
                    case 2:
                        t.startFixedUpdate(delta);
                        break;
                    case 3:
                        t.afterAnimate(delta);
                        break;
                    case 4:
                        t.afterSimulate(delta);
                        break;
                    case 5:
                        t.finalize();
                        break;
                }
            }
        }

        static List<Task> s_list = new List<Task>();
        static int s_nextID = 0;
        /// <summary>
        /// A linear search under the list lock that returns the first match. It returns null for a
        /// released Task or an id that was never issued.
        /// </summary>
        static Task find(int id)
        {
            lock (s_list)
            {
                foreach (Task t in s_list)
                {
                    if (t.id == id)
                    {
                        return t;
                    }
                }
            }
            return null;
        }
        public static void addTask(Task t)
        {
            SharpZalvabex.Common.callPInvoke(() =>
        {
            // Stores the native handle that removeTask and Dispose use later.
            t._native = zalvabexBaseTaskAddExternalTask(t.id, s_callback);
        });

        }

        /// <summary>
        /// Makes no native call when the Task was never added, that is, when its handle is zero.
        /// </summary>
        public static void removeTask(Task t)
        {

            if (t._native != IntPtr.Zero)
            {

                SharpZalvabex.Common.callPInvoke(() =>
       {
           zalvabexBaseTaskRemoveExternalTask(t._native);
       });
            }
        }

        private IntPtr _native;
        private int id;
        /// <summary>
        /// The handle is cleared only when the native delete reports true. On false the handle is
        /// kept, so Dispose can be called again.
        /// </summary>
        public void Dispose()
        {
            if (_native != IntPtr.Zero)
            {
                if (SharpZalvabex.Common.callPInvokeFunc<bool>(() =>
            {
                return zalvabexBaseTaskDeleteExternalTask(_native);
            }))
                {
                    _native = IntPtr.Zero;
                }
            }
        }
        public static void run(bool flg)
        {
            SharpZalvabex.Common.callPInvoke(() =>
           {
               zalvabexBaseTaskRun(flg);
           });
        }
        public static void shutdown()
        {
            SharpZalvabex.Common.callPInvoke(() =>
           {
               zalvabexBaseTaskShutDown();
           });
        }


        public static void setTimeScale(float scale)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexBaseTaskSetTimeScale(scale);
            });
        }
        /// <summary>
        /// Only assigns the id and joins the list; the Task gets no callbacks until addTask
        /// registers it.
        /// </summary>
        public Task()
        {
            lock (s_list)
            {
                id = s_nextID;
                s_nextID++;
                s_list.Add(this);
            }
        }

        /// <summary>
        /// After this, find no longer returns the Task, so native callbacks for its id are ignored.
        /// The native registration itself is left as it is.
        /// </summary>
        public void Release()
        {
            lock (s_list)
            {
                s_list.Remove(this);
            }
        }

        /// <summary>
        /// Default lifecycle handlers do nothing; subclasses override the phases they need.
        /// </summary>
        public virtual void initialize()
        {
        }
        public virtual void update(float delta)
        {

        }
        public virtual void startFixedUpdate(float delta)
        {

        }
        public virtual void afterAnimate(float delta)
        {

        }
        public virtual void afterSimulate(float delta)
        {

        }
        /// <summary>
        /// Called for phase code 5. In C#, a method named finalize is an ordinary virtual method,
        /// not the object finalizer.
        /// </summary>
        public virtual void finalize()
        {

        }
    }

}
