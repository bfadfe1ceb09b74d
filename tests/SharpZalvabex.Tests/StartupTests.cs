using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SharpZalvabexBase;
using Xunit;

namespace SharpZalvabex.Tests
{
    /// <summary>
    /// Jobs, logging and language over the engine stand-in. The job thread, the loggers and
    /// the language are global engine state: these tests run one after another in one class.
    /// </summary>
    public class StartupTests
    {
        // Notes the id of the thread (task) it runs on.
        class ThreadJob : Job
        {
            public string tid;
            public override void func() { tid = File.ReadAllText("/proc/thread-self/stat").Split(' ')[0]; }
        }

        class Collector : Logger
        {
            public List<string> got = new List<string>();
            public override void output(uint type, string msg) { lock (got) got.Add(msg); }
        }

        [Fact]
        public void JobRunsOnTheJobThreadWhichEndsAtFinalize()
        {
            var job = new ThreadJob();
            Job.startJobThread();
            Job.addJob(job);
            while (!Job.isEndJob(job))
                Thread.Sleep(1);
            Entry.finalize();
            Assert.NotNull(job.tid);
            Assert.False(Directory.Exists("/proc/self/task/" + job.tid));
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
