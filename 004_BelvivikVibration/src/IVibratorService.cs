using Belvivik.Vibration.Core;
using Belvivik.Vibration.Devices;

namespace Belvivik.Vibration;

/// <summary>
/// Service that owns the current output device, its pattern and the deactivation timer that ends a
/// session.
/// </summary>
public interface IVibratorService
{
    /// <summary>
    /// Event that will be raised when the deactivation time was reached.
    /// </summary>
    event EventHandler<DeactivationTimerChangedEventArgs> DeactivationTimerChanged;

    /// <summary>
    /// Event that will be raised when the device time ran out.
    /// </summary>
    event EventHandler<EventArgs> DeactivationTimeRanOut;

    /// <summary>
    /// Event that can be triggered if the device has changed.
    /// </summary>
    event EventHandler DeviceChanged;

    /// <summary>
    /// Event that will be triggered if the output device will be changed.
    /// </summary>
    event EventHandler<DeviceChangingEventArgs> DeviceChanging;

    /// <summary>
    /// Reports whether the current output can vary vibration strength. Amplitude values may have no
    /// effect when this is false.
    /// </summary>
    bool HasAmplitudeControl { get; }

    /// <summary>
    /// Reports whether the phone itself has a vibrator, as opposed to an attached device.
    /// </summary>
    bool HasBuildInVibrator { get; }

    /// <summary>
    /// Gets the deactivation time.
    /// </summary>
    /// <value>
    /// The deactivation time.
    /// </value>
    TimeSpan DeactivationTime { get; }

    /// <summary>
    /// Gets the device.
    /// </summary>
    /// <value>
    /// The current used device.
    /// </value>
    IDevice? Device { get; }

    /// <summary>
    /// Sets the device.
    /// </summary>
    /// <param name="device"> Must be a plugged in, supported vibrator. </param>
    void SetDevice(IDevice device);

    /// <summary>
    /// T must be a reference type that implements IEnginePattern. The list holds one pattern per
    /// entry.
    /// </summary>
    void SetVibrationPattern<T>(IList<T> pattern) where T : class, IEnginePattern;

    /// <summary>
    /// Updates the deactivation timer.
    /// </summary>
    void UpdateDeactivationTimer();
}
