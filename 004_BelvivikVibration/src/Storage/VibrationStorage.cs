/*
 * Persists vibration settings through MAUI Preferences: the timer flag, timer length and user
 * patterns under the vibratosettings shared name, and the vibrator start time under the base
 * class's BackupExcludedSharedPrefPath. User patterns are stored as JSON; a read that fails as the
 * current format is retried as the deprecated format, converted and written back.
 * MigrateLatestChanges runs each migration whose version threshold the previous app version is
 * below.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Belvivik.Storage;
using Belvivik.Vibration.Core;
using Belvivik.Vibration.Patterns;

namespace Belvivik.Vibration.Storage
{
    public class VibrationStorage : StorageBase, IVibrationStorage
    {
        private readonly IAppStorage _appStorage;

        public VibrationStorage(IAppStorage appStorage)
        {
            _appStorage = appStorage;
        }

        public bool IsTimerEnabled
        {
            // Reads true only when app storage reports full access and the stored flag is true;
            // the setter stores without that check, so a saved true can still read false.
            get => _appStorage.HasFullAccess && Preferences.Get(nameof(IsTimerEnabled), default(bool), "vibratosettings");
            set => Preferences.Set(nameof(IsTimerEnabled), value, "vibratosettings");
        }

        public int TimerTimeToElapse
        {
            // Returns 5 until a value is stored; VibratorService reads it as minutes.
            get => Preferences.Get(nameof(TimerTimeToElapse), 5, "vibratosettings");
            set => Preferences.Set(nameof(TimerTimeToElapse), value, "vibratosettings");
        }

        public DateTime StartedVibrator
        {
            // DateTime.MinValue means no start time was ever stored.
            get => Preferences.Get(nameof(StartedVibrator), DateTime.MinValue, BackupExcludedSharedPrefPath);
            set => Preferences.Set(nameof(StartedVibrator), value, BackupExcludedSharedPrefPath);
        }

        public List<BelvivikPattern> UserMadeVibrationPatterns
        {
            get
            {
                try
                {
                    // With nothing stored, the default empty JSON array gives an empty list.
                    return JsonConvert.DeserializeObject<List<BelvivikPattern>>(Preferences.Get(nameof(UserMadeVibrationPatterns), "[]", "vibratosettings"));
                }
                catch (JsonSerializationException)
                {
                    // Only JsonSerializationException leads here; the same stored text is read as
                    // deprecated patterns, converted, and saved in the new format so later reads
                    // succeed on the first attempt.
                    var updatedUserPatterns = UpdateOldVibrationPatterns(JsonConvert.DeserializeObject<List<Patterns.DeprecatedPatterns.VibrationPattern>>(Preferences.Get(nameof(UserMadeVibrationPatterns), "[]", "vibratosettings")));
                    Preferences.Set(nameof(UserMadeVibrationPatterns), JsonConvert.SerializeObject(updatedUserPatterns), "vibratosettings");
                    return updatedUserPatterns.ToList();
                }
            }

            set => Preferences.Set(nameof(UserMadeVibrationPatterns), JsonConvert.SerializeObject(value), "vibratosettings");
        }

        public override void MigrateLatestChanges(Version previousAppVersion)
        {
            // The checks are independent: a previous version of 3.0.10 runs both migrations, 3.5.0
            // runs only Migration2, and 4.0.0 runs none.
            if (previousAppVersion < new Version(3, 0, 24))
            {
                Migration1();
            }

            //  4.0.0 changes to pattern base
            if (previousAppVersion < new Version(4, 0, 0))
            {
                Migration2();
            }
        }

        private void Migration1()
        {
            // Reading through the property means old-format data is already converted before this
            // loop.
            var patterns = UserMadeVibrationPatterns;

            if (patterns.Count > 0)
            {
                foreach (var userPattern in patterns)
                {
                    foreach (var pattern in userPattern.Patterns)
                    {
                        // Takes the first amplitude, or 0 for a pattern without amplitudes; the
                        // next lines read indices 0 and 1, so each pattern needs at least two
                        // intervals.
                        var amplitude = (pattern as IAmplitudePattern)?.Amplitude[0] ?? 0;
                        // Both durations are clamped to 300..1000: 1500 becomes 1000, 120 becomes
                        // 300, and 500 stays.
                        var interval = pattern.Intervals[0] > 1000 ? 1000 : pattern.Intervals[0] < 300 ? 300 : pattern.Intervals[0];
                        var pause = pattern.Intervals[1] > 1000 ? 1000 : pattern.Intervals[1] < 300 ? 300 : pattern.Intervals[1];

                        // The pattern is rebuilt with one interval and one amplitude per step, so
                        // the old lists are cleared first.
                        pattern.IntervalReadMode = IntervalReadMode.SequentialMode;
                        pattern.Intervals.Clear();
                        (pattern as IAmplitudePattern)?.Amplitude.Clear();

                        if (pattern is VibrationPattern vibrationPattern)
                        {
                            for (var i = 0; i < vibrationPattern.Pattern.Count; i++)
                            {
                                var value = vibrationPattern.Pattern[i];
                                // An on step with stored amplitude 0 gets 255, an off step with
                                // amplitude 128 gets 0, and other steps keep the stored amplitude.
                                vibrationPattern.Amplitude.Add(value && amplitude == 0 ? 255 : !value && amplitude > 0 ? 0 : amplitude);
                                vibrationPattern.Intervals.Add(value ? interval : pause);
                            }
                        }
                        else if (pattern is RotationPattern rotationPattern)
                        {
                            for (var i = 0; i < rotationPattern.Pattern.Count; i++)
                            {
                                var value = rotationPattern.Pattern[i];
                                rotationPattern.Amplitude.Add(value != RotatorDirection.None && amplitude == 0 ? 255 : value == RotatorDirection.None && amplitude > 0 ? 0 : amplitude);
                                rotationPattern.Intervals.Add(value != RotatorDirection.None ? interval : pause);
                            }
                        }
                    }
                }

                // Written back only when patterns exist, so an empty store is left untouched.
                UserMadeVibrationPatterns = patterns;
            }
        }

        private void Migration2()
        {
            // Update or Set default Timer time
            try
            {
                // A failing read resets the timer length to the default 5.
                _ = TimerTimeToElapse;
            }
            catch
            {
                TimerTimeToElapse = 5;
            }

            // Set corrected DateTime
            foreach (var property in GetType().GetProperties().Where(prop => prop.PropertyType == typeof(DateTime) && prop.CanWrite))
            {
                var propValue = Preferences.Get(property.Name, string.Empty);
                // Values that parse as a long are left alone; others are parsed as invariant dates
                // taken as local time, and a failed parse stores DateTime.MinValue.
                if (!long.TryParse(propValue, out _))
                {
                    _ = DateTime.TryParse(propValue, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal, out var parsedValue);
                    property.SetValue(this, parsedValue);
                }
            }
        }

        /// <summary>
        /// Lazily maps each deprecated pattern to a new pattern holding one VibrationPattern whose
        /// intervals are the old vibration and pause lengths.
        /// </summary>
        private IEnumerable<BelvivikPattern> UpdateOldVibrationPatterns(IEnumerable<Patterns.DeprecatedPatterns.VibrationPattern> oldVibrationPatterns)
        {
            foreach (var pattern in oldVibrationPatterns)
            {
                yield return new BelvivikPattern
                {
                    Name = pattern.Name,
                    IsEditable = pattern.IsEditable,
                    Patterns = new MvvmHelpers.ObservableRangeCollection<IEnginePattern>
                    {
                        new Patterns.VibrationPattern
                        {
                            Intervals = new List<int> { pattern.VibrationIntervale, pattern.PauseIntervale },
                            Pattern = pattern.Pattern.ToList(),
                            VirtualOrderIndex = 1
                        }
                    },
                    DeviceInfo = new Devices.DeviceInfo("Mobile Device", 1, 0, 0)
                };
            }
        }
    }
}
