/*
 * Holds one amplitude per step, sized to the pattern size given to PatternBase. Without arguments
 * it has 30 steps and a 600 default interval. Equality compares amplitudes item by item, plus the
 * base state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using Belvivik.Vibration.Patterns.Core;

namespace Belvivik.Vibration.Patterns;

public class LinearPattern : PatternBase<LinearPattern>, IAmplitudePattern
{
    /// <summary>
    /// Replace makes JSON reading swap in the stored list instead of appending to the presized
    /// zeros: three stored values give three items, not 33.
    /// </summary>
    [JsonProperty(PropertyName = "amplitude", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public List<int> Amplitude { get; set; } = new(new int[30]);

    public LinearPattern() : base(30, 600)
    {
        Amplitude = new(new int[30]);
    }

    public LinearPattern(int patternSize, int defaultInterval = 600) : base(patternSize, defaultInterval)
    {
        Amplitude = new(new int[patternSize]);
    }

    public override int GetHashCode()
    {
        // Combines the list's contents, as Equals compares them.
        return HashCode.Combine(Amplitude.Aggregate(0, HashCode.Combine), base.GetHashCode());
    }

    public override bool Equals(LinearPattern? other)
    {
        return other != null && Amplitude.SequenceEqual(other.Amplitude) && base.Equals(other);
    }
}
