/*
 * Imports images, effects and sounds into a temporary project and checks where the copies land,
 * what the catalog and engine hold, and when a resource counts as an error. InNewProject makes a
 * fresh Catalog the shared instance and the project folder the current directory for the duration
 * of one test; SourceFile and WriteWav create inputs outside that project so imports really copy.
 * Two tests need no project: the NSprite CSV export with a local catalog, and the thumbnail flow
 * driven through the static createThumbnailFunction hook.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Xunit;

namespace SharpZalvabex.Tests.GameData
{
    // Catalog.sInstance and the current directory are shared: tests that set them must not run at once.
    public class ResourceTests
    {
        // Resource paths are relative to the project folder, the current directory while it is open.
        internal static void InNewProject(Action<Catalog> test)
        {
            // Saved so the finally block can put it back even when the test throws; otherwise
            // later tests would resolve relative paths against this project.
            string previous = Directory.GetCurrentDirectory();
            string dir = Path.Combine(Path.GetTempPath(), "proj" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            try
            {
                // One assignment sets the shared instance and hands the same catalog to the test,
                // so import code reading sInstance and the test's assertions look at one object.
                test(Catalog.sInstance = new Catalog { ProjectDir = dir });
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
            }
        }

        /// <summary>
        /// Each call gets its own new folder, so two sources with the same name never clash and
        /// none of them lies inside the project.
        /// </summary>
        static string SourceFile(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "src" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// Writes a minimal 44-byte-header PCM WAV of silence: mono, 16-bit, 8000 Hz, so sample
        /// count / 8000 is the length in seconds; e.g. 16000 samples gives 32000 data bytes and 2
        /// seconds.
        /// </summary>
        static string WriteWav(string name, int samples)
        {
            string path = SourceFile(name);
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size counts everything after its own 8 bytes: the 36 remaining header
                // bytes plus the data, e.g. 36 + 32000 = 32036.
                w.Write("RIFF".ToCharArray()); w.Write(36 + samples * 2); w.Write("WAVEfmt ".ToCharArray());
                // fmt chunk of 16 bytes: format 1 (PCM), 1 channel, 8000 samples/s, 16000 bytes/s
                // (8000 × 1 channel × 2 bytes).
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000);
                // Block align 2 and 16 bits per sample match one mono 16-bit sample; the data
                // chunk size is the byte count written next.
                w.Write((short)2); w.Write((short)16); w.Write("data".ToCharArray()); w.Write(samples * 2);
                w.Write(new byte[samples * 2]);
            }
            return path;
        }

        [Fact]
        public void PngImportedAsTextureIsCopiedIntoTheProjectCataloguedAndRegisteredWithTheEngine()
        {
            InNewProject(catalog =>
            {
                string src = SourceFile("hero.png");
                // A 6×4 image, so width and height can be told apart when the engine texture is
                // checked.
                using (var bmp = new Bitmap(6, 4)) bmp.Save(src, ImageFormat.Png);

                // Import is expected to copy into res/texture under the source name, add the item
                // to the current catalog, remember the source as ImportPath and register an engine
                // texture under the item's guid.
                var tex = Texture.import(src, Texture.Shape._2D);

                // The path is relative and resolves against the current directory, which
                // InNewProject set to the project.
                Assert.Equal(Path.Combine("res", "texture", "hero.png"), tex.path);
                Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(tex.path));
                Assert.Same(tex, catalog.getItemFromGuid(tex.guId));
                Assert.Equal(src, tex.ImportPath);
                Assert.Equal(new[] { 6, 4 }, new[] { tex.getTexture().getWidth(), tex.getTexture().getHeight() });
                Assert.Equal(tex.guId, tex.getTexture().getGuid());
                // The same file imported again becomes another resource under a free name.
                Assert.Equal("hero_1", Texture.import(src, Texture.Shape._2D).name);

                // The catalog saved and loaded again registers the texture with the engine anew.
                catalog.save(Catalog.FileType.RBR, false, false, true, "");
                // A second catalog over the same folder reads the saved RBR file, proving the
                // texture survives a save and load rather than only living in memory.
                var loaded = new Catalog { ProjectDir = catalog.ProjectDir };
                loaded.load(Catalog.FileType.RBR);
                var back = loaded.getItemFromGuid<Texture>(tex.guId);
                // Width 6 on the loaded item shows the engine texture is rebuilt from the copied
                // file.
                Assert.Equal(new object[] { tex.path, src, 6 }, new object[] { back.path, back.ImportPath, back.getTexture().getWidth() });
            });
        }

        [Fact]
        public void TextureWhoseFileIsDeletedIsAnError()
        {
            InNewProject(catalog =>
            {
                string src = SourceFile("wall.png");
                using (var bmp = new Bitmap(2, 2)) bmp.Save(src, ImageFormat.Png);
                // The check follows the copy inside the project, not the source file, which stays
                // in place here.
                var tex = Texture.import(src, Texture.Shape._2D);
                Assert.False(tex.IsError(true));
                File.Delete(tex.path);
                Assert.True(tex.IsError(true));
            });
        }

        [Fact]
        public void EffectIsImportedWithTheTexturesOfItsSubFolderAndIsAnErrorWithoutThem()
        {
            InNewProject(catalog =>
            {
                // The effect and its texture subfolder sit in the source's own temporary folder,
                // so the relative name below resolves beside the effect.
                string src = SourceFile("fire.efk"), dir = Path.GetDirectoryName(src);
                Directory.CreateDirectory(Path.Combine(dir, "tex"));
                File.WriteAllText(Path.Combine(dir, "tex", "spark.png"), "png");
                // The texture path is stored as UTF-16; "tex/spark.png" is 13 chars, so 14 is
                // written as the length with the terminator, then 26 bytes and a 2-byte zero.
                byte[] name = System.Text.Encoding.Unicode.GetBytes("tex/spark.png");
                using (var w = new BinaryWriter(File.Create(src)))
                {
                    w.Write("SKFE".ToCharArray()); w.Write(0); w.Write(1); w.Write(name.Length / 2 + 1); w.Write(name); w.Write((short)0);
                }

                // The effect is expected to bring the texture along into the same relative
                // subfolder beside its copy.
                var fx = Particle.import(src, Particle.makeCreatePath(src));
                string copied = Path.Combine(Path.GetDirectoryName(fx.path), "tex", "spark.png");
                Assert.True(File.Exists(copied));
                Assert.False(fx.IsError());
                // Removing only the copied texture, with the effect itself intact, is what turns
                // the effect into an error.
                File.Delete(copied);
                Assert.True(fx.IsError());
            });
        }

        [Fact]
        public void WavImportedAsSoundIsClassedAsEffectOrMusicByItsLength()
        {
            InNewProject(catalog =>
            {
                // shot lasts 2 seconds (16000 samples at 8000 Hz) and theme 12, so the split
                // between SE and BGM lies somewhere between those lengths.
                string shot = WriteWav("shot.wav", 8000 * 2), theme = WriteWav("theme.wav", 8000 * 12), broken = SourceFile("broken.wav");
                File.WriteAllText(broken, "not a wave");

                var se = SoundResource.import(shot, SoundResource.makeCreatePath(shot), false);
                var bgm = SoundResource.import(theme, SoundResource.makeCreatePath(theme), true);

                Assert.Equal(SoundResource.UsageType.SE, se.usage);
                Assert.Equal(SoundResource.UsageType.BGM, bgm.usage);
                Assert.True(bgm.isLoop);
                Assert.Equal(SoundType.SOUND_WAV, bgm.soundType);
                // The copy is findable by its project path as well as by guid.
                Assert.Same(bgm, catalog.getItemFromPath(bgm.path, true));
                Assert.Equal(File.ReadAllBytes(theme), File.ReadAllBytes(bgm.path));
                // A file the engine can't read is taken for a sound effect.
                Assert.Equal(SoundResource.UsageType.SE, SoundResource.import(broken, SoundResource.makeCreatePath(broken), false).usage);
            });
        }

        [Fact]
        public void NSpriteSavedToCsvGivesTheRowsOfItsImagesFramesAndLayers()
        {
            // A local catalog, not sInstance: saveToCsv is handed the catalog it resolves guids to
            // names with.
            var catalog = new Catalog();
            // Slice counts are written after the name as "{4,2}".
            var fire = new Texture { path = Path.Combine("res", "texture", "fire.png"), hsliceParam = 4, vsliceParam = 2 };
            var smoke = new Texture { path = Path.Combine("res", "texture", "smoke.png"), hsliceParam = 1, vsliceParam = 3 };
            var boom = new Se { path = Path.Combine("res", "se", "boom.wav") };
            catalog.addItem(fire, Catalog.OVERWRITE_RULES.NEVER);
            catalog.addItem(smoke, Catalog.OVERWRITE_RULES.NEVER);
            catalog.addItem(boom, Catalog.OVERWRITE_RULES.NEVER);
            // nodeNum 2 gives max_layer 2 and the layer_1 and layer_2 columns.
            var sprite = new NSprite { origPos = NSprite.OrigPos.ORIG_FOOT, nodeNum = 2, graphic = fire.guId };
            // An extra image that is missing keeps its letter: smoke is image_c.
            sprite.extraGraphic.Add(Guid.NewGuid());
            sprite.extraGraphic.Add(smoke.guId);
            // With green set to 0 the flash prints as 255,0,255,255; an unset target_flash prints
            // as an empty field.
            var first = new NSprite.Frame { timing = 0, se = boom.guId, screenFlash = new NSprite.FlashDef() };
            first.screenFlash.color.g = 0;
            // Node index 1 fills the layer_2 column, leaving layer_1 empty; graphicIndex 2 is
            // written as the letter c.
            first.nodes.Add(new NSprite.NodeDef
            {
                index = 1,
                rotate = new NSprite.RotateDef { angle = 90, interpolate = NSprite.InterpolateType.LINEAR },
                cell = new NSprite.CellDef { srcX = 5, srcY = 2, graphicIndex = 2 },
            });
            sprite.timeline.Add(first);
            sprite.timeline.Add(new NSprite.Frame { timing = 10 });

            // Every field is braced and followed by a comma and each row ends in a newline; there
            // is no image_b row because its guid is not in the catalog.
            Assert.Equal(
                "{origin},{ORIG_FOOT},\n{max_layer},{2},\n{image_a},{fire},{4,2},\n{image_c},{smoke},{1,3},\n" +
                "{frame},{screen_flash},{target_flash},{se},{layer_1},{layer_2},\n" +
                "{0},{255,0,255,255},{},{boom},{},{rotate=90,LINEAR,cell=c,5,2},\n" +
                "{10},{},{},{},{},{},\n",
                sprite.saveToCsv(catalog));

            // A position left at its defaults writes no z, so the next node is read from its own place.
            first.nodes.Insert(0, new NSprite.NodeDef { index = 0, pos = new NSprite.PosDef() });
            // The frame is duplicated with the default-position node now first; reading back byte
            // index 1 and angle 90 on the second node shows it was not shifted.
            var frame = (NSprite.Frame)RomItem.duplicate(first);
            Assert.Equal(new object[] { (byte)1, 90f }, new object[] { frame.nodes[1].index, frame.nodes[1].rotate.angle });
        }

        [Fact]
        public void ThumbnailIsBlankUntilTheRegisteredFunctionFillsIt()
        {
            var tex = new Texture();
            Bitmap target = null;
            THUMBNAILMAKERNOTIFY done = null;
            // The hook stores the bitmap and notify callback instead of drawing, letting the test
            // play the worker that finishes later.
            RomItem.createThumbnailFunction = (ref Bitmap bmp, RomItem item, bool force, THUMBNAILMAKERNOTIFY notify) =>
            {
                Assert.Same(tex, item);
                target = bmp;
                done = notify;
            };
            try
            {
                bool notified = false, setNotify;
                // The first request returns a transparent bitmap of the thumbnail size at once and
                // hands it to the hook to fill.
                var thumb = tex.getThumbnail(() => notified = true);

                Assert.Same(thumb, target);
                Assert.Equal(new Size(RomItem.thumbnailWidth, RomItem.thumbnailHeight), thumb.Size);
                Assert.Equal(0, thumb.GetPixel(0, 0).ToArgb());
                // Asked again while the function works, it hands the same bitmap and waits on it.
                Assert.Same(thumb, tex.getThumbnail(null, out setNotify));
                Assert.True(setNotify);

                // Drawing red and calling the stored callback stands for the hook's work
                // completing.
                using (var g = Graphics.FromImage(target)) g.Clear(Color.Red);
                done();

                Assert.True(notified);
                // Once filled, the same call gives the red image and no longer waits.
                Assert.Equal(Color.Red.ToArgb(), tex.getThumbnail(null, out setNotify).GetPixel(0, 0).ToArgb());
                Assert.False(setNotify);
            }
            finally
            {
                // The hook is static, so it is cleared in finally to keep it out of other tests.
                RomItem.createThumbnailFunction = null;
            }
        }
    }
}
