using System;

namespace Torritix.Remediation.Agent.Common
{
    /// <summary>
    /// Sent when the device has been registered with the remediation service.
    /// </summary>
    public class DeviceRegistrationCompletedEventArgs : EventArgs
    {
    }
}
