using System;

namespace PrileTia.Endgods.Log
{
    public enum LogLevel
    {
        Debug = 0,
        Info,
        Warn,
        Error,
        Off
    }

    /// <summary>
    /// Hands out the logger. It is read from field and static initializers, so it never returns
    /// null and never throws.
    /// </summary>
    public static class LoggerManager
    {
        private static readonly ILogger _logger = new ConsoleLogger();

        /// <summary>
        /// Messages below this level are dropped. Warn by default, so a running match stays quiet.
        /// </summary>
        public static LogLevel Level = LogLevel.Warn;

        public static ILogger GetCurrentLogger()
        {
            return _logger;
        }

        /// <summary>
        /// Writes one line per message to the standard error stream, prefixed with its level.
        /// </summary>
        private class ConsoleLogger : ILogger
        {
            public void Debug(object message)
            {
                Write(LogLevel.Debug, message);
            }

            public void DebugFormat(string format, params object[] args)
            {
                WriteFormat(LogLevel.Debug, format, args);
            }

            public void Info(object message)
            {
                Write(LogLevel.Info, message);
            }

            public void Warn(object message)
            {
                Write(LogLevel.Warn, message);
            }

            public void WarnFormat(string format, params object[] args)
            {
                WriteFormat(LogLevel.Warn, format, args);
            }

            public void ErrorFormat(string format, params object[] args)
            {
                WriteFormat(LogLevel.Error, format, args);
            }

            private static void WriteFormat(LogLevel level, string format, object[] args)
            {
                if (level < Level)
                    return;

                string message;
                try
                {
                    message = string.Format(format, args);
                }
                catch (Exception)
                {
                    // A bad or missing format string still gets logged as it is.
                    message = format;
                }

                Write(level, message);
            }

            private static void Write(LogLevel level, object message)
            {
                if (level < Level)
                    return;

                try
                {
                    Console.Error.WriteLine("[" + level.ToString().ToUpperInvariant() + "] " + message);
                }
                catch (Exception)
                {
                    // Logging must never break the caller.
                }
            }
        }
    }
}
