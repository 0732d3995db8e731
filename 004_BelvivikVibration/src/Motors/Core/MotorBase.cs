/*
 * Holds the shared device motor pieces on top of Engine: a suppression flag, the motor type and a
 * list of pattern value converters. Subclasses use the converters to turn foreign steps or whole
 * patterns into their own types. The abstract setters are what each concrete motor implements for
 * amplitudes and patterns.
 */
using System.Diagnostics.CodeAnalysis;
using Belvivik.Vibration.Core;
using Belvivik.Vibration.Patterns.Converters;

namespace Belvivik.Vibration.Motors.Core;

public abstract class MotorBase : Engine, IDeviceMotor
{
    /// <summary>
    /// Tried in list order by TryConvertPatternValue, so earlier converters take precedence.
    /// </summary>
    private readonly IReadOnlyList<IPatternValueConverter> _patternValueConverters;

    protected MotorBase()
    {
        // An empty list, so conversion always fails for motors built this way.
        _patternValueConverters = new List<IPatternValueConverter>().AsReadOnly();
    }

    protected MotorBase(EngineSynchronizer synchronizer)
        : base(synchronizer)
    {
        _patternValueConverters = new List<IPatternValueConverter>().AsReadOnly();
    }

    protected MotorBase(IReadOnlyList<IPatternValueConverter> patternValueConverters)
    {
        _patternValueConverters = patternValueConverters;
    }

    protected MotorBase(EngineSynchronizer synchronizer, IReadOnlyList<IPatternValueConverter> patternValueConverters)
        : base(synchronizer)
    {
        _patternValueConverters = patternValueConverters;
    }

    public virtual bool SuppressDeviceMotor { get; set; }

    public abstract MotorType MotorType { get; }

    /// <summary>
    /// The first converter that succeeds wins. With no converters, or when all fail, the result is
    /// the default value and false.
    /// </summary>
    protected bool TryConvertPatternValue<TResult>(object value, [NotNullWhen(true)] out TResult result, object parameter = null)
    {
        foreach (var converter in _patternValueConverters)
        {
            if (TryConvertPatternValue(value, converter, out result, parameter))
            {
                return true;
            }
        }

        result = default;

        return false;
    }
    protected bool TryConvertPatternValue<TResult>(object value, IPatternValueConverter converter, [NotNullWhen(true)] out TResult result, object parameter = null)
    {
        try
        {
            // A null result or one of another type fails the is-test and counts as no conversion.
            if (converter.Convert(value, typeof(TResult), parameter) is TResult con)
            {
                result = con;

                return true;
            }
        }
        catch
        {
            // Ignore
        }

        result = default;

        return false;
    }

    public abstract void SetAmplitude(List<int> amplitude);

    public abstract void SetAmplitude(int index, int amplitude);

    public abstract void SetMasterAmplitude(int amplitude);

    public abstract void SetPattern(int index, object value);

    public abstract void SetPattern(int index, object value, IPatternValueConverter converter);

    public abstract void SetPattern(IEnginePattern pattern, IPatternValueConverter converter, bool resetIndex = false);
}
