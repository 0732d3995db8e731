using Newtonsoft.Json;

namespace Belvivik.Vibration.Patterns.DeprecatedPatterns;

/// <summary>
/// Legacy stored user pattern: one on/off pattern with a name, read only so old saved patterns can
/// be turned into the new ones.
/// </summary>
[Obsolete("Only used for converting old patterns from storage to new ones.")]
public class VibrationPattern : PatternBase
{
    /// <summary>
    /// Gets or Sets the Name
    /// </summary>
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or Sets the IsEditable
    /// </summary>
    [JsonProperty(PropertyName = "iseditable")]
    public bool IsEditable { get; set; }
}
