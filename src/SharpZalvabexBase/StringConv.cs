/*
 * Converts strings to null-terminated UTF-8 byte arrays for native calls, and decodes UTF-8 from
 * native pointers or managed buffers back into strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SharpZalvabexBase
{
    public class StringConv
    {
        public static Byte[] convert(string src)
        {
            Byte[] bytes = Encoding.UTF8.GetBytes(src);
            // One extra zero byte terminates the string: "ab" becomes 61 62 00.
            Byte[] result = new Byte[bytes.Length + 1];
            Array.Copy(bytes, result, bytes.Length);
            return result;
        }

        public static string New(IntPtr ptr, int length)
        {
            if (ptr == IntPtr.Zero)
            {
                return "";
            }
            // Copies exactly length bytes and decodes only those; the spare byte is never read. A
            // zero pointer gives "" without reading anything.
            byte[] buff = new byte[length + 1];
            Marshal.Copy(ptr, buff, 0, length);
            return Encoding.UTF8.GetString(buff, 0, length);

        }
        public static string New(Byte[] buffer, int length)
        {
            // Zero length returns "" without touching buffer, so buffer may be null in that case.
            if (length == 0)
            {
                return "";
            }
            return Encoding.UTF8.GetString(buffer, 0, length);
        }
    }
}
