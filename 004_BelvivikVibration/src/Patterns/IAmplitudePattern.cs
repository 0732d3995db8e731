namespace Belvivik.Vibration.Patterns;

/// <summary>
/// An interface to a pattern which supports amplitude values.
/// </summary>
public interface IAmplitudePattern
{
    /// <summary>
    /// Gets or Sets the amplitude
    /// </summary>
    List<int> Amplitude { get; set; }
}
