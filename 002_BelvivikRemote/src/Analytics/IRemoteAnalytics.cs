using Belvivik.Utility.Services;

namespace Belvivik.Remote.Analytics
{
    /// <summary>
    /// Analytics of remote sessions: the chosen role, session and device-usage durations.
    /// </summary>
    public interface IRemoteAnalytics : IAnalytics
    {
        void LogRemoteRoleSelected(string role);

        void LogRemoteSessionStart(string role);

        void LogRemoteSessionEnd(string role);

        void LogRemoteSessionCodeShareClicked();

        void LogDeviceUsageTimeInRemoteSession(string deviceName, string role);
    }
}
