// Stand-in for the agent framework's log interface, which the agent program supplies; not the real framework.
using System;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// A log that the agent hands to each plugin.
    /// </summary>
    public interface ILog
    {
        void Info(string message);
        void Debug(string message);
        void Debug(Exception exception, string message);
        void Trace(string message);
        void Trace(Exception exception, string message);
        void Warning(string message);
        void Error(string message);
        void Fatal(string message);
    }
}
