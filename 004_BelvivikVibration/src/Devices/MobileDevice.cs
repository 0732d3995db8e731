/*
 * Presents a platform vibrator as a device with one motor, which the constructor builds and hands
 * to DeviceBase. Each read of the name resolves a localizer, falling back to an English string
 * when none is found. Setting the name throws. The amplitude and built-in flags come from that
 * first motor and read false when it is missing or of another type.
 */
using System.Runtime.CompilerServices;

using Microsoft.Extensions.Localization;

using Belvivik.Utility;
using Belvivik.Vibration.Abstractions;
using Belvivik.Vibration.Motors;

namespace Belvivik.Vibration.Devices;

public sealed class MobileDevice : DeviceBase
{
    public MobileDevice(IPlatformVibrator platformVibrator) :
        base(new List<IDeviceMotor> { new MobileDeviceVibrationMotor(platformVibrator) })
    {
    }

    public override string Name
    {
        get
        {
            var localizer = ServiceHelper.GetService<IStringLocalizer>();

            return localizer == null ? "Mobile Device" : localizer["device_name_mobile_vibrator"];
        }

        set => throw new NotSupportedException();
    }

    public bool HasAmplitudeControl => (Motors.FirstOrDefault() as MobileDeviceVibrationMotor)?.HasAmplitudeControl ?? false;
    public bool HasBuildInVibrator => (Motors.FirstOrDefault() as MobileDeviceVibrationMotor)?.HasBuildInVibrator ?? false;

    /// <summary>
    /// Throws when the base marks the device disposed, naming this type.
    /// </summary>
    protected override void EnsureNotDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(MobileDevice));
        }
    }
}
