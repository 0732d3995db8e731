namespace Belvivik.Vibration.Motors;

/// <summary>
/// Denotes the types of device motors.
/// </summary>
public enum MotorType
{
    /// <summary>
    /// The simulation motor.
    /// </summary>
    SimulationMotor,

    /// <summary>
    /// A motor that behaves and acts as a vibration motor.
    /// </summary>
    VibrationMotor,

    /// <summary>
    /// A motor that behaves and acts as a rotation motor.
    /// </summary>
    RotationMotor,

    /// <summary>
    /// A motor that behaves and acts as a linear motor.
    /// </summary>
    LinearMotor
}
