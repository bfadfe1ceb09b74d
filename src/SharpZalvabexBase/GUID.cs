/*
 * Converts between System.Guid and its 16-byte array form; new Guid(byte[]) requires exactly 16
 * bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace SharpZalvabexBase
{
    public class GUID
    {
        public static byte[] ManagedGuidToNativeGuid(Guid guid)
        {

            return guid.ToByteArray();
        }

        public static Guid NativeGuidToManagedGuid(byte[] src)
        {
            return new Guid(src);
        }


    }

}
