/*
 * Shared string constants: a description, pieces of file and directory names, an identifier suffix
 * and a relative REST path. Being const, each value is compiled into the code that uses it.
 */
namespace Torritix.Remediation.Agent.Common.Resources
{
    /// <summary>
    /// Strings shared by the agent's plugins.
    /// </summary>
    public static class Resources
    {
        public const string PolicyPluginDescription = "Downloads the policies of the agent's plugins and hands each plugin its policy.";
        public const string PolicyFilePrefix = "Policy_";
        public const string PolicyFileExtension = ".json";
        public const string PolicyDirectoryName = "Policies";
        public const string PolicyDcfIdentifierSuffix = "_Policy";
        public const string DownloadPolicyPath = "api/policies/download";
    }
}
