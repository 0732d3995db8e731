/*
 * Logs a power switch event and tracks how long each vibration session lasts. The session start
 * time is kept in the vibration storage, so it is shared with anything else that reads that
 * storage. DateTime.MinValue marks that no session is open.
 */
using System;
using System.Collections.Generic;
using Belvivik.Storage;
using Belvivik.Utility.Services;
using Belvivik.Vibration.Storage;

namespace Belvivik.Vibration.Analytics
{
    public class VibrationAnalytics : IVibrationAnalytics, IAnalytics
    {
        private readonly IAnalyticsService _analytics;
        private readonly IVibrationStorage _settings;

        public VibrationAnalytics(IAnalyticsService analytics, IEnumerable<IStorage> storages)
        {
            _analytics = analytics;
            _settings = storages.GetStorage<IVibrationStorage>();
        }

        public void LogPowerSwitchChangedEvent(bool switched_on, string deviceName)
        {
            var data = new Dictionary<string, object>{
                {"state", switched_on ? "Start" : "Stop"},
                {"device_name", deviceName},
                {"timer_enabled", _settings.IsTimerEnabled ? "Yes" : "No"}
            };

            // Adds the timer length only when the timer is enabled, so consumers must treat
            // timer_minutes as an optional field.
            if (_settings.IsTimerEnabled)
            {
                data.Add("timer_minutes", _settings.TimerTimeToElapse);
            }

            if (switched_on)
            {
                // Turning on again while already on overwrites the start, so the session is
                // measured from the last switch-on.
                _settings.StartedVibrator = DateTime.Now;
            }
            else
            {
                // If there was no recorded start, no duration is added; a second stop in a row
                // therefore logs no duration. For example, stopping 90 seconds after the start
                // logs 1.5.
                if (_settings.StartedVibrator != DateTime.MinValue)
                {
                    data.Add("vibration_session_duration", (DateTime.Now - _settings.StartedVibrator).TotalMinutes);
                    // Resets the start to the sentinel so the same session cannot be counted
                    // twice.
                    _settings.StartedVibrator = DateTime.MinValue;
                }
            }

            _analytics.LogEvent("power_switch", data);
        }
    }
}
