/*
 * Plays a vibration pattern on the phone's own vibrator through IPlatformVibrator. Start sends the
 * first step at once, and each Engine tick advances the index and sends the new step. Each on step
 * vibrates a little longer than its tick interval, and Stop cancels any vibration still running.
 */
using Belvivik.Vibration.Abstractions;
using Belvivik.Vibration.Patterns.Converters;

namespace Belvivik.Vibration.Motors;

public sealed class MobileDeviceVibrationMotor : VibrationMotor
{
    // Add 100 ms between ticks to fill gap between vibrations
    private const int AddMillisecondsToFillGapBetweenVibrationTick = 100;

    private readonly IPlatformVibrator _platformVibrator;

    public MobileDeviceVibrationMotor(IPlatformVibrator platformVibrator)
    {
        _platformVibrator = platformVibrator;
    }

    public MobileDeviceVibrationMotor(IPlatformVibrator platformVibrator, IReadOnlyList<IPatternValueConverter> patternValueConverters)
        : base(patternValueConverters)
    {
        _platformVibrator = platformVibrator;
    }

    /// <summary>
    /// Asks the platform on every read instead of caching the answer.
    /// </summary>
    public override bool HasAmplitudeControl => _platformVibrator.HasAmplitudeControl();

    public override bool HasBuildInVibrator => _platformVibrator.HasVibrator();

    public override void Start()
    {
        base.Start();

        // Sent right away so the first step plays without waiting for a tick.
        SendVibrationCommand();
    }

    public override void Stop()
    {
        base.Stop();

        // Cancels a vibration still running, since each one outlasts its tick.
        _platformVibrator.Cancel();
    }

    protected override void SendNextCommandToDevice()
    {
        base.SendNextCommandToDevice();

        SendVibrationCommand();
    }

    private void SendVibrationCommand()
    {
        // Off steps send nothing; the previous vibration simply runs out.
        if (!Pattern.Pattern[PatternIndex] || SuppressDeviceMotor || !IsRunning || IsPaused)
        {
            return;
        }

        if (HasAmplitudeControl)
        {
            // With a 500 ms interval the vibration lasts 600 ms and overlaps the next tick, so
            // consecutive on steps feel continuous.
            _platformVibrator.Vibrate(
                TickIntervals[IntervalIndex] + AddMillisecondsToFillGapBetweenVibrationTick, 
                GetAmplitudeByIndex(PatternIndex));
        }
        else
        {
            _platformVibrator.Vibrate(TickIntervals[IntervalIndex] + AddMillisecondsToFillGapBetweenVibrationTick);
        }
    }
}
