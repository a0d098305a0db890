namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>
    /// The plugin that downloads and runs the remediation tree.
    /// </summary>
    public interface IExecutionManager
    {
        void ScheduleRemediationTreeDownload(uint minutes);
    }
}
