/*
 * Saves records through a Catalog and loads them into a fresh one, checking that they come back
 * equal. It also reads an older, shorter record with defaults for the missing fields. A damaged
 * sub-record is skipped while the rest loads, and the test checks what DiffCheckWriter leaves out.
 * Each test replaces the process-wide Catalog.sInstance.
 */
using System;
using System.IO;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;
using Xunit;

namespace SharpZalvabex.Tests.GameData
{
    public class CatalogTests
    {
        /// <summary>
        /// Sets Catalog.sInstance as well as returning the catalog, so code that reaches for the
        /// shared instance sees the one under test.
        /// </summary>
        static Catalog NewCatalog(string dir)
        {
            Catalog.sInstance = new Catalog { ProjectDir = dir };
            return Catalog.sInstance;
        }

        static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "catalogtests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Serializes one chunk as RomItem.writeChunk writes it; null gives a plain BinaryWriter,
        /// and a DiffCheckType gives a DiffCheckWriter that leaves fields out as the last test
        /// checks.
        /// </summary>
        static byte[] Chunk(IChunk chunk, DiffCheckWriter.DiffCheckType? type = null)
        {
            var stream = new MemoryStream();
            RomItem.writeChunk(type == null ? new BinaryWriter(stream) : new DiffCheckWriter(stream, type.Value), chunk);
            return stream.ToArray();
        }

        /// <summary>
        /// Returns the only offset where part occurs in data; Single throws if it occurs zero times
        /// or more than once, so a mismatch fails the test instead of patching the wrong place.
        /// </summary>
        static int IndexOf(byte[] data, byte[] part)
        {
            return Enumerable.Range(0, data.Length - part.Length + 1).Single(i => data.Skip(i).Take(part.Length).SequenceEqual(part));
        }

        [Fact]
        public void RecordsSavedWithTheCatalogLoadBackEqual()
        {
            var dir = NewDir();
            var catalog = NewCatalog(dir);
            var cast = new Cast { name = "Ann", level = 7, tags = "party" };
            var item = new NItem { name = "Potion", price = 30, range = 2.5f };
            var formula = new Formula { name = "damage", Text = "a.atk * 2" };
            cast.EnsureAISheets();
            foreach (var rom in new RomItem[] { cast, item, formula })
                catalog.addItem(rom, Catalog.OVERWRITE_RULES.NEVER);
            catalog.save(Catalog.FileType.RBR, false, false, true, "");

            var back = NewCatalog(dir);
            back.load(Catalog.FileType.RBR);

            foreach (var rom in new RomItem[] { cast, item, formula })
            {
                var loaded = back.getItemFromGuid(rom.guId);
                Assert.IsType(rom.GetType(), loaded);
                // equalChunk compares the two records' serialized form; the type name is the
                // failure message.
                Assert.True(RomItem.equalChunk(rom, loaded), rom.GetType().Name);
            }
            // The GameSettings the Cast made while saving is loaded before the records that read it.
            Assert.Single(back.getFiltered<GameSettings>());
            Assert.Equal(formula, back.getItemFromGuid<Formula>(formula.guId));
            // CheckDiff is false while the saved and loaded formulas match and turns true once the
            // in-memory Text changes.
            Assert.False(new RomItem.GenericChunk<Formula>(formula).CheckDiff(back.getItemFromGuid(formula.guId)));
            formula.Text = "a.atk * 3";
            Assert.True(new RomItem.GenericChunk<Formula>(formula).CheckDiff(back.getItemFromGuid(formula.guId)));
        }

