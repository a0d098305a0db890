using System.Collections.Generic;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    /// <summary>
    /// Body of the policy download request: the plugins whose policies are wanted.
    /// </summary>
    public class PolicyDownloadRequest
    {
        public string Version { get; set; }

        public List<PluginRequest> PluginRequests { get; set; }
    }
}
