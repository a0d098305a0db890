// Stand-in for the agent's log; not the real agent. Prints the level, log id and message of each entry.
using System;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Host
{
    /// <summary>
    /// An <see cref="ILog"/> that writes to the console.
    /// </summary>
    public sealed class ConsoleLog : ILog
    {
        private readonly string _logId;

        public ConsoleLog(string logId)
        {
            _logId = logId;
        }

        public void Info(string message) => Write("INFO", message);
        public void Debug(string message) => Write("DEBUG", message);
        public void Debug(Exception exception, string message) => Write("DEBUG", message + " " + exception);
        public void Trace(string message) => Write("TRACE", message);
        public void Trace(Exception exception, string message) => Write("TRACE", message + " " + exception);
        public void Warning(string message) => Write("WARNING", message);
        public void Error(string message) => Write("ERROR", message);
        public void Fatal(string message) => Write("FATAL", message);

        private void Write(string level, string message)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} [{_logId}] {message}");
        }
    }
}