        [Fact]
        public void OlderShorterRecordLoadsWithItsDefaults()
        {
            NewCatalog("");
            var item = new NItem { name = "Old", price = 12, catcherMaxLevel = 3, range = 5f, useEnhance = true, tags = "t" };
            NItem back = new NItem();
            // Before version 23 a record had no tags and category; this one also ends before range.
            Catalog.sRomVersion = 20;
            try
            {
                var stream = new MemoryStream();
                item.save(new BinaryWriter(stream));
                var full = stream.ToArray();
                // tail counts the bytes the newer format has past the old record's end. It adds
                // fixed fields of 4, 1, 1, 16 and 1 bytes and three chunks measured with Chunk, so
                // the cut follows their current sizes.
                int tail = 4 + 1 + Chunk(item.ext).Length + 1 + 16 + Chunk(item.EffectParamSettings).Length + 1 + Chunk(item.flavorTexts).Length;
                var old = new MemoryStream();
                var writer = new BinaryWriter(old);
                // readChunk reads a length before the body, so the shortened body is written after
                // its own length.
                writer.Write(full.Length - tail);
                writer.Write(full, 0, full.Length - tail);
                old.Position = 0;
                RomItem.readChunk(new BinaryReader(old), back);
            }
            finally
            {
                Catalog.resetCurrentRomVersion();
            }

            Assert.Equal(new object[] { item.guId, "Old", 12, 3 }, new object[] { back.guId, back.name, back.price, back.catcherMaxLevel });
            // Fields past the cut keep the values of a new NItem: range 1, useEnhance false and
            // tags empty.
            Assert.Equal(new object[] { 1f, false, "" }, new object[] { back.range, back.useEnhance, back.tags });
        }

        [Fact]
        public void BrokenSubRecordIsSkippedWhileTheRestLoads()
        {
            var dir = NewDir();
            var catalog = NewCatalog(dir);
            var item = new NItem { name = "Broken", usePictBook = false, pictBookItem = Guid.NewGuid() };
            item.ext.setInt("marker", 7);
            var formula = new Formula { Text = "1" };
            catalog.addItem(item, Catalog.OVERWRITE_RULES.NEVER);
            catalog.addItem(formula, Catalog.OVERWRITE_RULES.NEVER);
            catalog.save(Catalog.FileType.RBR, false, false, true, "");

            // The ext sub-record now claims a second entry that is not there.
            var path = Directory.GetFiles(dir).Single();
            var bytes = File.ReadAllBytes(path);
            // Writes 2 over the four bytes starting at offset 4 of the ext chunk, which is found
            // by its exact serialized bytes in the saved file.
            BitConverter.GetBytes(2).CopyTo(bytes, IndexOf(bytes, Chunk(item.ext)) + 4);
            File.WriteAllBytes(path, bytes);

            var back = NewCatalog(dir);
            back.load(Catalog.FileType.RBR);
            var loaded = back.getItemFromGuid<NItem>(item.guId);
            // The marker still reads 7, and the fields after ext and the other record still load.
            Assert.Equal(7, loaded.ext.getInt("marker"));
            Assert.Equal(item.pictBookItem, loaded.pictBookItem);
            Assert.False(loaded.usePictBook);
            Assert.Equal("1", back.getItemFromGuid<Formula>(formula.guId).Text);
        }

        [Fact]
        public void DiffCheckWriterLeavesOutTheNameOnlyWhenExcludingName()
        {
            var a = new Formula { name = "A", category = "x", Text = "a.atk" };
            var b = new Formula { guId = a.guId, name = "B", category = "y", Text = "a.atk" };
            Func<RomItem, DiffCheckWriter.DiffCheckType, byte[]> bytes = (rom, type) => Chunk(rom, type);

            // Records that differ only in name and category give equal bytes under ExcludingName;
            // under All they still differ.
            Assert.Equal(bytes(a, DiffCheckWriter.DiffCheckType.ExcludingName), bytes(b, DiffCheckWriter.DiffCheckType.ExcludingName));
            Assert.NotEqual(bytes(a, DiffCheckWriter.DiffCheckType.All), bytes(b, DiffCheckWriter.DiffCheckType.All));
            b.name = "A";
            // All leaves out only the category, None keeps it.
            Assert.Equal(bytes(a, DiffCheckWriter.DiffCheckType.All), bytes(b, DiffCheckWriter.DiffCheckType.All));
            Assert.NotEqual(bytes(a, DiffCheckWriter.DiffCheckType.None), bytes(b, DiffCheckWriter.DiffCheckType.None));
        }
    }
}
