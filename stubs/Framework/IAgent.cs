// Stand-in for the agent framework's agent interface, which the agent program implements; not the real framework.
using System;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The agent as a plugin sees it.
    /// </summary>
    public interface IAgent
    {
        ILog CreateLogger(string logId, Type type);

        string AgentDataDirectory { get; }

        /// <summary>
        /// Finds a plugin by its id, given without braces; null when there is none.
        /// </summary>
        object FindPluginById(string id);

        /// <summary>
        /// Finds a plugin that is of the given type; null when there is none.
        /// </summary>
        object FindPluginByType(Type type);
    }
}
