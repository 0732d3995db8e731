namespace Belvivik.Vibration.Devices;

/// <summary>
/// Device state enum.
/// </summary>
public enum DeviceState
{
    /// <summary>
    /// The device has started.
    /// </summary>
    Started,

    /// <summary>
    /// The device has stopped.
    /// </summary>
    Stopped,

    /// <summary>
    /// The device has resumed.
    /// </summary>
    Resumed,

    /// <summary>
    /// The device has paused.
    /// </summary>
    Paused,
}
