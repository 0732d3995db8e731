using Belvivik.Utility.Services;

namespace Belvivik.Vibration.Analytics;

/// <summary>
/// Interface for the analytics of the process of vibration.
/// </summary>
public interface IVibrationAnalytics : IAnalytics
{
	/// <summary>
	/// Logs the power switch changed.
	/// </summary>
	/// <param name="switched_on">if set to <c>true</c> [switched on].</param>
	/// <param name="deviceName">The device name.</param>
	void LogPowerSwitchChangedEvent(bool switched_on, string deviceName);
}
