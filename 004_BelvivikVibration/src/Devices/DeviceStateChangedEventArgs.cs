/*
 * Carries a DeviceState for a state-change event; only the constructor sets it.
 */
namespace Belvivik.Vibration.Devices;

public class DeviceStateChangedEventArgs : EventArgs
{
    public DeviceState DeviceState { get; private set; }

    public DeviceStateChangedEventArgs(DeviceState deviceState)
    {
        DeviceState = deviceState;
    }
}
