using Newtonsoft.Json;
using Belvivik.Vibration.Devices;

namespace Belvivik.Remote;

/// <summary>
/// Wire keys are fixed by JsonProperty, so renaming properties leaves the JSON format unchanged.
/// </summary>
public record RemoteDeviceInformation
{
    /// <summary>
    /// The device information.
    /// </summary>
    [JsonProperty(PropertyName = "deviceinfo")]
    public DeviceInfo DeviceInfo { get; set; }
    /// <summary>
    /// Whether the device supports amplitude regulation.
    /// </summary>
    [JsonProperty(PropertyName = "canregulateamplitude")]
    public bool CanRegulateAmplitude { get; set; }
}
