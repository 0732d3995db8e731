namespace Belvivik.Vibration.Patterns.Converters;

/// <summary>
/// The pattern value converter.
/// </summary>
/// <typeparam name="TSource">the source type.</typeparam>
/// <typeparam name="TTarget">The target type</typeparam>
public abstract class PatternValueConverter<TSource, TTarget> : IPatternValueConverter
{
	/// <summary>
	/// Performs an explicit conversion from <see cref="TSource"/> to <see cref="TTarget"/>.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="targetType">Type of the target.</param>
	/// <param name="parameter">The parameter.</param>
	/// <returns>
	/// The result of the conversion.
	/// </returns>
	public abstract TTarget Convert(TSource value, Type targetType, object parameter);

	/// <inheritdoc/>
	public object Convert(object value, Type targetType, object parameter)
	{
		// Matches only when targetType is exactly TTarget. A base type or derived type of TTarget
		// does not match.
		if (value is TSource source && targetType == typeof(TTarget))
		{
			return Convert(source, targetType, parameter);
		}

		// A wrong value type or a wrong target type gives null rather than an exception, so
		// callers must check the result for null.
		return null;
	}
}
