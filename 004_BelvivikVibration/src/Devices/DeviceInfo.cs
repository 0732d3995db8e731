using Newtonsoft.Json;
using Belvivik.Vibration.Motors;

namespace Belvivik.Vibration.Devices;

/// <summary>
/// Represents information about a vibration device.
/// </summary>
public readonly struct DeviceInfo : IEquatable<DeviceInfo>
{
    /// <summary>
    /// The properties are get-only, so Newtonsoft fills them through this constructor by matching
    /// parameter names to the JSON names. Missing counts become 0.
    /// </summary>
    [JsonConstructor]
    public DeviceInfo(string deviceName, int vibratorMotorCount = 0, int rotatorMotorCount = 0, int linearMotorCount = 0)
    {
        DeviceName = deviceName;
        VibratorMotorCount = vibratorMotorCount;
        RotatorMotorCount = rotatorMotorCount;
        LinearMotorCount = linearMotorCount;
    }

    /// <summary>
    /// Gets the name of the device.
    /// </summary>
    [JsonProperty(PropertyName = "deviceName")]
    public string DeviceName { get; }

    /// <summary>
    /// Gets the count of vibration motors.
    /// </summary>
    [JsonProperty(PropertyName = "vibratorMotorCount")]
    public int VibratorMotorCount { get; }

    /// <summary>
    /// Gets the count of rotation motors.
    /// </summary>
    [JsonProperty(PropertyName = "rotatorMotorCount")]
    public int RotatorMotorCount { get; }

    /// <summary>
    /// Gets the count of linear motors.
    /// </summary>
    [JsonProperty(PropertyName = "linearMotorCount")]
    public int LinearMotorCount { get; }

    /// <summary>
    /// Gets the total count of all motors.
    /// </summary>
    [JsonIgnore]
    public int TotalMotorCount => VibratorMotorCount + RotatorMotorCount + LinearMotorCount;

    /// <inheritdoc/>
    public override bool Equals(object? obj)
    {
        if (obj is DeviceInfo other)
        {
            return Equals(other);
        }
        return false;
    }

    /// <inheritdoc/>
    public bool Equals(DeviceInfo other)
    {
        // String == is ordinal and case-sensitive. Two default values, both with a null name, are
        // equal.
        return DeviceName == other.DeviceName &&
               VibratorMotorCount == other.VibratorMotorCount &&
               RotatorMotorCount == other.RotatorMotorCount &&
               LinearMotorCount == other.LinearMotorCount;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Uses the same four fields as Equals, so equal values hash alike. HashCode.Combine is
        // seeded per process, so the result must not be persisted.
        return HashCode.Combine(DeviceName, VibratorMotorCount, RotatorMotorCount, LinearMotorCount);
    }

    /// <summary>
    /// Returns a string representation of the device information.
    /// </summary>
    public override string ToString()
    {
        // Returns null for a default value.
        return DeviceName;
    }

    /// <summary>
    /// Parses device information from an IDevice instance.
    /// </summary>
    /// <param name="device">The device to parse information from.</param>
    /// <returns>DeviceInfo object.</returns>
    public static DeviceInfo Parse(IDevice device)
    {
        // Only the three counted types are included. A device with two vibration motors and one
        // simulation motor gives TotalMotorCount 2, not 3.
        return new DeviceInfo(
            device.Name,
            device.Motors.Count(motor => motor.MotorType == MotorType.VibrationMotor),
            device.Motors.Count(motor => motor.MotorType == MotorType.RotationMotor),
            device.Motors.Count(motor => motor.MotorType == MotorType.LinearMotor)
        );
    }

    /// <inheritdoc/>
    public static bool operator ==(DeviceInfo left, DeviceInfo right) => left.Equals(right);

    /// <inheritdoc/>
    public static bool operator !=(DeviceInfo left, DeviceInfo right) => !(left == right);
}
