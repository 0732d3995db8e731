namespace Belvivik.Vibration.Core;

/// <summary>
/// Interval read mode enum.
/// </summary>
public enum IntervalReadMode
{
    /// <summary>
    /// The pattern alternate interval mode.
    /// <para>Read the intervals alternating.</para>
    /// </summary>
    PatternIOMode,

    /// <summary>
    /// The sequential mode.
    /// <para>Intervals are read continuously.</para>
    /// </summary>
    SequentialMode
}
