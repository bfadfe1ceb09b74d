/*
 * Runs native calls through delegates. If any exception escapes a call, it logs the current call
 * stack, calls LogPost.suspend, and throws a new Exception in place of the original one. The
 * action overload and the two function overloads share this catch path; they differ only in
 * passing back a return value or forwarding two arguments.
 */
using System;
using SharpZalvabexBase;

namespace SharpZalvabex
{
    /// <summary>
    /// 共通で使用する物を集めたクラス
    /// </summary>
    public class Common
    {
        public const string KMYCOREDLL = "zalvabexCore.dll";

        /// <summary>
        /// アンマネージド呼出しを実行し、失敗したらスタックトレースをログに出力して例外を投げる
        /// </summary>
        public static void callPInvoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
                LogPost.output(trimStackTrace(Environment.StackTrace));
                LogPost.suspend();
                // The original exception is not attached, so callers receive a bare Exception and
                // its details exist only in the logged trace.
                throw new Exception();
            }
        }
        /// <summary>
        /// Same wrapping as callPInvoke, but returns the delegate's value when it completes.
        /// </summary>
        public static T callPInvokeFunc<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception)
            {
                LogPost.output(trimStackTrace(Environment.StackTrace));
                LogPost.suspend();
                throw new Exception();
            }
        }
        public static TResult callPInvokeFunc<T1, T2, TResult>(Func<T1, T2, TResult> action, T1 arg1, T2 arg2)
        {
            try
            {
                return action(arg1, arg2);
            }
            catch (Exception)
            {
                LogPost.output(trimStackTrace(Environment.StackTrace));
                LogPost.suspend();
                throw new Exception();
            }
        }

        /// <summary>
        /// スタックトレースの先頭3行を取り除く
        /// </summary>
        private static string trimStackTrace(string stacktrace)
        {
            string s = stacktrace;
            // Each pass drops everything up to and including the next line break, so the logged
            // text starts at the fourth line of the trace.
            for (int i = 0; i < 3; i++)
            {
                s = s.Substring(s.IndexOf(Environment.NewLine) + Environment.NewLine.Length);
            }
            return s;
        }
    }
}
