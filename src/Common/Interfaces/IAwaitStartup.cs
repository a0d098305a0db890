namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>
    /// A plugin that is told when the agent has started.
    /// </summary>
    public interface IAwaitStartup
    {
        void OnStartupComplete(object sender, StartupCompletedEventArgs e);
    }
}
