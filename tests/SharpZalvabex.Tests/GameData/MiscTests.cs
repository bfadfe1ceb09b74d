/*
 * Checks four Misc helpers. One reads an image's size from a PNG header. One clamps a rectangle to
 * a bounding size. One places experience within a level from a threshold list. Two wrap angles,
 * into 0 to 360 and into a ±180 range.
 */
using System;
using System.IO;
using System.Linq;
using Mellero.Common;
using Microsoft.Xna.Framework;
using Xunit;

namespace SharpZalvabex.Tests.GameData
{
    public class MiscTests
    {
        [Fact]
        public void PngSizeIsReadBigEndianFromTheHeaderAndOtherFilesAreRefused()
        {
            var dir = Path.Combine(Path.GetTempPath(), "misctests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // After the 8-byte signature come the IHDR length and type, then width and height
                // as big-endian 32-bit ints: 0x00011170 is 70000 and 0x0000012C is 300; the file
                // is named with an uppercase extension.
                var png = new byte[] { 0x89, 0x50, 0x4e, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 1, 0x11, 0x70, 0, 0, 1, 0x2c, 8, 6, 0, 0, 0 };
                File.WriteAllBytes(Path.Combine(dir, "a.PNG"), png);
                int w, h;
                Assert.True(Misc.GetImageSize(Path.Combine(dir, "a.PNG"), out w, out h));
                Assert.Equal(new[] { 70000, 300 }, new[] { w, h });

                // a GIF named .png, a PNG cut short of its size, and a text file that cannot be decoded
                File.WriteAllText(Path.Combine(dir, "gif.png"), "GIF89a" + new string(' ', 30));
                // Twenty bytes end right after the width field, before the height.
                File.WriteAllBytes(Path.Combine(dir, "short.png"), png.Take(20).ToArray());
                File.WriteAllText(Path.Combine(dir, "b.txt"), "not an image");
                foreach (var name in new[] { "gif.png", "short.png", "b.txt" })
                {
                    Assert.False(Misc.GetImageSize(Path.Combine(dir, name), out w, out h));
                    // On failure both out values are set to 0.
                    Assert.Equal(new[] { 0, 0 }, new[] { w, h });
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ClampRectangleKeepsTouchingEdgesWithoutAreaAndZeroesAGap()
        {
            // A 30×30 rectangle at (-10, 90) in a 100×100 area loses its 10 columns left of 0,
            // giving x 0 and w 20; it runs from 90 to 120, so h becomes 10.
            int x = -10, y = 90, w = 30, h = 30;
            Assert.True(Misc.ClampRectangle(100, 100, ref x, ref y, ref w, ref h));
            Assert.Equal(new[] { 0, 90, 20, 10 }, new[] { x, y, w, h });
            // At (95, 95) with size 10 a 5×5 part stays inside, which has area.
            Assert.True(Misc.HasArea(Misc.ClampRectangle(100, 100, 95, 95, 10, 10)));

            // touching the right edge: a zero-width rectangle, not Empty, and without area
            x = 100; y = 0; w = 10; h = 10;
            Assert.True(Misc.ClampRectangle(100, 100, ref x, ref y, ref w, ref h));
            Assert.Equal(new[] { 100, 0, 0, 10 }, new[] { x, y, w, h });
            Assert.False(Misc.HasArea(Misc.ClampRectangle(100, 100, new Rectangle(100, 0, 10, 10))));

            x = 200; y = 5; w = 10; h = 10;
            // At x 200 the rectangle lies past the width with a gap, so the call returns false and
            // zeroes all four values.
            Assert.False(Misc.ClampRectangle(100, 100, ref x, ref y, ref w, ref h));
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { x, y, w, h });
        }

        [Fact]
        public void ExpInfoByLevelStartsTheLevelEmptyAndByExpCountsWithinIt()
        {
            // Level 1 runs from 0 exp, level 2 from 10 and level 3 from 30; 25 exp is 15 into
            // level 2 with 5 left.
            var list = new System.Collections.Generic.List<int> { 10, 30, 60 };
            Func<Misc.ExpInfo, int[]> f = e => new[] { e.currentLevelBaseExp, e.nextLevelBaseExp, e.currentLevelExp, e.currentLevelRemainingExp };
            Assert.Equal(new[] { 10, 30, 0, 20 }, f(Misc.GetExpInfoByLevel(list, 2)));
            Assert.Equal(new[] { 0, 10, 0, 10 }, f(Misc.GetExpInfoByLevel(list, 1)));
            Assert.Equal(new[] { 10, 30, 15, 5 }, f(Misc.GetExpInfoByExp(list, 25)));
        }

        [Fact]
        public void AnglesWrapInto360AndInto180()
        {
            Assert.Equal(270f, Misc.ClampAngle360(-90f));
            // 190 wraps to -170, and both 180 and -180 come out as 180, so the range is above -180
            // up to 180.
            Assert.Equal(new[] { -170f, 180f, 180f }, new[] { Misc.ClampAngle180(190f), Misc.ClampAngle180(180f), Misc.ClampAngle180(-180f) });
        }
    }
}
