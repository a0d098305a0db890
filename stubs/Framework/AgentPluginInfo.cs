// Stand-in for the agent framework's plugin description; not the real framework.
using System;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Describes a plugin to the agent.
    /// </summary>
    public class AgentPluginInfo
    {
        public Guid PluginGuid { get; set; }
        public string PluginName { get; set; }
        public string PluginDescription { get; set; }
        public string PluginVersion { get; set; }
    }
}
