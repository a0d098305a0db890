namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>
    /// A piece of work run by a work unit processor.
    /// </summary>
    public interface IWorkUnit
    {
        bool PerformProcessing();
    }
}
