/*
 * Writes levelled log lines to the Unity console. Every public method builds a message, either by
 * joining its params arguments or by taking a string as is, and hands it with its level to Write.
 * Write drops the line unless that level's bit is set in CurrentLogLevels, which is one static
 * value shared by all callers, and only then picks the Unity call that matches the level.
 */
using System;
using System.Text;

namespace Utils
{
    /// <summary>
    /// The game's log: levels can be switched on and off through CurrentLogLevels; output goes to
    /// UnityEngine.Debug.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Each level is its own bit, so CurrentLogLevels can enable any mix of them, and ALL sets
        /// all six.
        /// </summary>
        [Flags]
        public enum LogLevel
        {
            DEBUG = 1,
            INFO = 2,
            WARNING = 4,
            ERROR = 8,
            EXCEPT = 16,
            CRITICAL = 32,
            ALL = DEBUG | INFO | WARNING | ERROR | EXCEPT | CRITICAL
        }

        public static LogLevel CurrentLogLevels = LogLevel.ALL;

        /// <summary>
        /// A null array gives "null", and so does each null element, with single spaces between
        /// items: ("spin", 3, null) gives "spin 3 null".
        /// </summary>
        static string Join(object[] args)
        {
            if (args == null)
                return "null";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < args.Length; i++)
            {
                if (i > 0)
                    sb.Append(' ');
                sb.Append(args[i] == null ? "null" : args[i].ToString());
            }
            return sb.ToString();
        }

        static void Write(LogLevel level, string message, bool withTime = false)
        {
            if ((CurrentLogLevels & level) == 0)
                return;
            // With withTime this gives "[INFO] 12:03:05.120 text", and without it "[INFO] text".
            string line = string.Format("[{0}]{1} {2}", level, withTime ? " " + DateTime.Now.ToString("HH:mm:ss.fff") : string.Empty, message);
            // The enum is compared by its numeric value, so ERROR (8), EXCEPT (16) and CRITICAL
            // (32) all go to LogError, while DEBUG and INFO go to plain Log.
            if (level >= LogLevel.ERROR)
                UnityEngine.Debug.LogError(line);
            else if (level == LogLevel.WARNING)
                UnityEngine.Debug.LogWarning(line);
            else
                UnityEngine.Debug.Log(line);
        }

        public static void Debug(params object[] args) { Write(LogLevel.DEBUG, Join(args)); }
        public static void Info(string message, bool withTime = false) { Write(LogLevel.INFO, message, withTime); }
        public static void Warning(string message, bool withTime = false) { Write(LogLevel.WARNING, message, withTime); }
        public static void Error(string message, bool withTime = false) { Write(LogLevel.ERROR, message, withTime); }
        /// <summary>
        /// The exception's ToString is logged, so its type, message and stack trace all appear.
        /// </summary>
        public static void Critical(Exception ex, bool withTime = false) { Write(LogLevel.CRITICAL, ex == null ? "null" : ex.ToString(), withTime); }

        public static void LogDebug(params object[] args) { Write(LogLevel.DEBUG, Join(args)); }
        public static void LogInfo(params object[] args) { Write(LogLevel.INFO, Join(args)); }
        public static void LogWarning(params object[] args) { Write(LogLevel.WARNING, Join(args)); }
        public static void LogError(params object[] args) { Write(LogLevel.ERROR, Join(args)); }
    }
}
