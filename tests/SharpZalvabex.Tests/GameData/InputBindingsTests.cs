/*
 * Checks InputBindings, where each name is addressed by category, device, action and slot. A save
 * and load round trip must compare equal, and a Clone must be independent. Swapping a name moves
 * the displaced name into the slot that held the new one, within one category and device. A
 * version 1 stream loads with a zero hash and replaces what was held before.
 */
using Mellero.Common.GameData;
using Xunit;
using static SharpZalvabex.Tests.GameData.Roms;
using C = Mellero.Common.GameData.InputBindings.Category;
using D = Mellero.Common.GameData.InputBindings.Device;

namespace SharpZalvabex.Tests.GameData
{
    public class InputBindingsTests
    {
        /// <summary>
        /// Writes src through its save into a stream and loads a new object from it, passing null
        /// as the first load argument.
        /// </summary>
        static InputBindings RoundTrip(InputBindings src)
        {
            var dst = new InputBindings();
            dst.load(null, Stream(src.save));
            return dst;
        }

        [Fact]
        public void BindingsSavedLoadBackEqualAndACloneIsSeparate()
        {
            var b = new InputBindings { BaseBindingsHashCode = 7 };
            b.SetInputName(C.Map, D.Key, 3, 2, "Space");
            b.SetInputName(C.Menu, D.Pad, 1, 0, "A");
            b.SetInputName(C.Map, D.Mouse, 1, 0, "Left");

            var c = RoundTrip(b);
            Assert.True(c == b);
            // slot 2 was padded with two empty slots; each category/device is its own table
            Assert.Equal(3, c.GetCount(C.Map, D.Key, 3));
            Assert.False(c.IsExist(C.Map, D.Key, 3, 0));
            Assert.Equal("Space", c.GetInputName(C.Map, D.Key, 3, 2));
            Assert.Null(c.GetInputName(C.Menu, D.Key, 1, 0));
            Assert.Equal("A", c.GetInputName(C.Menu, D.Pad, 1, 0));
            Assert.Null(c.GetInputName(C.Map, D.Mouse, 1, 0));

            var d = b.Clone();
            d.SetInputName(C.Map, D.Key, 3, 0, "X");
            // Changing the clone leaves b as it was, so the clone holds its own tables.
            Assert.True(d != b);
            Assert.Null(b.GetInputName(C.Map, D.Key, 3, 0));
        }

        [Fact]
        public void SwapGivesTheOldNameToTheSlotThatHeldTheNewOne()
        {
            var b = new InputBindings();
            b.SetInputName(C.Map, D.Key, 0, 0, "Up");
            b.SetInputName(C.Map, D.Key, 1, 1, "W");
            b.SetInputName(C.Menu, D.Key, 1, 1, "W");

            // W was at action 1 slot 1 of Map/Key; it moves to action 0 and Up takes its old
            // place, while the Menu table's W is left alone.
            b.SetInputNameWithSwap(C.Map, D.Key, 0, 0, "W");
            Assert.Equal("W", b.GetInputName(C.Map, D.Key, 0, 0));
            Assert.Equal("Up", b.GetInputName(C.Map, D.Key, 1, 1));
            Assert.Equal("W", b.GetInputName(C.Menu, D.Key, 1, 1));
        }

        [Fact]
        public void AVersionOneStreamLoadsWithTheDefaultHashOverClearedTables()
        {
            var b = new InputBindings { BaseBindingsHashCode = 9 };
            b.SetInputName(C.Menu, D.Pad, 0, 0, "B");
            // After this load the hash falls back to 0 rather than keeping 9, and the Menu/Pad
            // entry set beforehand is gone.
            b.load(null, Stream(w =>
            {
                // version 1: no hash; one table holding action 4 -> ["Enter"]
                foreach (var n in new[] { 1, 1, 1, 4, 1 })
                    w.Write(n);
                w.Write(false);
                w.Write("Enter");
            }));
            Assert.Equal(0, b.BaseBindingsHashCode);
            Assert.Equal("Enter", b.GetInputName(C.Map, D.Key, 4, 0));
            Assert.Equal(0, b.GetCount(C.Menu, D.Pad, 0));
        }
    }
}
