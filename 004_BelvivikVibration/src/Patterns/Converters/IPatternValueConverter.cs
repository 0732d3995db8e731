namespace Belvivik.Vibration.Patterns.Converters;

/// <summary>
/// Interface for pattern value converters.
/// </summary>
public interface IPatternValueConverter
{
	/// <summary>
	/// Converts to.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="targetType">Type of the target.</param>
	/// <param name="parameter">The parameter.</param>
	/// <returns></returns>
	object Convert(object value, Type targetType, object parameter);
}
