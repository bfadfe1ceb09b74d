/*
 * Runs a Cubism model through Live2DInstance from settings to release, after
 * Live2D.RegisterRuntime. ModelFiles writes a small model folder in a temp directory. The test
 * then reads the settings, names the motions, initializes the model, plays motions, advances them
 * and disposes the instance. Last, it checks that the Live2D resource adds its texture to the
 * assets awaiting internal-format creation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mellero.Common.Resource;
using SharpZalvabexBase;
using SharpZalvabexGfx;
using SharpZalvabexPlatform;
using Xunit;

namespace SharpZalvabex.Tests.GameData
{
    public class Live2DTests
    {
        // A Cubism model's settings, display info and motion files in a folder of their own.
        static string ModelFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "live2d" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "motions"));
            File.WriteAllText(Path.Combine(dir, "hiyori.model3.json"), @"{ ""Version"": 3, ""FileReferences"": {
                ""Moc"": ""hiyori.moc3"", ""Textures"": [ ""hiyori.2048/texture_00.png"" ], ""DisplayInfo"": ""hiyori.cdi3.json"",
                ""Expressions"": [ { ""Name"": ""smile"", ""File"": ""exp/smile.exp3.json"" } ],
                ""Motions"": { ""Idle"": [ { ""File"": ""motions/idle.motion3.json"", ""FadeInTime"": 0.5 } ],
                               ""Tap"": [ { ""File"": ""motions/tap.motion3.json"", ""Sound"": ""tap.wav"" } ] } },
                ""Groups"": [ { ""Target"": ""Parameter"", ""Name"": ""EyeBlink"", ""Ids"": [ ""ParamEyeLOpen"" ] } ] }");
            File.WriteAllBytes(Path.Combine(dir, "hiyori.moc3"), new byte[] { 0x4D, 0x4F, 0x43, 0x33 });
            File.WriteAllText(Path.Combine(dir, "hiyori.cdi3.json"), @"{ ""Parameters"": [ { ""Id"": ""ParamAngleX"", ""GroupId"": """", ""Name"": ""Angle X"" } ] }");
            File.WriteAllText(Path.Combine(dir, "motions", "idle.motion3.json"), @"{ ""Meta"": { ""Duration"": 2.0, ""Loop"": true } }");
            Directory.CreateDirectory(Path.Combine(dir, "hiyori.2048"));
            using (var bmp = new System.Drawing.Bitmap(64, 32)) bmp.Save(Path.Combine(dir, "hiyori.2048", "texture_00.png"), System.Drawing.Imaging.ImageFormat.Png);
            return Path.Combine(dir, "hiyori.model3.json");
        }

        [Fact]
        public void ModelIsLoadedItsMotionsPlayedAndItIsReleased()
        {
            Live2D.RegisterRuntime();
            string model = ModelFiles();
            var inst = new Live2DInstance(model, 1.0f);
            Assert.True(inst.IsSettingValid());
            // The list follows the settings' references, so files that were never written, such as
            // the expression and the tap motion, still appear, along with the motion's sound.
            Assert.Equal(new[] { "hiyori.moc3", "hiyori.2048/texture_00.png", "hiyori.cdi3.json", "exp/smile.exp3.json", "motions/idle.motion3.json", "motions/tap.motion3.json", "tap.wav" },
                inst.GetUsedFileNames());
            Assert.Equal(new List<string> { "smile" }, inst.GetExpressionNames());

            var info = new Live2D.MotionInfo();
            info.SetMotionAlias("Tap_0", "wave");
            inst.SetMotionInfo(info);
            // Motion names are group plus index, Idle_0 and Tap_0; the alias set through
            // MotionInfo shows wave in place of Tap_0.
            Assert.Equal(new List<string> { "Idle_0", "wave" }, inst.GetMotionNames());

            inst.Initialize();
            Assert.True(inst.IsModelValid() && inst.IsReady());
            // Parameters come from the display info file as Id and Name.
            Assert.Equal(new[] { "ParamAngleX:Angle X" }, inst.GetParameterList().Select(p => p.Id + ":" + p.Name));
            // The canvas takes its texture's size, and so does the buffer it is drawn into.
            Assert.Equal(new[] { 64f, 32f }, new[] { inst.GetTextureSize().x, inst.GetTextureSize().y });
            Assert.NotNull(inst.GetTexture());

            // A name the model lacks falls back to its first motion, played once.
            inst.PlayMotion("jump");
            // The idle motion lasts 2 seconds by its Meta Duration, so 2.5 seconds completes one
            // cycle.
            inst.update(2.5f);
            Assert.Equal(1, inst.GetMotionCycleCount());
            inst.PlayMotion("Idle_0", force: true, isLoop: true);
            inst.update(5f);
            // 5 seconds of a 2-second loop is two full cycles; the expected 2, not 3, means the
            // forced replay starts its count afresh.
            Assert.Equal(2, inst.GetMotionCycleCount());

            inst.Dispose();
            // After Dispose the native pointer is zero and the motion list is empty.
            Assert.Equal(IntPtr.Zero, inst.getNativePtr());
            Assert.Empty(inst.GetMotionBaseNames());

            // The resource registers the model's texture with the engine under the ID it exports it by.
            int before = Asset.getCountRequiredInternalFormatCreate(Target.PC);
            new Live2D { path = model }.RegisterTextures();
            Assert.Equal(before + 1, Asset.getCountRequiredInternalFormatCreate(Target.PC));
        }
    }
}
