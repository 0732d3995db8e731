using Belvivik.Remote.Commands;
using Belvivik.Remote.EventArgs;

namespace Belvivik.Remote.Abstractions {
    /// <summary>
    /// A phone's connection to the remote hub, in the role of the controlled device
    /// (<see cref="IRemoteDevice"/>) or of its controller (<see cref="IRemoteController"/>).
    /// </summary>
    public interface IRemoteHubService {
        event EventHandler<DisconnectionReason>? OnDisconnected;

        /// <summary>
        /// The device's session is registered; carries its pin and instance id.
        /// </summary>
        event EventHandler<RegistrationSuccessEventArgs>? RegistrationSuccess;

        event EventHandler<CommandEventArgs>? CommandReceived;

        event EventHandler<RemoteDeviceInformation>? DeviceInformationReceived;

        /// <summary>
        /// The partner stopped the session.
        /// </summary>
        event EventHandler? SessionStopped;

        bool IsConnected { get; }

        RemoteServiceAuthData AuthData { get; }

        Task<bool> StartConnectionAs<T>(RemoteServiceAuthData? authData) where T : IRemoteHubService;

        Task<bool> TryToReconnect();

        Task StopConnection();

        Task DisconnectFromExpiredSession(Storage.RemoteSessionSettingsModel expiredSessionData);

        Task SendCommand(VibratorCommand command);

        Task SendDeviceInformation(RemoteDeviceInformation deviceInformation);
    }

    /// <summary>
    /// The role of the phone whose vibrator is controlled.
    /// </summary>
    public interface IRemoteDevice : IRemoteHubService {
    }

    /// <summary>
    /// The role of the phone that controls its partner's vibrator.
    /// </summary>
    public interface IRemoteController : IRemoteHubService {
    }
}
