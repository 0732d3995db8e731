using Belvivik.Storage;
using Belvivik.Vibration.Patterns;

namespace Belvivik.Vibration.Storage;

/// <summary>
/// Interface to storage for vibration related data.
/// </summary>
public interface IVibrationStorage : IStorage
{
    /// <summary>
    /// Gets or sets a value indicating whether this instance is timer enabled.
    /// </summary>
    bool IsTimerEnabled { get; set; }

    /// <summary>
    /// Gets or sets the timer time to elapse.
    /// </summary>
    /// <value>
    /// The timer time to elapse.
    /// </value>
    int TimerTimeToElapse { get; set; }

    /// <summary>
    /// Gets or sets the started vibrator.
    /// </summary>
    /// <value>
    /// The started vibrator.
    /// </value>
    DateTime StartedVibrator { get; set; }

    /// <summary>
    /// Gets or sets the user made vibration patterns.
    /// </summary>
    /// <value>
    /// The user made vibration patterns.
    /// </value>
    List<BelvivikPattern> UserMadeVibrationPatterns { get; set; }
}
