namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>
    /// A plugin that is told when the install key has changed, so its stored data no longer holds.
    /// </summary>
    public interface INotifyInstallKeyChange
    {
        /// <summary>
        /// Clears the plugin's database; false when it could not.
        /// </summary>
        bool ReinitializeDatabase();
    }
}
