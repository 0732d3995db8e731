/*
 * Runs a rotation pattern: a list of RotatorDirection steps, each with an amplitude, advanced on
 * every Engine tick. The device hears about a step only when something changes.
 * SendNextCommandToDevice moves a wrapping PatternIndex forward and compares the step just left
 * with the new one. It invokes the injected callback only when the direction or the amplitude
 * differs and SuppressDeviceMotor is off. Whole patterns and single steps can be set directly or
 * converted from other types through the MotorBase converter list. Amplitudes keep an unscaled
 * backup, so SetMasterAmplitude always scales from the values last set.
 */
using Belvivik.Vibration.Motors.Core;
using Belvivik.Vibration.Patterns;
using Belvivik.Vibration.Core;
using Belvivik.Vibration.Patterns.Converters;
using Belvivik.Utility.Extensions;

namespace Belvivik.Vibration.Motors;

public class BleRotationMotor : MotorBase
{
    /// <summary>
    /// Takes no arguments, so the callback has to read CurrentPatternValue and
    /// CurrentAmplitudeValue itself. It stays null when a constructor without it is used, and
    /// ?.Invoke then skips sending.
    /// </summary>
    private readonly Action _sendNextCommand;
    /// <summary>
    /// Raw storage, reached only through PatternIndex, which keeps reads and writes inside the
    /// pattern.
    /// </summary>
    private int _patternIndex;

    /// <summary>
    /// Constructors without a converter list install a default pair of converters, and those
    /// without a synchronizer call the base constructors that take none.
    /// </summary>
    public BleRotationMotor(Action sendNextCommand)
        : base(new List<IPatternValueConverter>
        {
            new VibrationToRotationConverter(),
            new VibrationToRotationPatternConverter()
        })
    {
        _sendNextCommand = sendNextCommand;
    }

    public BleRotationMotor(EngineSynchronizer synchronizer)
        : base(synchronizer, new List<IPatternValueConverter>
        {
          new VibrationToRotationConverter(),
          new VibrationToRotationPatternConverter()
        })
    {
    }

    public BleRotationMotor(Action sendNextCommand, EngineSynchronizer synchronizer)
        : base(synchronizer, new List<IPatternValueConverter>
        {
            new VibrationToRotationConverter(),
            new VibrationToRotationPatternConverter()
        })
    {
        _sendNextCommand = sendNextCommand;
    }

    public BleRotationMotor(Action sendNextCommand, IReadOnlyList<IPatternValueConverter> patternValueConverters)
        : base(patternValueConverters)
    {
        _sendNextCommand = sendNextCommand;
    }

    public BleRotationMotor(EngineSynchronizer synchronizer, IReadOnlyList<IPatternValueConverter> patternValueConverters)
        : base(synchronizer, patternValueConverters)
    {
    }

    public BleRotationMotor(Action sendNextCommand, EngineSynchronizer synchronizer, IReadOnlyList<IPatternValueConverter> patternValueConverters)
        : base(synchronizer, patternValueConverters)
    {
        _sendNextCommand = sendNextCommand;
    }

    /// <summary>
    /// Read straight from the pattern, with no running or paused check.
    /// </summary>
    public RotatorDirection CurrentPatternValue => Pattern.Pattern[PatternIndex];

    /// <summary>
    /// Uses the GetAmplitudeByIndex fallback, so a pattern longer than the amplitude list reuses
    /// entry 0.
    /// </summary>
    public int CurrentAmplitudeValue => GetAmplitudeByIndex(PatternIndex);

    public override int PatternIndex
    {
        // Reads as 0 when the stored index lies past the end, for example after a shorter pattern
        // was set.
        get => _patternIndex <= Pattern.Pattern.Count - 1 ? _patternIndex : 0;

        // Wraps to 0 past the last step. With 4 steps, PatternIndex++ from 3 stores 0, so the
        // pattern loops.
        protected set => _patternIndex = value > Pattern.Pattern.Count - 1 ? 0 : value;
    }

    /// <summary>
    /// In pattern-value mode, as on the vibration motor, turning steps use interval 0 and None
    /// steps interval 1.
    /// </summary>
    public override int IntervalIndex
    {
        get
        {
            if (IntervalReadMode == IntervalReadMode.PatternIOMode)
            {
                return Pattern.Pattern[PatternIndex] == RotatorDirection.None ? 1 : 0;
            }

            return base.IntervalIndex;
        }
    }

    public override MotorType MotorType => MotorType.RotationMotor;

    public override int MinIntervalValueInMs => 300;

    public override int MaxIntervalValueInMs => 1000;

    /// <summary>
    /// The step before the current one, wrapping at index 0 to the final step, which is the step
    /// just left after a loop.
    /// </summary>
    private RotatorDirection LastPatternValue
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
            // Same wrap as LastPatternValue, so both comparisons in SendNextCommandToDevice look
            // at the same previous step.
            var index = PatternIndex == 0 ? Pattern.Pattern.Count - 1 : PatternIndex - 1;

