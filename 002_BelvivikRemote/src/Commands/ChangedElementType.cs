using System;

namespace Belvivik.Remote.Commands;

/// <summary>
/// The elements of the vibrator a remote command changes; flags, so a command can name several
/// (e.g. a slider that sets amplitudes).
/// </summary>
[Flags]
public enum ChangedElementType
{
	/// <summary>
	/// The device is switched on or off.
	/// </summary>
	PowerSwitch = 1,

	/// <summary>
	/// The whole pattern list changes.
	/// </summary>
	Pattern = 2,

	/// <summary>
	/// A slider changes a motor's intervals or, with Amplitude, its amplitudes.
	/// </summary>
	Slider = 4,

	/// <summary>
	/// A grid changes a motor's pattern or one of its values.
	/// </summary>
	Grid = 8,

	/// <summary>
	/// The slider's values are amplitudes.
	/// </summary>
	Amplitude = 16
}
