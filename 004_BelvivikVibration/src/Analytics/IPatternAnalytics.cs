using Belvivik.Utility.Services;
using Belvivik.Vibration.Patterns;

namespace Belvivik.Vibration.Analytics;

/// <summary>
/// Interface for the pattern analytics.
/// </summary>
public interface IPatternAnalytics : IAnalytics
{
	/// <summary>
	/// Logs the add custom pattern event.
	/// </summary>
	/// <param name="pattern">The pattern.</param>
	void LogAddCustomPatternEvent(BelvivikPattern pattern);

	/// <summary>
	/// Logs the edited custom pattern event.
	/// </summary>
	/// <param name="pattern">The pattern.</param>
	void LogEditedCustomPatternEvent(BelvivikPattern pattern);

	/// <summary>
	/// Logs the deleted custom pattern event.
	/// </summary>
	/// <param name="pattern">The pattern.</param>
	void LogDeletedCustomPatternEvent(BelvivikPattern pattern);

	/// <summary>
	/// Logs the user selects an pattern event.
	/// </summary>
	void LogPatternSelectedEvent(string pattern_name, int pattern_index);
}
