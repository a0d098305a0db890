using System;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    /// <summary>
    /// Arguments of a timer firing.
    /// </summary>
    public class SystemThreadingTimerEventArgs : EventArgs
    {
    }
}
