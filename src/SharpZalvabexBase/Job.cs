/*
 * Lets managed subclasses run work from the native job system. Each Job takes a unique id from a
 * static counter at construction and joins a static list. addJob registers that id with native
 * code together with one shared static callback. When native code calls back with an id, the
 * matching Job is found under a lock and its virtual func runs. isEndJob polls completion through
 * the handle returned at registration.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace SharpZalvabexBase
{
    public class Job
    {
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexBaseJobAddExternalJob(
            int id,
            JobCallback proc
           );
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexBaseJobIsEndExternalJob(
            IntPtr ptr
           );
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseJobStartJobThread();

        delegate void JobCallback(int id);
        private int _id;


        /// <summary>
        /// Static so the delegate passed to native code stays reachable for as long as native code
        /// may call it.
        /// </summary>
        static JobCallback s_callback = MyJobCallback;





        /// <summary>
        /// Entries stay in this list once added, because nothing in this class removes them.
        /// </summary>
        static List<Job> s_list = new List<Job>();
        static int s_nextID = 0;

        static object lockObject = new object();
        static void MyJobCallback(int id)
        {
            Job job = null;
            lock (lockObject)
            {
                foreach (var j in s_list)
                {
                    if (j._id == id)
                    {
                        job = j;
                        break;
                    }
                }
            }

            // Runs after the lock is released, so a long func does not block construction or
            // lookups for other jobs.
            job.func();

        }
        private IntPtr _native = IntPtr.Zero;
        public Job()
        {
            lock (lockObject)
            {
                _id = s_nextID;
                s_nextID++;
                s_list.Add(this);
            }


        }

        public static void addJob(Job job)
        {
            SharpZalvabex.Common.callPInvoke(() =>
           {
               job._native = zalvabexBaseJobAddExternalJob(job._id, s_callback);
           });
        }
        public static bool isEndJob(Job job)
        {
            return SharpZalvabex.Common.callPInvokeFunc<bool>(() =>
           {
               // A zero handle counts as finished, so a Job never passed to addJob reports true.
               if (job._native == IntPtr.Zero)
               {
                   return true;
               }
               return zalvabexBaseJobIsEndExternalJob(job._native);
           });
        }
        public static void startJobThread()
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexBaseJobStartJobThread();
            });

        }

        public virtual void func()
        {

        }
    }
}
