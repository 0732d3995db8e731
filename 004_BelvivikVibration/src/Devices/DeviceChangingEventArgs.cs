/*
 * Carries the device being replaced and its replacement for a device-change event; both can be
 * reassigned.
 */
namespace Belvivik.Vibration.Devices;

public class DeviceChangingEventArgs : EventArgs
{
    public IDevice OldDevice { get; set; }
    public IDevice NewDevice { get; set; }

    public DeviceChangingEventArgs(IDevice oldDevice, IDevice newDevice)
    {
        OldDevice = oldDevice;
        NewDevice = newDevice;
    }
}
