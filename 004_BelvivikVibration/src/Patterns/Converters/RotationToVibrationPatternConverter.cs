/*
 * Builds a VibrationPattern from a RotationPattern, copying amplitude, intervals, read mode and
 * order indexes, and mapping each rotation step to on or off.
 */
using Belvivik.Utility.Extensions;

namespace Belvivik.Vibration.Patterns.Converters;

/// <summary>
/// Class that provides an converter to convert a <see cref="RotationPattern"/> into <see cref="VibrationPattern"/>.
/// </summary>
public class RotationToVibrationPatternConverter : PatternValueConverter<RotationPattern, VibrationPattern>
{
    /// <inheritdoc/>
    public override VibrationPattern Convert(RotationPattern value, Type targetType, object parameter)
    {
        // The loop writes result.Pattern[i] for each source index, so this constructor must give
        // Pattern value.Pattern.Count entries.
        var result = new VibrationPattern(value.Pattern.Count, 600)
        {
            Amplitude = value.Amplitude.Clone(),
            Intervals = value.Intervals.Clone(),
            IntervalReadMode = value.IntervalReadMode,
            PhysicalOrderIndex = value.PhysicalOrderIndex,
            VirtualOrderIndex = value.VirtualOrderIndex
        };

        for (var i = 0; i < value.Pattern.Count; i++)
        {
            // Both directions map to true, so direction is lost: [None, CounterClockwise] becomes
            // [false, true].
            result.Pattern[i] = value.Pattern[i] is not RotatorDirection.None;
        }

        return result;
    }
}
