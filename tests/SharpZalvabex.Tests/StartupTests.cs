using System.Collections.Generic;
using System.Linq;
using SharpZalvabexBase;
using SharpZalvabexGfx;
using SharpZalvabexMath;
using Xunit;

namespace SharpZalvabex.Tests
{
    /// <summary>
    /// Start-up, logging and language over the engine stand-in. The frame loop, the task list and
    /// the language are global engine state: these tests run one after another in one class.
    /// </summary>
    public class StartupTests
    {
        class Recorder : Task
        {
            public List<string> calls = new List<string>();
            public List<float> deltas = new List<float>();
            public GameView view;

            public override void initialize() { calls.Add("initialize"); }
            public override void update(float delta)
            {
                deltas.Add(delta);
                calls.Add("update");
                view.preDraw(1, d => calls.Add("fixed"), d => calls.Add("animated"), d => calls.Add("simulated"));
                view.draw(true, 1);
                if (calls.Count(c => c == "update") == 3)
                {
                    Task.shutdown();
                }
            }
            public override void startFixedUpdate(float delta) { calls.Add("startFixedUpdate"); }
            public override void afterAnimate(float delta) { calls.Add("afterAnimate"); }
            public override void afterSimulate(float delta) { calls.Add("afterSimulate"); }
            public override void finalize() { calls.Add("finalize"); }
        }

        class Collector : Logger
        {
            public List<string> got = new List<string>();
            public override void output(uint type, string msg) { lock (got) got.Add(msg); }
        }

        [Fact]
        public void StartUpRunsFramesAndShutsDown()
        {
            Entry.platformInitialize();
            Assert.NotEqual(System.IntPtr.Zero, Entry.createGameWindow(0, 0, 640, 480, false));
            Assert.True(Entry.initialize("", null));
            GfxDriver.initialize("OpenGL");
            GameView view = new GameView();
            view.setCamera(Matrix4.perspectiveFOV(30, Entry.getMainWindowAspect(), 0.1f, 100),
                Matrix4.inverse(Matrix4.lookat(new Vector3(0, 0, 5), new Vector3(0, 0, 0), new Vector3(0, 1, 0))));
            GameView.setMainGameView(view);
            Recorder task = new Recorder { view = view };
            Task.addTask(task);

            Entry.run(true);
            Task.removeTask(task);
            task.Dispose();
            task.Release();
            view.Dispose();
            Entry.finalize();
            Entry.platformFinalize();

            string[] frame = { "update", "fixed", "animated", "simulated", "startFixedUpdate", "afterAnimate", "afterSimulate" };
            int frames = (task.calls.Count - 2) / frame.Length;
            Assert.InRange(frames, 1, 3);
            Assert.Equal(new[] { "initialize" }.Concat(Enumerable.Repeat(frame, frames).SelectMany(f => f)).Concat(new[] { "finalize" }), task.calls);
            Assert.All(task.deltas, d => Assert.True(d > 0));
            Assert.True(Entry.getFrameElapsed() > 0);
        }

        [Fact]
        public void LogPostReachesARegisteredLoggerUntilItIsReleased()
        {
            Collector logger = new Collector();
            LogPost.output("posted ü");
            logger.Release();
            LogPost.output("after release");
            Assert.Contains("posted ü", logger.got);
            Assert.DoesNotContain("after release", logger.got);
        }

        [Fact]
        public void LocaleMapsKnownLocalesAndFallsBackToEnglish()
        {
            Collector logger = new Collector();
            Locale.setLocale("ja-JP");
            Locale.setLocale("en-GB");
            Locale.setLocale("tlh-KL");
            Locale.setLocale(null);
            logger.Release();
            Assert.Equal(new[] { "language JA", "language EN_GB", "language EN_US" }, logger.got.Where(m => m.StartsWith("language ")));
        }
    }
}
