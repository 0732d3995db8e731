/*
 * Holds the built-in patterns as a fixed list built in the constructor: six named BelvivikPatterns
 * (stroke, intensive, sustained, pulsive, sudden, heavy), each grouping one or more
 * VibrationPatterns made of on/off step flags, a list of intervals and, in all but one, an
 * amplitude list. Enumeration forwards to that list, so callers get the patterns in declaration
 * order. Each instance builds its own objects, so changing a pattern taken from one instance
 * leaves other instances untouched.
 */
using MvvmHelpers;
using System.Collections;
using Belvivik.Vibration.Core;

namespace Belvivik.Vibration.Patterns.Data;

/// <summary>
/// Class that provides the default <see cref="BelvivikPattern"/> seed data for initial data.
/// </summary>
public class BelvivikPatternSeedData : IEnumerable<BelvivikPattern>
{
	/// <summary>
	/// Assigned once in the constructor; both GetEnumerator methods only forward to it, so no
	/// caller can add, remove or reorder entries.
	/// </summary>
	private readonly IReadOnlyList<BelvivikPattern> belvivikPatterns;

	/// <inheritdoc />
	public IEnumerator<BelvivikPattern> GetEnumerator() => belvivikPatterns.GetEnumerator();

	/// <inheritdoc />
	IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable)belvivikPatterns).GetEnumerator();

	/// <summary>
	/// Initializes a new instance of the <see cref="BelvivikPatternSeedData"/> class.
	/// </summary>
	public BelvivikPatternSeedData()
	{
		// Every seed pattern has IsEditable set to false. Each inner pattern is one
		// IEnginePattern; a device sets them on its motors in order.
		belvivikPatterns = new List<BelvivikPattern>()
		{
			new()
			{
				// Stroke has six inner patterns: the first three have two steps each, with the
				// second the inverse of the first and third (on, off versus off, on), and the last
				// three hold one step each, on, off and on.
				Name = "belvivik_pattern_name_stroke",
				IsEditable = false,
				Patterns = new ObservableRangeCollection<IEnginePattern>()
				{
					new VibrationPattern()
					{
						// Every stroke entry lists the same two intervals, 400 and 600, even the
						// one-step entries, so interval count and step count need not match in the
						// seed data.
						Intervals = new()
						{
							400,
							600
						},
						Amplitude = new() { 255 },
						Pattern = new()
						{
							true,
							false
						}
					},
					new VibrationPattern()
					{
						Intervals = new()
						{
							400,
							600
						},
						Amplitude = new() { 255 },
						Pattern = new()
						{
							false,
							true
						}
					},
					new VibrationPattern()
					{
						Intervals = new()
						{
							400,
							600
						},
						Amplitude = new() { 255 },
						Pattern = new()
						{
							true,
							false
						}
					},
					new VibrationPattern()
					{
						Intervals = new()
						{
							400,
							600
						},
						Amplitude = new() { 255 },
						Pattern = new()
						{
							true
						}
					},
					new VibrationPattern()
					{
						Intervals = new()
						{
							400,
							600
						},
						Amplitude = new() { 255 },
						Pattern = new()
						{
							false
						}
					},
					new VibrationPattern()
					{
						Intervals = new()
						{
							400,
							600
						},
						Amplitude = new() { 255 },
						Pattern = new()
						{
							true
						}
					}
				}
			},
			new()
			{
				Name = "belvivik_pattern_name_intensive",
				IsEditable = false,
				Patterns = new ObservableRangeCollection<IEnginePattern>()
				{
					new VibrationPattern()
					{
						// Intensive is the smallest seed: one inner pattern with a single on step,
						// a single 800 interval and amplitude 255.
						Intervals = new()
						{
							800
						},
						Amplitude = new() { 255 },
						Pattern = new()
						{
							true
						}
					}
				}
			},
			new()
			{
				Name = "belvivik_pattern_name_sustained",
				IsEditable = false,
				Patterns = new ObservableRangeCollection<IEnginePattern>()
				{
					new VibrationPattern()
					{
						// The second sustained entry mirrors the first index by index: each step
						// is negated and each interval swapped, 400 for 600 and 600 for 400; for
						// example index 3 is off at 600 in the first and on at 400 in the second.
						// The third entry is one off step at 600.
						Intervals = new()
						{
							400,
							400,
							400,
							600,
							400,
							600
						},
						Amplitude = new() { 255 },
						Pattern = new()
						{
							true,
							true,
							true,
							false,
							true,
							false
						}
					},
					new VibrationPattern()
					{
						Intervals = new()
						{
							600,
							600,
							600,
							400,
							600,
							400
						},
						Amplitude = new() { 255 },
						Pattern = new()
						{
							false,
							false,
							false,
							true,
							false,
							true
						}
					},
					new VibrationPattern()
					{
						Intervals = new()
						{
							600
						},
						Amplitude = new() { 255 },
						Pattern = new()
						{
							false
						}
					}
				}
			},
			new()
			{
				Name = "belvivik_pattern_name_pulsive",
				IsEditable = false,
				Patterns = new ObservableRangeCollection<IEnginePattern>()
				{
					new VibrationPattern()
					{
						// Pulsive's first two entries set PatternIOMode and pair four steps with
						// two intervals, 500 and 300; the second holds the first's halves swapped
						// (on, on, off, off versus off, off, on, on). The third leaves
						// IntervalReadMode unset and is one on step at 500.
						Intervals = new()
						{
							500,
							300
						},
						Amplitude = new() { 255 },
						IntervalReadMode = IntervalReadMode.PatternIOMode,
						Pattern = new()
						{
							true,
							true,
							false,
							false
						}
					},
					new VibrationPattern()
					{
						Intervals = new()
						{
							500,
							300
						},
						Amplitude = new() { 255 },
						IntervalReadMode = IntervalReadMode.PatternIOMode,
						Pattern = new()
						{
							false,
							false,
							true,
							true
						}
					},
					new VibrationPattern()
					{
						Intervals = new()
						{
							500
						},
						Amplitude = new() { 255 },
						Pattern = new()
						{
							true
						}
					}
				}
			},
			new()
			{
				Name = "belvivik_pattern_name_sudden",
				IsEditable = false,
				Patterns = new ObservableRangeCollection<IEnginePattern>()
				{
					new VibrationPattern()
					{
						// Sudden's first two entries use PatternIOMode with ten steps over the two
						// intervals 300 and 500: the first runs in pairs with four on steps in the
						// middle, the second strictly alternates on and off. The third entry gives
						// no Amplitude in its initializer.
						Intervals = new()
						{
							300,
							500
						},
						Amplitude = new() { 255 },
						IntervalReadMode = IntervalReadMode.PatternIOMode,
						Pattern = new()
						{
							true,
							true,
							false,
							false,
							true,
							true,
							true,
							true,
							false,
							false
						}
					},
					new VibrationPattern()
					{
						Intervals = new()
						{
							300,
							500
						},
						Amplitude = new() { 255 },
						IntervalReadMode = IntervalReadMode.PatternIOMode,
						Pattern = new()
						{
							true,
							false,
							true,
							false,
							true,
							false,
							true,
							false,
							true,
							false
						}
					},
					new VibrationPattern()
					{
						Intervals = new()
						{
							300,
							500
						},
						Pattern = new()
						{
							true,
							false
						}
					}
				}
			},
			new()
			{
				Name = "belvivik_pattern_name_heavy",
				IsEditable = false,
				Patterns = new ObservableRangeCollection<IEnginePattern>()
				{
					new VibrationPattern()
					{
						// Heavy is a single entry of 25 intervals and 25 steps, with intervals
						// from 300 to 700; its runs of on steps shrink from five to four, three,
						// two and one, each followed by two off steps.
						Intervals = new()
						{
							700,
							700,
							700,
							700,
							700,
							500,
							500,
							600,
							600,
							600,
							600,
							500,
							500,
							500,
							500,
							500,
							500,
							500,
							400,
							400,
							500,
							500,
							300,
							500,
							500
						},
						Amplitude = new() { 255 },
						Pattern = new()
						{
							true,
							true,
							true,
							true,
							true,
							false,
							false,
							true,
							true,
							true,
							true,
							false,
							false,
							true,
							true,
							true,
							false,
							false,
							true,
							true,
							false,
							false,
							true,
							false,
							false,
						}
					}
				}
			}
		};
	}
}
