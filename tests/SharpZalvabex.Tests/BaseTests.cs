/*
 * Checks the string and GUID conversions used at the native boundary. Strings go out as UTF-8 with
 * a terminating zero and come back from a given byte count. A Guid goes out as 16 bytes and
 * converts back unchanged.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabexBase;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class BaseTests
    {
        [Fact]
        public void StringConvTerminatesUtf8AndReadsBackAGivenLength()
        {
            byte[] bytes = StringConv.convert("aé");
            Assert.Equal(new byte[] { 0x61, 0xC3, 0xA9, 0 }, bytes);

            IntPtr p = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, p, bytes.Length);
            // é takes two UTF-8 bytes, so a length of 1 stops after 'a' and a length of 3 covers
            // both characters.
            Assert.Equal("a", StringConv.New(p, 1));
            Assert.Equal("aé", StringConv.New(p, 3));
            Marshal.FreeHGlobal(p);
            // A null pointer or a null array reads as an empty string whatever length is passed.
            Assert.Equal("", StringConv.New(IntPtr.Zero, 5));
            Assert.Equal("", StringConv.New((byte[])null, 0));
        }

        [Fact]
        public void GuidRoundTripsThroughTheNativeByteForm()
        {
            Guid g = Guid.NewGuid();
            byte[] native = GUID.ManagedGuidToNativeGuid(g);
            Assert.Equal(16, native.Length);
            Assert.Equal(g, GUID.NativeGuidToManagedGuid(native));
        }
    }
}
