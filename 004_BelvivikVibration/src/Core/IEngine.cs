namespace Belvivik.Vibration.Core;

/// <summary>
/// The Engine Interface to provide abilities to control internal processes.
/// </summary>
public interface IEngine : IDisposable
{
	/// <summary>
	/// An event to get a notification before an engine event was called.
	/// </summary>
	event EventHandler<System.EventArgs> BeforeEngineTick;

	/// <summary>
	/// Occurs when [engine tick].
	/// </summary>
	event EventHandler<System.EventArgs> EngineTick;

	/// <summary>
	/// An event to get a notification after an engine event was called.
	/// </summary>
	event EventHandler<System.EventArgs> AfterEngineTick;

	/// <summary>
	/// Gets the minimum interval value in ms.
	/// </summary>
	/// <value>
	/// The minimum interval value in ms.
	/// </value>
	int MinIntervalValueInMs { get; }

	/// <summary>
	/// Gets the maximum interval value in ms.
	/// </summary>
	/// <value>
	/// The maximum interval value in ms.
	/// </value>
	int MaxIntervalValueInMs { get; }

	/// <summary>
	/// Gets the interval read mode.
	/// </summary>
	/// <value>
	/// The interval read mode.
	/// </value>
	IntervalReadMode IntervalReadMode { get; }

	/// <summary>
	/// Gets the pattern index.
	/// </summary>
	/// <value>
	/// The pattern index.
	/// </value>
	int PatternIndex { get; }

	/// <summary>
	/// Gets the interval index.
	/// </summary>
	/// <value>
	/// The interval index.
	/// </value>
	int IntervalIndex { get; }

	/// <summary>
	/// Gets a value indicating whether this instance is running.
	/// </summary>
	/// <value>
	/// <c>true</c> if this instance is running; otherwise, <c>false</c>.
	/// </value>
	bool IsRunning { get; }

	/// <summary>
	/// Gets a value indicating whether this instance is paused.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance is paused; otherwise, <c>false</c>.
	/// </value>
	bool IsPaused { get; }

	/// <summary>
	/// Starts this instance.
	/// </summary>
	void Start();

	/// <summary>
	/// Resumes this instance.
	/// </summary>
	void Resume();

	/// <summary>
	/// Pauses this instance.
	/// </summary>
	void Pause();

	/// <summary>
	/// Stops this instance.
	/// </summary>
	void Stop();

	/// <summary>
	/// Sets the interval at the given index.
	/// </summary>
	/// <param name="index">The index.</param>
	/// <param name="interval">The interval.</param>
	void SetInterval(int index, int interval);

	/// <summary>
	/// Sets the pattern of the vibration device.
	/// </summary>
	/// <param name="pattern">The pattern.</param>
	/// <param name="resetIndex">if set to <c>true</c> [reset index].</param>
	void SetPattern(IEnginePattern pattern, bool resetIndex = false);
}