            return GetAmplitudeByIndex(index);
        }
    }

    /// <summary>
    /// Unscaled amplitudes that SetMasterAmplitude scales from. They start as 30 zeros until
    /// SetAmplitude supplies real values.
    /// </summary>
    private List<int> OriginalAmplitudeValues { get; set; } = new(new int[30]);

    public RotationPattern Pattern { get; private set; } = new();

    public override void Start()
    {
        // Resets only when stopped, so calling Start on a running motor keeps its place.
        if (!IsRunning)
        {
            // Reset index if motor is not running
            PatternIndex = 0;
        }

        base.Start();
    }

    public override void SetAmplitude(List<int> amplitude)
    {
        if (amplitude == null)
        {
            throw new ArgumentNullException();
        }
        
        // An empty list is rejected because GetAmplitudeByIndex falls back to entry 0, which must
        // exist.
        if (amplitude.Count ==  0)
        {
            throw new ArgumentOutOfRangeException(nameof(amplitude), "The amplitude array must not be empty. At least 1 value is required.");
        }

        // Both lists are replaced, so later master scaling starts from these values.
        Pattern.Amplitude = amplitude.Clone();

        // Update backup amplitude values
        OriginalAmplitudeValues = amplitude.Clone();
    }

    public override void SetAmplitude(int index, int amplitude)
    {
        // 0 is accepted here, while the master amplitude must be at least 1.
        if (amplitude is < 0 or > 255)
        {
            throw new ArgumentOutOfRangeException(nameof(amplitude), "The amplitude value must be in the range of 0 to 255.");
        }

        // Stored unscaled. The current master factor is applied only on the next
        // SetMasterAmplitude call.
        Pattern.Amplitude[index] = amplitude;

        // Update backup amplitude
        OriginalAmplitudeValues[index] = amplitude;
    }

    public override void SetMasterAmplitude(int amplitude)
    {
        if (amplitude is < 1 or > 255)
        {
            throw new
                ArgumentOutOfRangeException(nameof(amplitude), "The amplitude values must be in the range of 1 to 255.");
        }

        // Gives a factor of 1.0 at 255 and about 0.502 at 128.
        var masterAmplitude = amplitude / 255.0;

        for (var i = 0; i < Pattern.Amplitude.Count; i++)
        {
            // Scaling from the backup keeps the results from compounding. An original of 200
            // becomes 100 at 128 (truncated from 100.39), and back to 200 at 255.
            Pattern.Amplitude[i] = (int)(OriginalAmplitudeValues[i] * masterAmplitude);
        }
    }

    public override void SetPattern(int index, object value)
    {
        if (value is RotatorDirection direction)
        {
            Pattern.Pattern[index] = direction;

            return;
        }
        
        // Otherwise the converter list is tried in order. If none succeeds, the step stays
        // unchanged and no error is raised.
        if (TryConvertPatternValue<RotatorDirection>(value, out var result))
        {
            Pattern.Pattern[index] = result;
        }
    }

    public override void SetPattern(int index, object value, IPatternValueConverter converter)
    {
        if (value is RotatorDirection direction)
        {
            Pattern.Pattern[index] = direction;

            return;
        }

        // Only the given converter is tried. On failure the step is left as it was.
        if (TryConvertPatternValue(value, converter, out RotatorDirection result))
        {
            Pattern.Pattern[index] = result;
        }
    }

    public override void SetPattern(IEnginePattern pattern, bool resetIndex = false)
    {
        // Base handling runs first, then the step list is replaced.
        base.SetPattern(pattern, resetIndex);

        if (pattern is RotationPattern rotationPattern)
        {
            Pattern.Pattern = rotationPattern.Pattern.Clone();
        }
        else if (TryConvertPatternValue(pattern, out RotationPattern result) && result != null)
        {
            // Any other pattern type goes through the converters. If conversion fails or yields
            // null, the old steps stay in place.
            Pattern.Pattern = result.Pattern;
        }

        // Without a reset, the kept index is clamped by PatternIndex if the new pattern is
        // shorter.
        if (resetIndex)
        {
            // Reset index if value was set externally and the index should not automatically incremented
            PatternIndex = 0;
        }
    }

    public override void SetPattern(IEnginePattern pattern, IPatternValueConverter converter, bool resetIndex = false)
    {
        base.SetPattern(pattern, resetIndex);

        if (pattern is RotationPattern rotationPattern)
        {
            Pattern.Pattern = rotationPattern.Pattern.Clone();
        }
        else if (TryConvertPatternValue(pattern, converter, out RotationPattern result) && result != null)
        {
            Pattern.Pattern = result.Pattern;
        }

        if (resetIndex)
        {
            // Reset index if value was set externally and the index should not automatically incremented
            PatternIndex = 0;
        }
    }

    /// <summary>
    /// Called by the Engine on each tick. The index moves first, so the comparison below sees the
    /// step just left and the new one.
    /// </summary>
    protected override void SendNextCommandToDevice()
    {
        // Increment index
        PatternIndex++;

        // For steps A, A, None with equal amplitudes: 0→1 sends nothing, 1→2 sends, and 2→0 sends
        // because None differs from A.
        if (LastPatternValue != CurrentPatternValue || LastAmplitudeValue != CurrentAmplitudeValue)
        {
            if (!SuppressDeviceMotor)
            {
                _sendNextCommand?.Invoke();
            }
        }
    }

    protected int GetAmplitudeByIndex(int index)
    {
        // Any index beyond the amplitude list uses entry 0, so a single amplitude serves every
        // step.
        if (Pattern.Amplitude.Count - 1 >= index)
        {
            return Pattern.Amplitude[index];
        }

        return Pattern.Amplitude[0];
    }
}
