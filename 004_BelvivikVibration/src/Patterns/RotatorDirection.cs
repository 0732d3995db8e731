namespace Belvivik.Vibration.Patterns;

/// <summary>
/// Denotes the direction of the rotation.
/// </summary>
public enum RotatorDirection
{
    /// <summary>
    /// No rotation direction.
    /// </summary>
    None,

    /// <summary>
    /// Rotation in clockwise direction.
    /// </summary>
    Clockwise,

    /// <summary>
    /// Rotation in counter clockwise direction.
    /// </summary>
    CounterClockwise,
}
