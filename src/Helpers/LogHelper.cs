/*
 * Writes log lines to the console. Each public method passes its own level, and the calling
 * member's name that the compiler fills in, to Write. Write prints the line only when that level
 * is at or above CurrentLevel.
 */
using System;
using System.Runtime.CompilerServices;

namespace ElmeZa.UI.Helpers
{
    /// <summary>
    /// Console log with a level; the "-log:&lt;level&gt;" argument sets CurrentLevel.
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Write compares levels by their order here, so Trace is the lowest level and Error the
        /// highest.
        /// </summary>
        public enum LogLevel
        {
            Trace,
            Debug,
            Info,
            Warning,
            Error,
        }

        /// <summary>
        /// Lines below this level are dropped.
        /// </summary>
        public static LogLevel CurrentLevel { get; set; } = LogLevel.Info;

        /// <summary>
        /// The message defaults to empty, so a bare Trace() prints only the level and the caller,
        /// e.g. "[Trace] Rebuild(): ".
        /// </summary>
        public static void Trace(string message = "", [CallerMemberName] string caller = "")
        {
            Write(LogLevel.Trace, message, caller);
        }

        public static void Debug(string message, [CallerMemberName] string caller = "")
        {
            Write(LogLevel.Debug, message, caller);
        }

        public static void Info(string message, [CallerMemberName] string caller = "")
        {
            Write(LogLevel.Info, message, caller);
        }

        public static void Warning(string message, [CallerMemberName] string caller = "")
        {
            Write(LogLevel.Warning, message, caller);
        }

        private static void Write(LogLevel level, string message, string caller)
        {
            // With CurrentLevel at Info, Debug and Trace lines are dropped while Info and Warning
            // lines are printed.
            if (level >= CurrentLevel)
            {
                Console.WriteLine($"[{level}] {caller}(): {message}");
            }
        }
    }
}
