using SQLite;

namespace Torritix.Remediation.Agent.Plugin.Policy.RestDataModel
{
    /// <summary>
    /// One row holds the whole serialized PolicyResponse covering all plugins, keyed by
    /// PluginIdentifier.
    /// </summary>
    public class PolicyDBO
    {
        /// <summary>
        /// DCF Identifier
        /// </summary>
        [PrimaryKey]
        public string PluginIdentifier { get; set; }

        /// <summary>
        ///  policy per plugin
        /// </summary>
        public string CurrentPolicy { get; set; }
    }
}
