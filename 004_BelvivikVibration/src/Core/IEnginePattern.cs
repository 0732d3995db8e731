namespace Belvivik.Vibration.Core;

/// <summary>
/// Interface to an engine pattern.
/// </summary>
public interface IEnginePattern
{
    /// <summary>
    /// Gets or sets the intervals.
    /// </summary>
    /// <value>
    /// The intervals.
    /// </value>
    List<int> Intervals { get; set; }

    /// <summary>
    /// Gets or sets the interval read mode.
    /// </summary>
    /// <value>
    /// The interval read mode.
    /// </value>
    IntervalReadMode IntervalReadMode { get; set; }
}
