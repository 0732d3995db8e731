namespace Belvivik.Vibration.Patterns.Converters;

/// <summary>
/// Class that provides an converter for rotation direction to vibration enabled or not.
/// Convert true to Clockwise direction and false to no direction
/// </summary>
public sealed class RotationToVibrationConverter : PatternValueConverter<RotatorDirection, bool>
{
    /// <inheritdoc/>
    public override bool Convert(RotatorDirection value, Type targetType, object parameter) => value != RotatorDirection.None;
}
