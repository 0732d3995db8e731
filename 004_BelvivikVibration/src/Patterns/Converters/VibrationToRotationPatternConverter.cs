/*
 * Builds a RotationPattern from a VibrationPattern, copying amplitude, intervals, read mode and
 * order indexes, and mapping each on or off step to a direction.
 */
using Belvivik.Utility.Extensions;

namespace Belvivik.Vibration.Patterns.Converters;

/// <summary>
/// Class that provides an converter to convert a <see cref="VibrationPattern"/> into <see cref="RotationPattern"/>.
/// </summary>
public sealed class VibrationToRotationPatternConverter : PatternValueConverter<VibrationPattern, RotationPattern>
{
    /// <inheritdoc/>
    public override RotationPattern Convert(VibrationPattern value, Type targetType, object parameter)
    {
        // The loop indexes result.Pattern up to value.Pattern.Count - 1, so this constructor must
        // provide that many entries.
        var result = new RotationPattern(value.Pattern.Count, 600)
        {
            Amplitude = value.Amplitude.Clone(),
            Intervals = value.Intervals.Clone(),
            IntervalReadMode = value.IntervalReadMode,
            PhysicalOrderIndex = value.PhysicalOrderIndex,
            VirtualOrderIndex = value.VirtualOrderIndex
        };

        for (var i = 0; i < value.Pattern.Count; i++)
        {
            // Only Clockwise or None comes out: [true, false] becomes [Clockwise, None], and
            // CounterClockwise is never produced.
            result.Pattern[i] = value.Pattern[i] ? RotatorDirection.Clockwise : RotatorDirection.None;
        }

        return result;
    }
}
