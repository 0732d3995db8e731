using MvvmHelpers;
using Newtonsoft.Json;

namespace Belvivik.Vibration.Patterns.DeprecatedPatterns;

/// <summary>
/// Legacy stored pattern format, read only so old saved patterns can be turned into the new ones.
/// </summary>
[Obsolete("Only used for converting old patterns from storage to new ones.")]
public class PatternBase : ObservableObject
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PatternBase"/> class.
    /// </summary>
    public PatternBase()
    {
        // A new instance starts at 600 ms on and 600 ms off, which are the values used if stored
        // JSON leaves these keys out.
        VibrationIntervale = 600;
        PauseIntervale = 600;
        // Thirty steps, all false, so a default pattern never vibrates until steps are set.
        Pattern = new bool[30];
    }

    /// <summary>
    /// Gets or Sets the VibrationIntervale
    /// </summary>
    [JsonProperty(PropertyName = "vibrationintervale")]
    public int VibrationIntervale { get; set; }

    /// <summary>
    /// Gets or Sets the PauseIntervale
    /// </summary>
    [JsonProperty(PropertyName = "pauseintervale")]
    public int PauseIntervale { get; set; }

    /// <summary>
    /// Gets or Sets the Pattern
    /// </summary>
    [JsonProperty(PropertyName = "pattern")]
    public bool[] Pattern { get; set; }
}
