/*
 * Checks RevisionUtil against a real Subversion repository made with svnadmin and svn, which must
 * be on the PATH, and against hand-written XML. The first test reads info from a subfolder of a
 * working copy and from a plain folder; the second covers XML whose date won't parse, an entry
 * with no commit and truncated XML.
 */
using System;
using System.Diagnostics;
using System.IO;
using Mellero.Common;
using Xunit;

namespace SharpZalvabex.Tests.GameData
{
    public class RevisionUtilTests
    {
        /// <summary>
        /// Waits and asserts exit code 0, so a failed svn step stops the test before RevisionUtil
        /// is called.
        /// </summary>
        static void Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        [Fact]
        public void AWorkingCopyGivesItsLastCommitAndAPlainFolderNothing()
        {
            var dir = Path.Combine(Path.GetTempPath(), "revisiontests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "plain"));
            try
            {
                var url = "file://" + Path.Combine(dir, "repo");
                Run("svnadmin", "create \"" + Path.Combine(dir, "repo") + "\"");
                // r1 creates trunk/sub with --parents; r2 then touches only tags, so the checkout
                // is at r2 while trunk last changed in r1.
                Run("svn", "mkdir -q --parents -m r1 \"" + url + "/trunk/sub\"");
                Run("svn", "mkdir -q -m r2 \"" + url + "/tags\"");
                Run("svn", "checkout -q \"" + url + "/trunk\" \"" + Path.Combine(dir, "wc") + "\"");

                // .svn is only at the checkout's root; the last change under trunk is r1 although the checkout is at r2
                var info = RevisionUtil.getFromPathWithCommand(Path.Combine(dir, "wc", "sub"));
                Assert.True(info.isSVNControlled);
                Assert.Equal(1, info.number);
                // The commit was just made; −1 minute allows small clock differences.
                Assert.InRange((DateTime.Now - info.date).TotalMinutes, -1, 5);

                // A folder outside any working copy gives the all-default info.
                Assert.Equal(default(RevisionUtil.RevisionInfo), RevisionUtil.getFromPathWithCommand(Path.Combine(dir, "plain")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void XmlWithoutAUsableCommitLeavesTheInfoUncontrolled()
        {
            // The revision parses but the date does not, so the number 5 is kept while
            // isSVNControlled stays false.
            const string badDate = "<info><entry><commit revision=\"5\"><date>yesterday</date></commit></entry></info>";
            var info = RevisionUtil.getFromXmlStream(new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(badDate))));
            Assert.False(info.isSVNControlled);
            Assert.Equal(5, info.number);

            // No commit element, and XML cut short, both give the default info without throwing.
            Assert.Equal(default(RevisionUtil.RevisionInfo), RevisionUtil.getFromXmlString("<info><entry/></info>"));
            Assert.Equal(default(RevisionUtil.RevisionInfo), RevisionUtil.getFromXmlString("<info><entry>"));
        }
    }
}
