/*
 * Writes log lines to standard error, each with a timestamp, a level and the logger's name. Every
 * public method only picks a level and passes its arguments to the one private writer.
 */
using System;

namespace Lib.Log
{
    /// <summary>
    /// A named logger writing one line a message to the standard error stream.
    /// </summary>
    public class LogWrapper
    {
        private readonly string _name;

        public LogWrapper(string name) => _name = name;

        public void Info(string message) => Write("INFO", message, null);

        public void Info(string message, Exception exception) => Write("INFO", message, exception);

        public void Warn(string message) => Write("WARN", message, null);

        public void Error(string message, Exception exception) => Write("ERROR", message, exception);

        /// <summary>
        /// Adding the exception to the string uses its ToString, stack trace included, so one entry
        /// can run over many lines.
        /// </summary>
        private void Write(string level, string message, Exception exception) =>
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_name}: {message}" +
                                    (exception == null ? "" : Environment.NewLine + exception));
    }
}
