// Stand-in for one of the agent's plugins that are governed by a policy; not the real plugin. It
// takes a policy that is a JSON object with a boolean "Enabled", and logs and keeps what it is given.
using System.Threading;
using Newtonsoft.Json.Linq;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Common.DataModels;
using Torritix.Remediation.Agent.Common.Interfaces;

namespace Torritix.Client.Framework.Host
{
    /// <summary>
    /// A plugin that receives its policy.
    /// </summary>
    public sealed class PolicyReceiverPlugin : IReceivesPolicy
    {
        private readonly ILog _log;

        public PolicyReceiverPlugin(IAgent agent, string pluginId)
        {
            _log = agent.CreateLogger(pluginId, GetType());
        }

        /// <summary>
        /// The last policy applied; null until then.
        /// </summary>
        public PluginPolicy Policy { get; private set; }

        public bool ValidatePolicySchema(PluginPolicy policy)
        {
            return JObject.Parse(policy.Policy)["Enabled"]?.Type == JTokenType.Boolean;
        }

        public void ApplyNewPolicy(PluginPolicy policy, bool policiesChanged, CancellationToken cancellationToken)
        {
            _log.Info($"ApplyNewPolicy - iteration {policy.Iteration}: {policy.Policy}");
            Policy = policy;
        }
    }
}
