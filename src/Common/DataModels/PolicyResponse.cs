using System.Collections.Generic;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    /// <summary>
    /// The policies the remediation service returns.
    /// </summary>
    public class PolicyResponse
    {
        public List<PluginPolicy> PluginPolicies { get; set; }
    }
}
