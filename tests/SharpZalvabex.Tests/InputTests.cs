using System.Runtime.InteropServices;
using SharpZalvabexIO;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class InputTests
    {
        // Test-only export of the stand-in: moves a device's raw input (no device exists here).
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexStandInSetInput(int device, int input, float value);

        const INPUTID Space = INPUTID.kKEYBOARD_BEGIN + 32;

        [Fact]
        public void KeyShowsPressedThenHeldThenReleasedAfterUpdates()
        {
            var c = new Controller();
            c.addInput("jump", 0, Space, 0.5f);
            zalvabexStandInSetInput(0, (int)Space, 1);
            c.update(0.016f);
            Assert.True(c.isDown("jump") && c.isHold("jump") && c.isDownAny(0));
            c.update(0.016f);
            Assert.False(c.isDown("jump"));
            Assert.True(c.isHold("jump"));
            Assert.Equal(1.0f, c.getOldValue("jump"));
            zalvabexStandInSetInput(0, (int)Space, 0);
            c.update(0.016f);
            Assert.True(c.isUp("jump") && c.isRelease("jump"));
            c.update(0.016f);
            Assert.False(c.isUp("jump"));
            c.Release();
            // A released controller answers false to every query, and Release may come twice.
            Assert.False(c.isRelease("jump"));
            c.Release();
        }
    }
}
