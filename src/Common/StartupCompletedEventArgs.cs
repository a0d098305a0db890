using System;

namespace Torritix.Remediation.Agent.Common
{
    /// <summary>
    /// Sent when the agent has started; carries the REST adapter to the remediation service.
    /// </summary>
    public class StartupCompletedEventArgs : EventArgs
    {
        public StartupCompletedEventArgs(object restAdapter)
        {
            RestAdapter = restAdapter;
        }

        /// <summary>
        /// The agent's REST adapter.
        /// </summary>
        public object RestAdapter { get; }
    }
}
