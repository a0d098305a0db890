namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>
    /// A plugin that is told when the device has been registered.
    /// </summary>
    public interface IAwaitDeviceRegistration
    {
        void OnDeviceRegistrationComplete(object sender, DeviceRegistrationCompletedEventArgs args);
    }
}
