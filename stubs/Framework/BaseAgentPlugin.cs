// Stand-in for the agent framework's plugin base class; not the real framework.
using Torritix.Client.Framework.Helper;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Base of every plugin the agent loads; the agent starts and stops it.
    /// </summary>
    public abstract class BaseAgentPlugin
    {
        protected BaseAgentPlugin(IAgent agent, string logId)
        {
            ValidationUtils.ThrowIfArgumentNull(agent, nameof(agent));
        }

        public abstract AgentPluginInfo GetAgentPluginInfo();

        protected abstract void OnPluginStarting();

        protected abstract void OnPluginStopping();

        /// <summary>
        /// Called by the agent to start the plugin.
        /// </summary>
        public void Start()
        {
            OnPluginStarting();
        }

        /// <summary>
        /// Called by the agent to stop the plugin.
        /// </summary>
        public void Stop()
        {
            OnPluginStopping();
        }
    }
}
