using Belvivik.Storage;

namespace Belvivik.Remote.Storage {
    /// <summary>
    /// Persisted remote session data: start times for analytics and the last session's settings.
    /// </summary>
    public interface IRemoteStorage : IStorage {
        DateTime StartedRemoteSession { get; set; }

        DateTime StartedRemoteSessionWithDevice { get; set; }

        RemoteSessionSettingsModel? RemoteSessionSettings { get; set; }
    }
}
