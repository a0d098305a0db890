namespace Torritix.Remediation.Agent.Common.DataModels
{
    /// <summary>
    /// The policy of one plugin; Policy is the plugin's own JSON.
    /// </summary>
    public class PluginPolicy
    {
        public string PluginId { get; set; }

        public int Iteration { get; set; }

        public string Policy { get; set; }

        public string Version { get; set; }
    }
}
