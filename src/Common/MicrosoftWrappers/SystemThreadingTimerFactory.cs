/*
 * Hands out timers, each wrapping a System.Threading.Timer created with an infinite due time and
 * period, so none fires until Change is called. Each firing raises FireHandler on a thread-pool
 * thread with fresh arguments.
 */
using System;
using System.Threading;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    /// <summary>
    /// Creates timers over <see cref="Timer"/>.
    /// </summary>
    public class SystemThreadingTimerFactory : ISystemThreadingTimerFactory
    {
        public ISystemThreadingTimer Create()
        {
            return new SystemThreadingTimer();
        }

        private sealed class SystemThreadingTimer : ISystemThreadingTimer
        {
            private readonly Timer _timer;

            public SystemThreadingTimer()
            {
                // FireHandler is read only when the timer fires, so handlers added after
                // construction still run; with none attached, the null-conditional call does
                // nothing.
                _timer = new Timer(state => FireHandler?.Invoke(this, new SystemThreadingTimerEventArgs()),
                    null, Timeout.Infinite, Timeout.Infinite);
            }

            public event EventHandler<SystemThreadingTimerEventArgs> FireHandler;

            public bool Change(TimeSpan dueTime, TimeSpan period)
            {
                return _timer.Change(dueTime, period);
            }

            public void Dispose()
            {
                _timer.Dispose();
            }
        }
    }
}
