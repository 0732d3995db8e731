using Belvivik.Vibration.Core;
using Belvivik.Vibration.Motors;

namespace Belvivik.Vibration.Devices;

/// <summary>
/// Interface for devices to provide functionalities to control normal or multiple vibrator.
/// </summary>
public interface IDevice : IDisposable
{
    /// <summary>
    /// Will be triggered if the device state changes.
    /// </summary>
    event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;

    /// <summary>
    /// Gets the engine tick event handler.
    /// </summary>
    /// <value>
    /// The engine tick event handler.
    /// </value>
    event EventHandler<DeviceMotorTickEventArgs> DeviceMotorTick;

    /// <summary>
    /// Gets the before engine tick event handler.
    /// </summary>
    /// <value>
    /// The before engine tick event handler.
    /// </value>
    event EventHandler<DeviceMotorTickEventArgs> BeforeDeviceMotorTick;

    /// <summary>
    /// Gets the after engine tick event handler.
    /// </summary>
    /// <value>
    /// The after engine tick event handler.
    /// </value>
    event EventHandler<DeviceMotorTickEventArgs> AfterDeviceMotorTick;

    /// <summary>
    /// Gets or sets the device name.
    /// </summary>
    /// <value>
    /// The device name.
    /// </value>
    string Name { get; set; }

    /// <summary>
    /// Gets the motors of the device.
    /// </summary>
    /// <value>
    /// The motors of the device.
    /// </value>
    IEnumerable<IDeviceMotor> Motors { get; }

    /// <summary>
    /// Gets a value indicating whether this instance is vibrator running.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is vibrator running; otherwise, <c>false</c>.
    /// </value>
    bool IsVibratorRunning { get; }

    /// <summary>
    /// Gets a value indicating whether this instance is vibrator paused.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is vibrator paused; otherwise, <c>false</c>.
    /// </value>
    bool IsVibratorPaused { get; }

    /// <summary>
    /// Starts all motors.
    /// </summary>
    void Start();

    /// <summary>
    /// Starts a motor by its index.
    /// </summary>
    /// <param name="motorIndex">Index of the engine.</param>
    void Start(int motorIndex);

    /// <summary>
    /// Resumes all motors.
    /// </summary>
    void Resume();

    /// <summary>
    /// Resumes the motor by its index.
    /// </summary>
    /// <param name="motorIndex">Index of the engine.</param>
    void Resume(int motorIndex);

    ///<summary>
    /// Pauses all motors.
    ///</summary>
    void Pause();

    ///<summary>
    /// Pauses the motor by its index.
    ///</summary>
    /// <param name="motorIndex">Index of the engine.</param>
    void Pause(int motorIndex);

    /// <summary>
    /// Stops all motors.
    /// </summary>
    void Stop();

    /// <summary>
    /// Stops the motor by its index.
    /// </summary>
    /// <param name="motorIndex">Index of the engine.</param>
    void Stop(int motorIndex);

    /// <summary>
    /// Sets the patterns.
    /// </summary>
    /// <typeparam name="T">The type of pattern to be applied.</typeparam>
    /// <param name="patterns">The patterns.</param>
    void SetPattern<T>(IList<T> patterns) where T : IEnginePattern;

    /// <summary>
    /// Sets the pattern of a particular motor.
    /// </summary>
    /// <param name="pattern">The pattern to be applied.</param>
    /// <param name="motorIndex">Index of the motor.</param>
    void SetPattern(IEnginePattern pattern, int motorIndex);

    /// <summary>
    /// Sets the pattern of a particular motor.
    /// </summary>
    /// <param name="value">The value to be applied to the given pattern.</param>
    /// <param name="motorIndex">Index of the motor.</param>
    /// <param name="valueIndex">Index of the value to be applied.</param>
    void SetPattern(object value, int motorIndex, int valueIndex);

    /// <summary>
    /// Sets the intervals.
    /// </summary>
    /// <param name="interval">The interval.</param>
    /// <param name="motorIndex">Index of the motor.</param>
    /// <param name="valueIndex">Index of the value to be applied.</param>
    void SetInterval(int interval, int motorIndex, int valueIndex);

    /// <summary>
    /// Sets the master amplitude for all motors.
    /// </summary>
    /// <param name="amplitude">The amplitude.</param>
    void SetAmplitude(int amplitude);

    /// <summary>
    /// Sets the master amplitude for a motor at given index.
    /// </summary>
    /// <param name="amplitude">The amplitude.</param>
    /// <param name="motorIndex">Index of the motor.</param>
    void SetAmplitude(int amplitude, int motorIndex);

    /// <summary>
    /// Sets the amplitude to a given value of a motor at given amplitude index.
    /// </summary>
    /// <param name="amplitude">The amplitude.</param>
    /// <param name="motorIndex">Index of the motor.</param>
    /// <param name="valueIndex">Index of the value to be applied.</param>
    void SetAmplitude(int amplitude, int motorIndex, int valueIndex);

    /// <summary>
    /// Sets the amplitude for each engine.
    /// </summary>
    /// <param name="amplitudes">The amplitude.</param>
    void SetAmplitude(List<int> amplitudes);

    /// <summary>
    /// Sets the amplitude to a given value of the motor. At default the base amplitude of an engine.
    /// </summary>
    /// <param name="amplitudes">The amplitude.</param>
    /// <param name="motorIndex">Index of the motor.</param>
    void SetAmplitude(List<int> amplitudes, int motorIndex);

    /// <summary>
    /// Sets the master amplitude for not suppressed motors.
    /// </summary>
    /// <param name="amplitude">The amplitude.</param>
    void SetMasterAmplitude(int amplitude);

    /// <summary>
    /// Sets the master amplitude for an engine by its index.
    /// </summary>
    /// <param name="amplitude">The amplitude.</param>
    /// <param name="motorIndex">Index of the motor.</param>
    void SetMasterAmplitude(int amplitude, int motorIndex);

    /// <summary>
    /// Suppresses the output of the device.
    /// </summary>
    /// <param name="suppress">A value indicating whether the device should be suppressed or not.</param>
    /// <returns> The current state of suppresing the device.</returns>
    bool SuppressDevice(bool suppress);

    /// <summary>
    /// Adds simulation motors to a device. Different from actual hardware motors, these motors are dynamically added.
    /// </summary>
    /// <param name="count">The count.</param>
    void AddSimulationMotors(int count);

    /// <summary>
    /// Removes all simulation motors.
    /// </summary>
    void RemoveSimulationMotors();
}
