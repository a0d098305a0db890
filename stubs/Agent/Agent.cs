// Stand-in for the agent program that loads plugins; not the real agent. It holds the plugins over a
// data directory, starts them, sends them the startup, device registration and install key
// notifications, and stops them.
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Common;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces;

namespace Torritix.Client.Framework.Host
{
    /// <summary>
    /// Hosts plugins as the agent does.
    /// </summary>
    public sealed class Agent : IAgent
    {
        private readonly IRemediationRestAdapter _restAdapter;
        private readonly Dictionary<string, object> _pluginsById = new Dictionary<string, object>();

        public Agent(string agentDataDirectory, IRemediationRestAdapter restAdapter)
        {
            AgentDataDirectory = agentDataDirectory;
            _restAdapter = restAdapter;
        }

        public string AgentDataDirectory { get; }

        /// <summary>
        /// Registers a plugin under its id, given without braces.
        /// </summary>
        public void AddPlugin(string id, object plugin)
        {
            _pluginsById.Add(id, plugin);
        }

        public ILog CreateLogger(string logId, Type type)
        {
            return new ConsoleLog(logId);
        }

        public object FindPluginById(string id)
        {
            return _pluginsById.TryGetValue(id, out object plugin) ? plugin : null;
        }

        public object FindPluginByType(Type type)
        {
            return _pluginsById.Values.FirstOrDefault(type.IsInstanceOfType);
        }

        /// <summary>
        /// Starts the plugins, then tells them that startup is complete, handing them the REST adapter.
        /// </summary>
        public void Start()
        {
            foreach (BaseAgentPlugin plugin in _pluginsById.Values.OfType<BaseAgentPlugin>())
            {
                plugin.Start();
            }
            foreach (IAwaitStartup plugin in _pluginsById.Values.OfType<IAwaitStartup>())
            {
                plugin.OnStartupComplete(this, new StartupCompletedEventArgs(_restAdapter));
            }
        }

        public void NotifyDeviceRegistration()
        {
            foreach (IAwaitDeviceRegistration plugin in _pluginsById.Values.OfType<IAwaitDeviceRegistration>())
            {
                plugin.OnDeviceRegistrationComplete(this, new DeviceRegistrationCompletedEventArgs());
            }
        }

        /// <summary>
        /// Tells the plugins that the install key changed.
        /// </summary>
        /// <returns>True when every plugin reinitialized its database.</returns>
        public bool NotifyInstallKeyChange()
        {
            bool reinitialized = true;
            foreach (INotifyInstallKeyChange plugin in _pluginsById.Values.OfType<INotifyInstallKeyChange>())
            {
                reinitialized &= plugin.ReinitializeDatabase();
            }
            return reinitialized;
        }

        public void Stop()
        {
            foreach (BaseAgentPlugin plugin in _pluginsById.Values.OfType<BaseAgentPlugin>())
            {
                plugin.Stop();
            }
        }
    }
}
