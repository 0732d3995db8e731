namespace Belvivik.Vibration.Patterns.Converters;

/// <summary>
/// Class that provides an converter for vibration enabled or not to a proper clockwise rotation direction.
/// Convert true to clockwise and false to none.
/// </summary>
public sealed class VibrationToRotationConverter : PatternValueConverter<bool, RotatorDirection>
{
    /// <inheritdoc/>
    public override RotatorDirection Convert(bool value, Type targetType, object parameter)
    {
        // False maps to None.
        if (!value)
            return RotatorDirection.None;

        // True always maps to Clockwise, never to CounterClockwise, so a vibration pattern cannot
        // express reverse rotation.
        return RotatorDirection.Clockwise;
    }
}
