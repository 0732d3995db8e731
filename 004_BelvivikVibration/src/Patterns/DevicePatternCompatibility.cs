namespace Belvivik.Vibration.Patterns;

/// <summary>
/// Indicates the compatibility of the current pattern with the device.
/// </summary>
public enum DevicePatternCompatibility
{
    /// <summary>
    /// The pattern can't be used with the device.
    /// </summary>
    None,

    /// <summary>
    /// The pattern is compatible partially with the device.
    /// </summary>
    Partial,

    /// <summary>
    /// The pattern is compatible with the device.
    /// </summary>
    Compatible,
}
