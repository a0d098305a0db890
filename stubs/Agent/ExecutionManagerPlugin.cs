// Stand-in for the agent's execution manager plugin; not the real plugin. It logs and keeps the
// remediation tree download interval it is given.
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Common.Interfaces;

namespace Torritix.Client.Framework.Host
{
    /// <summary>
    /// The plugin that would download the remediation tree.
    /// </summary>
    public sealed class ExecutionManagerPlugin : IExecutionManager
    {
        private readonly ILog _log;

        public ExecutionManagerPlugin(IAgent agent)
        {
            _log = agent.CreateLogger("EXECUTION", GetType());
        }

        /// <summary>
        /// The interval last scheduled, in minutes; 0 until then.
        /// </summary>
        public uint RemediationTreeDownloadMinutes { get; private set; }

        public void ScheduleRemediationTreeDownload(uint minutes)
        {
            _log.Info($"ScheduleRemediationTreeDownload - remediation tree download every {minutes} minutes.");
            RemediationTreeDownloadMinutes = minutes;
        }
    }
}
