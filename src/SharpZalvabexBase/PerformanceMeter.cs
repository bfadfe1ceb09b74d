/*
 * Brackets named timing periods in the native performance meter: begin opens a period and returns
 * its native handle, and end closes it. AutoPeriod ties that pair to a using block, opening the
 * period in its constructor and closing it in Dispose.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

#pragma warning disable IDE1006

namespace SharpZalvabexBase
{
    public class PerformanceMeter
    {
        public class AutoPeriod : IDisposable
        {

            IntPtr ptr = IntPtr.Zero;
            public AutoPeriod(string name)
            {

                ptr = PerformanceMeter.begin(name, System.Drawing.Color.Red);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {

                // Zeroing ptr after closing makes repeated Dispose calls close the period only
                // once.
                if (ptr != IntPtr.Zero)
                {
                    PerformanceMeter.end(ptr);
                    ptr = IntPtr.Zero;
                }

            }
        }

        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexBasePerformanceMeterNewPeriod(
            byte[] name,
            int type
           );
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexBasePerformanceMeterClosePeriod(
           IntPtr ptr
          );
        public static IntPtr begin(string name, System.Drawing.Color c)
        {
            return SharpZalvabex.Common.callPInvokeFunc<IntPtr>(() =>
           {
               // The name is sent as null-terminated UTF-8.
               return zalvabexBasePerformanceMeterNewPeriod(StringConv.convert(name), 0);
           });
        }

        public static void end(IntPtr p)
        {
            SharpZalvabex.Common.callPInvoke(() =>
           {
               zalvabexBasePerformanceMeterClosePeriod(p);
           });

        }
        public static void showCpu(bool flg)
        {

        }
    }
}
