/*
 * Forwards text to the native log output as null-terminated UTF-8, and can suspend that output.
 */
using System.Runtime.InteropServices;

#pragma warning disable IDE1006

namespace SharpZalvabexBase
{
    public class LogPost
    {
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseLogPostOutput(byte[] str);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseLogPostSuspend();
        /// <summary>
        /// A null str throws inside StringConv.convert, before reaching native code.
        /// </summary>
        public static void output(string str)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexBaseLogPostOutput(StringConv.convert(str));
            });
        }

        public static void suspend()
        {
            SharpZalvabex.Common.callPInvoke(() =>
          {
              zalvabexBaseLogPostSuspend();
          });
        }
    }
}
