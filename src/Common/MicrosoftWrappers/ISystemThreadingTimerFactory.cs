namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    /// <summary>
    /// Creates timers, each disabled until it is changed.
    /// </summary>
    public interface ISystemThreadingTimerFactory
    {
        ISystemThreadingTimer Create();
    }
}
