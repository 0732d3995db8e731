using Belvivik.Vibration.Core;

namespace Belvivik.Vibration.Motors;

/// <summary>
/// Interface to a device motor which provides abilities to control it.
/// </summary>
/// <seealso cref="Belvivik.Vibration.Core.IEngine" />
public interface IDeviceMotor : IEngine, IDisposable
{
    /// <summary>
    /// A value indicating whether the motor should be suppressed.
    /// </summary>
    bool SuppressDeviceMotor { get; set; }

    /// <summary>
    /// Gets the type of the motor.
    /// </summary>
    MotorType MotorType { get; }

    /// <summary>
    /// Sets the amplitude of the device.
    /// </summary>
    /// <param name="amplitude">The device.</param>
    void SetAmplitude(List<int> amplitude);

    /// <summary>
    /// Sets the amplitude for the motor by given index.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="amplitude">The device.</param>
    void SetAmplitude(int index, int amplitude);

    /// <summary>
    /// Sets the master amplitude of the device.
    /// </summary>
    /// <param name="amplitude">The device.</param>
    void SetMasterAmplitude(int amplitude);

    /// <summary>
    /// Sets a certain pattern in engine.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="value">The value.</param>
    void SetPattern(int index, object value);

    /// <summary>
    /// Sets a certain pattern in engine.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="value">The value.</param>
    void SetPattern(int index, object value, Patterns.Converters.IPatternValueConverter converter);

    /// <summary>
    /// Sets the pattern.
    /// </summary>
    /// <param name="pattern">The pattern.</param>
    /// <param name="resetIndex">if set to <c>true</c> [reset index].</param>
    void SetPattern(IEnginePattern pattern, Patterns.Converters.IPatternValueConverter converter, bool resetIndex = false);
}
