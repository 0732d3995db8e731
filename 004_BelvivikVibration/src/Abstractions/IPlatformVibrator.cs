namespace Belvivik.Vibration.Abstractions;

/// <summary>
/// Interface for platform specific vibrators
/// </summary>
public interface IPlatformVibrator
{
    /// <summary>
    /// Determines whether this instance has amplitude control.
    /// </summary>
    /// <returns></returns>
    bool HasAmplitudeControl();

    /// <summary>
    /// Determines whether this instance has vibrator.
    /// </summary>
    /// <returns></returns>
    bool HasVibrator();

    /// <summary>
    /// Cancel the current vibration.
    /// </summary>
    void Cancel();

    /// <summary>
    /// Vibrates for the specified milliseconds.
    /// </summary>
    /// <param name="milliseconds">The milliseconds.</param>
    void Vibrate(long milliseconds);

    /// <summary>
    /// Vibrates for the specified milliseconds.
    /// </summary>
    /// <param name="milliseconds">The milliseconds.</param>
    void Vibrate(long milliseconds, int amplitude);
}
