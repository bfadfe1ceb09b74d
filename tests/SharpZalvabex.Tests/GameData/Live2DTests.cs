using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mellero.Common.Resource;
using SharpZalvabexGfx;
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
            return Path.Combine(dir, "hiyori.model3.json");
        }

        [Fact]
        public void ModelIsLoadedItsMotionsPlayedAndItIsReleased()
        {
            Live2D.RegisterRuntime();
            var inst = new Live2DInstance(ModelFiles(), 1.0f);
            Assert.True(inst.IsSettingValid());
            Assert.Equal(new[] { "hiyori.moc3", "hiyori.2048/texture_00.png", "hiyori.cdi3.json", "exp/smile.exp3.json", "motions/idle.motion3.json", "motions/tap.motion3.json", "tap.wav" },
                inst.GetUsedFileNames());
            Assert.Equal(new List<string> { "smile" }, inst.GetExpressionNames());

            var info = new Live2D.MotionInfo();
            info.SetMotionAlias("Tap_0", "wave");
            inst.SetMotionInfo(info);
            Assert.Equal(new List<string> { "Idle_0", "wave" }, inst.GetMotionNames());

            inst.Initialize();
            Assert.True(inst.IsModelValid() && inst.IsReady());
            Assert.Equal(new[] { "ParamAngleX:Angle X" }, inst.GetParameterList().Select(p => p.Id + ":" + p.Name));

            // A name the model lacks falls back to its first motion, played once.
            inst.PlayMotion("jump");
            inst.update(2.5f);
            Assert.Equal(1, inst.GetMotionCycleCount());
            inst.PlayMotion("Idle_0", force: true, isLoop: true);
            inst.update(5f);
            Assert.Equal(2, inst.GetMotionCycleCount());

            inst.Dispose();
            Assert.Equal(IntPtr.Zero, inst.getNativePtr());
            Assert.Empty(inst.GetMotionBaseNames());
        }
    }
}
