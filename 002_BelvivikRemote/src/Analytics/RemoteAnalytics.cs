/*
 * Sends remote-session analytics events through the injected analytics service, and uses remote
 * storage to remember when a session or device use began. Ending a session reports the minutes
 * since the stored start time, then resets that time to DateTime.MinValue, so a start must come
 * before an end for a duration to be sent.
 */
using Belvivik.Storage;
using Belvivik.Utility.Services;

namespace Belvivik.Remote.Analytics
{
    public class RemoteAnalytics : IRemoteAnalytics, IAnalytics
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly Storage.IRemoteStorage _remoteStorage;

        public RemoteAnalytics(IAnalyticsService analyticsService, IEnumerable<IStorage> storages)
        {
            _analyticsService = analyticsService;
            _remoteStorage = storages.GetStorage<Storage.IRemoteStorage>();
        }
        public void LogRemoteRoleSelected(string role)
        {
            _analyticsService.LogEvent("remote_role_selected", new Dictionary<string, object>() { { "role", role } });
        }

        public void LogRemoteSessionStart(string role)
        {
            _remoteStorage.StartedRemoteSession = DateTime.Now;

            _analyticsService.LogEvent("remote_session_start", new Dictionary<string, object>() { { "role", role } });
        }
        public void LogRemoteSessionEnd(string role)
        {
            Dictionary<string, object> data = new() { { "role", role } };
            // DateTime.MinValue means no start is recorded. For example, a start at 10:00 and an
            // end at 10:30 log a duration of 30.0, and a second end call then logs only the role.
            if (_remoteStorage.StartedRemoteSession > DateTime.MinValue)
            {
                data.Add("duration", (DateTime.Now - _remoteStorage.StartedRemoteSession).TotalMinutes);
                _remoteStorage.StartedRemoteSession = DateTime.MinValue;
            }

            _analyticsService.LogEvent("remote_session_end", data);
        }

        public void LogRemoteSessionCodeShareClicked()
        {
            _analyticsService.LogEvent("share_remote_code", null);
        }
        public void LogDeviceUsageTimeInRemoteSession(string deviceName, string role)
        {
            Dictionary<string, object> data = new() { { "device_name", deviceName }, { "role", role } };
            // This class never sets the device start time, only clears it, so usage_duration
            // appears only after other code has stored a start.
            if (_remoteStorage.StartedRemoteSessionWithDevice > DateTime.MinValue)
            {
                data.Add("usage_duration", (DateTime.Now - _remoteStorage.StartedRemoteSessionWithDevice).TotalMinutes);
                _remoteStorage.StartedRemoteSessionWithDevice = DateTime.MinValue;
            }

            _analyticsService?.LogEvent("remote_session_device_usage", data);
        }
    }
}
