/*
 * Base for on/off vibration motors. The pattern is a list of booleans with per-step amplitudes,
 * and PatternIndex wraps on every Engine tick. Subclasses call base.SendNextCommandToDevice to
 * advance the index and then act on the new step. Steps and whole patterns can come in directly as
 * booleans or VibrationPatterns, or be converted by the MotorBase converter list. The two
 * constructors without a list install a default pair of converters. Amplitude setters keep an
 * unscaled backup, so master scaling always starts from the last values set and never compounds.
 */
using System.Diagnostics.CodeAnalysis;
using Belvivik.Vibration.Motors.Core;
using Belvivik.Vibration.Core;
using Belvivik.Vibration.Patterns;
using Belvivik.Vibration.Patterns.Converters;
using Belvivik.Utility.Extensions;

namespace Belvivik.Vibration.Motors;

public abstract class VibrationMotor : MotorBase
{
    /// <summary>
    /// Raw index storage; read and written only through PatternIndex.
    /// </summary>
    private int _patternIndex;

    protected VibrationMotor()
        : base(new List<IPatternValueConverter>
        {
                new RotationToVibrationConverter(),
                new RotationToVibrationPatternConverter()
        })
    {
    }

    protected VibrationMotor(EngineSynchronizer synchronizer)
        : base(synchronizer, new List<IPatternValueConverter>
        {
                new RotationToVibrationConverter(),
                new RotationToVibrationPatternConverter()
        })
    {
    }

    protected VibrationMotor(IReadOnlyList<IPatternValueConverter> patternValueConverters) : base(patternValueConverters)
    {
    }

    protected VibrationMotor(EngineSynchronizer synchronizer, IReadOnlyList<IPatternValueConverter> patternValueConverters)
        : base(synchronizer, patternValueConverters)
    {
    }

    public virtual bool HasAmplitudeControl => true;

    public virtual bool HasBuildInVibrator => true;

    /// <summary>
    /// Replaced only in its step and amplitude lists; the instance itself never changes.
    /// </summary>
    protected VibrationPattern Pattern { get; } = new();

    /// <summary>
    /// Unscaled amplitudes for SetMasterAmplitude. They start as 30 zeros until SetAmplitude
    /// supplies real values.
    /// </summary>
    private List<int> OriginalAmplitudeValues { get; set; } = new(new int[30]);

    public override int PatternIndex
    {
        // Reads as 0 if the stored index is past the end, for example after a shorter pattern
        // replaced a longer one.
        get => _patternIndex <= Pattern.Pattern.Count - 1 ? _patternIndex : 0;

        // Wraps past the last step. With 4 steps, incrementing from 3 stores 0.
        protected set => _patternIndex = value > Pattern.Pattern.Count - 1 ? 0 : value;
    }

    public override int IntervalIndex
    {
        get
        {
            if (IntervalReadMode == IntervalReadMode.PatternIOMode)
            {
                // In pattern mode, on steps use interval 0 and off steps use interval 1. Otherwise
                // the base choice applies.
                return Pattern.Pattern[PatternIndex] ? 0 : 1;
            }

            return base.IntervalIndex;
        }
    }

    public override MotorType MotorType => MotorType.VibrationMotor;

    public override int MinIntervalValueInMs => 300;

    public override int MaxIntervalValueInMs => 1000;

    public override void Start()
    {

        // A running motor keeps its position when Start is called again.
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

        // Rejected because GetAmplitudeByIndex needs entry 0 as its fallback.
        if (amplitude.Count == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(amplitude), "The amplitude array must not be empty. At least 1 value is required.");
        }

        // Both lists are set, so later master scaling starts from these values.
        Pattern.Amplitude = amplitude.Clone();

        // Update backup amplitude values
        OriginalAmplitudeValues = amplitude.Clone();
    }

    public override void SetAmplitude(int index, int amplitude)
    {
        // 0 is allowed here, while the master amplitude must be at least 1.
        if (amplitude is < 0 or > 255)
        {
            throw new ArgumentOutOfRangeException(nameof(amplitude), "The amplitude value must be in the range of 0 to 255.");
        }

        // Stored unscaled in both lists. The current master factor is applied only on the next
        // SetMasterAmplitude call.
        Pattern.Amplitude[index] = amplitude;

        // Update backup value
        OriginalAmplitudeValues[index] = amplitude;
    }

    public override void SetMasterAmplitude(int amplitude)
    {
        if (amplitude is < 1 or > 255)
        {
            throw new ArgumentOutOfRangeException(nameof(amplitude), "The amplitude values must be in the range of 1 to 255.");
        }

        // 255 gives a factor of 1.0 and leaves the originals unchanged; 128 gives about 0.502.
        var masterAmplitude = amplitude / 255.0;

        for (var i = 0; i < Pattern.Amplitude.Count; i++)
        {
            // Built from the backup, not the current values. 200 at 128 gives 100 (truncated), and
            // a later 255 restores 200.
            Pattern.Amplitude[i] = (int)(OriginalAmplitudeValues[i] * masterAmplitude);
        }
    }

    public override void SetPattern(int index, object value)
    {
        if (value is bool isOn)
        {
            Pattern.Pattern[index] = isOn;

            return;
        }

        // A non-bool value goes through the converters in order. If none succeeds, the step is
        // left unchanged and no error is raised.
        if (TryConvertPatternValue<bool>(value, out var result))
        {
            Pattern.Pattern[index] = result;
        }
    }

    public override void SetPattern(int index, object value, IPatternValueConverter converter)
    {
        if (value is bool isOn)
        {
            Pattern.Pattern[index] = isOn;

            return;
        }

        // Only the given converter is tried. On failure the step keeps its value.
        if (TryConvertPatternValue(value, converter, out bool result))
        {
            Pattern.Pattern[index] = result;
        }
    }

    public override void SetPattern(IEnginePattern pattern, bool resetIndex = false)
    {
        // Base handling runs first, then the step list is replaced.
        base.SetPattern(pattern, resetIndex);

        if (pattern is VibrationPattern enginePattern)
        {
            Pattern.Pattern = enginePattern.Pattern.Clone();
        }
        else if (TryConvertPatternValue(pattern, out VibrationPattern result) && result != null)
        {
            // Other pattern types are converted. A failed or null conversion leaves the current
            // steps in place.
            Pattern.Pattern = result.Pattern;
        }

        // Without a reset, PatternIndex still clamps to 0 if the kept index falls outside the new
        // pattern.
        if (resetIndex)
        {
            // Reset index if value was set externally and the index should not automatically incremented
            PatternIndex = 0;
        }
    }

    public override void SetPattern(IEnginePattern pattern, IPatternValueConverter converter, bool resetIndex = false)
    {
        base.SetPattern(pattern, resetIndex);

        if (pattern is VibrationPattern enginePattern)
        {
            Pattern.Pattern = enginePattern.Pattern.Clone();
        }
        else if (TryConvertPatternValue(pattern, converter, out VibrationPattern result) && result != null)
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
    /// The index is moved only here; sending to a device is left to subclasses, which call this
    /// first.
    /// </summary>
    protected override void SendNextCommandToDevice()
    {
        // Increment index
        PatternIndex++;
    }

    protected int GetAmplitudeByIndex(int index)
    {
        // Indexes beyond the amplitude list use entry 0, so a single amplitude applies to every
        // step.
        if (Pattern.Amplitude.Count - 1 >= index)
        {
            return Pattern.Amplitude[index];
        }

        // Fallback to prevent exception
        return Pattern.Amplitude[0];
    }
}
