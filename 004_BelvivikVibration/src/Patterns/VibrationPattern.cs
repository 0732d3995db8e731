/*
 * Pairs an amplitude list with an on/off flag for each step, both presized to the pattern size.
 * Equality compares amplitudes and the base state item by item. Two patterns whose steps are all
 * off count as equal whatever their lengths.
 */
using Newtonsoft.Json;

using Belvivik.Vibration.Patterns.Core;

namespace Belvivik.Vibration.Patterns;

public class VibrationPattern : PatternBase<VibrationPattern>, IAmplitudePattern
{
    public VibrationPattern() : base(30, 600)
    {
        Amplitude = new(new int[30]);
        // Every step starts off.
        Pattern = new(new bool[30]);
    }

    public VibrationPattern(int patternSize, int defaultInterval = 600) : base(patternSize, defaultInterval)
    {
        Amplitude = new(new int[patternSize]);
        Pattern = new(new bool[patternSize]);
    }

    [JsonProperty(PropertyName = "amplitude", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public List<int> Amplitude { get; set; }

    /// <summary>
    /// Replace stops JSON reading from appending stored steps to the default off steps.
    /// </summary>
    [JsonProperty(PropertyName = "pattern", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public List<bool> Pattern { get; set; }

    public override int GetHashCode()
    {
        // The pattern is left out, as Equals takes all-off patterns of any length as equal.
        return HashCode.Combine(Amplitude.Aggregate(0, HashCode.Combine), base.GetHashCode());
    }

    public override bool Equals(VibrationPattern? other)
    {
        // For example, [false,false] and [false,false,false] match through the all-off branch.
        // [true,false] and [false,true] fall through to SequenceEqual and differ.
        return other != null && Amplitude.SequenceEqual(other.Amplitude) &&
               (Pattern.TrueForAll(item => !item) && other.Pattern.TrueForAll(item => !item) ||
                Pattern.SequenceEqual(other.Pattern)) && base.Equals(other);
    }
}
