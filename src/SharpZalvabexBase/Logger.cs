/*
 * Routes native log messages to managed Logger subclasses. Each constructor takes the next id,
 * joins a static list and registers the id with native code, along with one shared static
 * callback. The callback decodes the message as UTF-8 and, under a lock on the list, calls output
 * on each listed Logger whose id matches. Release removes the Logger from the list and unregisters
 * its native handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;


namespace SharpZalvabexBase
{
    public class Logger
    {
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexBaseLoggerAddExternalLogger(int id,
            LogCallback proc);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseLoggerRemoveExternalLogger(IntPtr ptr);


        delegate void LogCallback(
            int id,
            uint type,
            IntPtr msg,
            int length
            );


        static int s_nextID = 0;
        static List<Logger> s_list = new List<Logger>();
        /// <summary>
        /// Static so the delegate handed to native code is not collected while native code can
        /// still call it.
        /// </summary>
        static LogCallback s_callback = MyLogCallback;

        static void MyLogCallback(int id,
            uint type,
            IntPtr msg,
            int length)
        {
            // Decoded before taking the lock, so a zero msg pointer gives an empty string and the
            // copy work happens outside it.
            string message = StringConv.New(msg, length);
            lock (s_list)
            {
                foreach (var logger in s_list)
                {
                    if (logger._id == id)
                    {
                        logger.output(type, message);
                    }
                }
            }

        }
        private int _id;

        private IntPtr _native = IntPtr.Zero;
        public Logger()
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                // The id, the list entry and the native registration are set together under one
                // lock. The list entry comes before registration, so a callback for the new id
                // finds its Logger.
                lock (s_list)
                {
                    _id = s_nextID;
                    s_nextID++;

                    s_list.Add(this);
                    _native = zalvabexBaseLoggerAddExternalLogger(_id, s_callback);
                }
            });

        }

        public void Release()
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                lock (s_list)
                {
                    s_list.Remove(this);
                }
                // Clearing the handle makes a second Release skip the native removal.
                if (_native != IntPtr.Zero)
                {
                    zalvabexBaseLoggerRemoveExternalLogger(_native);
                    _native = IntPtr.Zero;
                }
            });

        }

        public virtual void output(uint type, string msg)
        {

        }

    }
}
