/*
 * Reads a directory's commit revision and date from svn. The command path first walks up the
 * directory tree looking for a .svn folder. Only if it finds one does it run "svn info --xml" with
 * a time limit and pass the output to the string parser. Both parsers look for the first
 * info/entry/commit element. Any failure leaves fields at their defaults, and isSVNControlled
 * becomes true only after both number and date are read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace Mellero.Common
{
    public class RevisionUtil
    {
        /// <summary>
        /// svn info コマンドのタイムアウト（ミリ秒）。
        /// 結果の受け取りはタイムアウト時間の範囲内で行います
        /// </summary>
        private const int SVN_INFO_TIMEOUT_MS = 10000;

        /// <summary>
        /// Test isSVNControlled first: number and date are meaningful only when it is true.
        /// </summary>
        public struct RevisionInfo
        {
            public bool isSVNControlled;
            public int number;
            public DateTime date;
        }

        /// <summary>
        /// 引数のディレクトリで svn info を実行してリビジョン情報を取得して来る
        /// </summary>
        /// <param name="projectPath">リビジョンを取得したいディレクトリのパス</param>
        /// <returns>リビジョン情報</returns>
        public static RevisionInfo getFromPathWithCommand(string projectPath)
        {
            var info = new RevisionInfo();

            // SVN作業コピー配下かを事前チェック。svn未インストール環境での
            // 不要なプロセス起動を防ぎます
            if (!isUnderSvnWorkingCopy(projectPath))
            {
                // Not inside a working copy, so defaults are returned without starting a process.
                return info;
            }

            var startInfo = new ProcessStartInfo();
            startInfo.FileName = "svn";
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "info --xml";
            startInfo.WorkingDirectory = projectPath;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            try
            {
                using (var process = Process.Start(startInfo))
                {
                    // Both pipes are read asynchronously before waiting, so a full output or error
                    // buffer cannot stall the child while this thread waits. The error text is
                    // read only to drain it.
                    var outTask  = process.StandardOutput.ReadToEndAsync();
                    var errTask  = process.StandardError.ReadToEndAsync();

                    // On timeout the process is killed and defaults are returned, discarding any
                    // output read so far.
                    if (!process.WaitForExit(SVN_INFO_TIMEOUT_MS))
                    {
                        // タイムアウト時はプロセスを強制終了してパイプを解放する
                        try { process.Kill(); } catch { }
                        return info;
                    }

                    info = getFromXmlString(outTask.Result);
                }
            }
            catch (Exception e)
            {
                // A failure to start svn, such as the command not being found, lands here and
                // yields defaults.
                Console.WriteLine(e.StackTrace + " " + e.Message);
            }

            return info;
        }

        /// <summary>
        /// XML文字列からリビジョン情報を取得する
        /// </summary>
        /// <param name="xmlText">XMLの文字列</param>
        /// <returns>リビジョン情報 失敗した場合はすべてのフィールドが既定値</returns>
        public static RevisionInfo getFromXmlString(string xmlText)
        {
            var info = new RevisionInfo();

            if (string.IsNullOrEmpty(xmlText))
            {
                return info;
            }

            try
            {
                // For example, <info><entry><commit
                // revision="42"><date>…</date></commit></entry></info> gives number 42. A missing
                // element on the way yields null and leaves the defaults.
                var commit = XDocument.Parse(xmlText).Element("info")?.Element("entry")?.Element("commit");

                if(commit != null)
                {
                    info.number = int.Parse(commit.Attribute("revision").Value);
                    // If the date fails to parse, number is already set but isSVNControlled stays
                    // false.
                    info.date   = DateTime.Parse(commit.Element("date").Value);
                    info.isSVNControlled = true;
                }
            }
            catch (Exception)
            {
            }

            return info;
        }

        /// <summary>
        /// 指定したディレクトリから上方向に向かって.svnフォルダを探査する。
        /// 見つからなければ外部プロセスを起動する前に false を返して早期リターンするため、
        /// svn 未インストール環境でも不要なプロセス起動を抑制する
        /// </summary>
        private static bool isUnderSvnWorkingCopy(string projectPath)
        {
            try
            {
                var dir = new DirectoryInfo(projectPath);
                // Parent becomes null above the root, which ends the walk. An invalid path throws
                // and returns false.
                while (dir != null)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, ".svn")))
                    {
                        return true;
                    }
                    dir = dir.Parent;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// XMLのストリームからリビジョン情報を取得する
        /// </summary>
        /// <param name="reader">XMLのStreamReader</param>
        /// <returns>リビジョン情報</returns>
        public static RevisionInfo getFromXmlStream(StreamReader reader)
        {
            var info = new RevisionInfo();

            try
            {
                // Same rules as getFromXmlString but reads from a stream. There is no empty-input
                // check, so an empty stream fails to parse and returns defaults.
                var commit = XDocument.Load(reader).Element("info")?.Element("entry")?.Element("commit");

                if(commit != null)
                {
                    info.number = int.Parse(commit.Attribute("revision").Value);
                    info.date   = DateTime.Parse(commit.Element("date").Value);
                    info.isSVNControlled = true;
                }
            }
            catch (Exception)
            {
            }

            return info;
        }
    }
}
