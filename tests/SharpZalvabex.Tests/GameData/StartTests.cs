/*
 * Runs the player's project loading on the sample project at the repository root, with console
 * output captured, and checks the catalog records, the engine texture and sound and the printed
 * summary. A second test starts the whole player as a mono child process with a frame limit in the
 * environment and checks its output and exit code. Start also serves PluginTests, restoring
 * console and current directory after each run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Mellero.Common;
using Mellero.Common.Plugin;
using Mellero.Common.Rom;
using SharpZalvabexAudio;
using Xunit;

namespace SharpZalvabex.Tests.GameData
{
    public class StartTests
    {
        // The sample project at the repository's root, found from this file.
        static string SampleDir([CallerFilePath] string file = "")
        {
            // CallerFilePath is this source file's path at compile time; three levels up from its
            // folder is the repository root.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", "..", "..", "sample"));
        }

        // Runs the start's project loading (which changes the current directory) and gives what it printed.
        internal static PluginManager Start(string dir, List<Sound> sounds, out string printed)
        {
            // Console output and the current directory are saved because loadProject changes the
            // directory and the capture replaces Console.Out.
            string previous = Directory.GetCurrentDirectory();
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                return Player.Program.loadProject(dir, sounds);
            }
            finally
            {
                // Restored in finally so a throwing load leaves neither the capture nor the
                // project directory in place; printed is taken last, after restoring, so it holds
                // all output.
                Console.SetOut(console);
                Directory.SetCurrentDirectory(previous);
                printed = output.ToString();
            }
        }

        [Fact]
        public void StartOnTheSampleLoadsItsRecordsAndRegistersItsTextureAndSoundWithTheEngine()
        {
            var sounds = new List<Sound>();
            string output;
            Start(SampleDir(), sounds, out output);

            var catalog = Catalog.sInstance;
            Assert.Equal(SampleDir(), catalog.ProjectDir);
            // Each record type holds exactly one item; the formula text is compared as written.
            Assert.Equal(new object[] { "Ann", "Potion", 30, "a.atk * 2 - b.def" }, new object[] { catalog.getFiltered<Cast>().Single().name,
                catalog.getFiltered<NItem>().Single().name, catalog.getFiltered<NItem>().Single().price, catalog.getFiltered<Formula>().Single().Text });
            Assert.Single(catalog.getFiltered<GameSettings>());
            var texture = catalog.getFiltered<Mellero.Common.Resource.Texture>().Single();
            Assert.Equal(new object[] { 8, 8, texture.guId }, new object[] { texture.getTexture().getWidth(), texture.getTexture().getHeight(), texture.getTexture().getGuid() });
            var sound = Assert.Single(sounds);
            // One channel, 8000 Hz and 400 waveform entries are what the sample's sound gives.
            Assert.Equal(new object[] { 1, 8000u, 400 }, new object[] { sound.getChannelCount(), sound.getSamplingRate(), sound.getWaveform().Length });
            // The sound and each item's engine resources are released so nothing stays registered
            // after the test.
            sound.Release();
            catalog.getFullList().ForEach(x => x.onCatalogCleanup());
            // The summary counts 6 items and breaks them down by type.
            Assert.Contains(": 6 items (GameSettings 1, Texture 1, SoundResource 1, Cast 1, NItem 1, Formula 1)\n", output);
        }

        // The battle plugin is looked for beside the running executable: the start itself runs here.
        [Fact]
        public void StartProgramOnTheSampleSetsTheBattleFactoryAndExitsAfterItsFrames()
        {
            // A separate process so the battle plugin is looked up next to the player assembly,
            // with the sample folder as its argument.
            var info = new ProcessStartInfo("mono", "\"" + typeof(Player.Program).Assembly.Location + "\" \"" + SampleDir() + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // ZALVABEX_FRAMES set to 2 lets the run stop by itself; the output then reports
            // "frames run: 2".
            info.EnvironmentVariables["ZALVABEX_FRAMES"] = "2";
            using (var process = Process.Start(info))
            {
                // Output is read to the end before waiting, so a full pipe cannot block the child
                // while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                Assert.Equal(0, process.ExitCode);
                Assert.Contains("texture res/texture/emblem.png: 8x8, registered with the engine\n", output);
                Assert.Contains("Yukar.Battle.BattlePluginDef.SetFactory: battle factory set\nbattle plugin: Battle Plugin Load Successfully.\n", output);
                Assert.Contains("frames run: 2,", output);
            }
        }
    }
}
