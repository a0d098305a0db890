using System.Threading;
using Torritix.Remediation.Agent.Common.DataModels;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>
    /// A plugin that is governed by a policy from the remediation service.
    /// </summary>
    public interface IReceivesPolicy
    {
        /// <summary>
        /// True when the policy has the shape this plugin expects.
        /// </summary>
        bool ValidatePolicySchema(PluginPolicy policy);

        void ApplyNewPolicy(PluginPolicy policy, bool policiesChanged, CancellationToken cancellationToken);
    }
}
