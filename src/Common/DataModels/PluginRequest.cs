namespace Torritix.Remediation.Agent.Common.DataModels
{
    /// <summary>
    /// One plugin whose policy is requested.
    /// </summary>
    public class PluginRequest
    {
        public string Version { get; set; }

        public string PluginId { get; set; }
    }
}
