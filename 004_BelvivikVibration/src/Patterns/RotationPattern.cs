/*
 * Pairs an amplitude list with a rotator direction for each step, both presized to the pattern
 * size passed to PatternBase. Without arguments it has 30 steps and a 600 default interval. Equals
 * compares both lists item by item and the base state, and the hash uses the same contents.
 */
using Newtonsoft.Json;

using Belvivik.Vibration.Patterns.Core;

namespace Belvivik.Vibration.Patterns;

public class RotationPattern : PatternBase<RotationPattern>, IAmplitudePattern
{
    public RotationPattern() : base(30, 600)
    {
        Amplitude = new(new int[30]);
        // Each step starts at the enum's zero value.
        Pattern = new(new RotatorDirection[30]);
    }

    public RotationPattern(int patternSize, int defaultInterval = 600) : base(patternSize, defaultInterval)
    {
        Amplitude = new(new int[patternSize]);
        Pattern = new(new RotatorDirection[patternSize]);
    }

    [JsonProperty(PropertyName = "amplitude", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public List<int> Amplitude { get; set; }

    /// <summary>
    /// As with amplitude, Replace stops JSON reading from appending to the default directions.
    /// </summary>
    [JsonProperty(PropertyName = "pattern", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public List<RotatorDirection> Pattern { get; set; }

    public override int GetHashCode()
    {
        // The lists are hashed by their contents, as Equals compares them.
        return HashCode.Combine(Amplitude.Aggregate(0, HashCode.Combine), Pattern.Aggregate(0, HashCode.Combine), base.GetHashCode());
    }

    public override bool Equals(RotationPattern? other)
    {
        return other != null && Amplitude.SequenceEqual(other.Amplitude) && Pattern.SequenceEqual(other.Pattern) &&
               base.Equals(other);
    }
}
