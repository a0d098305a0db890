using System;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    /// <summary>
    /// Wraps a <see cref="System.Threading.Timer"/> that raises <see cref="FireHandler"/> each time it fires.
    /// </summary>
    public interface ISystemThreadingTimer : IDisposable
    {
        event EventHandler<SystemThreadingTimerEventArgs> FireHandler;

        bool Change(TimeSpan dueTime, TimeSpan period);
    }
}
