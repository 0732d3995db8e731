/*
 * Sends an on/off vibration pattern through an injected callback, built on VibrationMotor's index
 * handling. After the base class advances the index on each tick, the step just left is compared
 * with the new one. The callback fires only when the on state or the amplitude changed and
 * SuppressDeviceMotor is off. The current on state reads false whenever the motor is stopped or
 * paused.
 */
using Belvivik.Vibration.Core;
using Belvivik.Vibration.Patterns.Converters;

namespace Belvivik.Vibration.Motors;

public sealed class BleVibrationMotor : VibrationMotor
{
    /// <summary>
    /// Null when built without a callback, in which case ?.Invoke sends nothing. The callback gets
    /// no arguments and has to read the Current values itself.
    /// </summary>
    private readonly Action _sendNextCommand;

    public BleVibrationMotor(Action sendNextCommand)
    {
        _sendNextCommand = sendNextCommand;
    }

    public BleVibrationMotor(EngineSynchronizer synchronizer)
        : base(synchronizer)
    {
    }

    public BleVibrationMotor(Action sendNextCommand, EngineSynchronizer synchronizer)
        : base(synchronizer)
    {
        _sendNextCommand = sendNextCommand;
    }

    public BleVibrationMotor(Action sendNextCommand, IReadOnlyList<IPatternValueConverter> patternValueConverters)
        : base(patternValueConverters)
    {
        _sendNextCommand = sendNextCommand;
    }

    public BleVibrationMotor(EngineSynchronizer synchronizer, IReadOnlyList<IPatternValueConverter> patternValueConverters)
        : base(synchronizer, patternValueConverters)
    {
    }

    public BleVibrationMotor(Action sendNextCommand, EngineSynchronizer synchronizer, IReadOnlyList<IPatternValueConverter> patternValueConverters)
        : base(synchronizer, patternValueConverters)
    {
        _sendNextCommand = sendNextCommand;
    }

    public bool CurrentPatternValue => GetCurrentPatternValue();

    public int CurrentAmplitudeValue => GetAmplitudeByIndex(PatternIndex);

    /// <summary>
    /// The previous step, wrapping at index 0 to the final step, mirroring LastAmplitudeValue.
    /// </summary>
    private bool LastPatternValue
    {
        get
        {
            if (PatternIndex != 0)
            {
                return Pattern.Pattern[PatternIndex - 1];
            }

            return Pattern.Pattern.Last();
        }
    }

    private int LastAmplitudeValue
    {
        get
        {
            var index = PatternIndex == 0 ? Pattern.Pattern.Count - 1 : PatternIndex - 1;

            return GetAmplitudeByIndex(index);
        }
    }

    protected override void SendNextCommandToDevice()
    {
        // Advances PatternIndex first, so the Last and Current values below refer to consecutive
        // steps.
        base.SendNextCommandToDevice();

        // While paused, CurrentPatternValue is false, so an on step that was left counts as a
        // change.
        if (LastPatternValue != CurrentPatternValue || LastAmplitudeValue != CurrentAmplitudeValue)
        {
            if (!SuppressDeviceMotor)
            {
                _sendNextCommand?.Invoke();
            }
        }
    }

    private bool GetCurrentPatternValue()
    {
        // Off is reported while stopped or paused, whatever the pattern holds.
        if (!IsRunning || IsPaused)
        {
            return false;
        }
            
        return Pattern.Pattern[PatternIndex];
    }
}
