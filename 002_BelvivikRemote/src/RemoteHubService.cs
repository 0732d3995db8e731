/*
 * Runs a SignalR hub connection for a remote session in one of two roles, device or controller,
 * chosen by a type argument. StartConnectionAs optionally creates the connection, hooks the
 * reconnect and close handlers, and starts the hub. StartSession then registers a device session
 * or joins one as controller, and starts periodic pings on success. IsConnected, IsReconnecting,
 * ConnectionType and HubInstance are inherited and shared by the start, reconnect and close paths.
 * A close raises OnDisconnected with a reason taken from the exception and network access.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.Networking;
using System.Diagnostics.CodeAnalysis;
using Belvivik.Remote.Abstractions;
using Belvivik.Utility.Services;

namespace Belvivik.Remote {
    public sealed class RemoteHubService : RemoteHubServiceBase, IRemoteHubService {
        #region constants

        /// <summary>
        /// Both intervals are passed to StartPing in milliseconds: 30 s and 15 s.
        /// </summary>
        private const int ServerPingMs = 30_000;
        private const int PartnerPingMs = 15_000;

        #endregion

        #region delegates and events

        /// <summary>
        /// You can tell why the Connection is closed by looking at the DisconnectionReason.
        /// </summary>
        public event EventHandler<DisconnectionReason>? OnDisconnected;

        #endregion

        #region privates

        private readonly ICrashlytics _crashlytics;

        /// <summary>
        /// Marks the connection handlers of the latest StartConnectionAs call.
        /// </summary>
        private object? _latestStart;

        #endregion

        #region Properties

        /// <summary>
        /// Unset until the first StartConnectionAs, which is why StopConnection tests it with a
        /// null-conditional.
        /// </summary>
        private CancellationTokenSource ConnectionCancellation { get; set; }

        #endregion

        #region Constructor

        public RemoteHubService(ICrashlytics crashlytics) {
            _crashlytics = crashlytics;
        }

        #endregion

        /// <summary>Connection to the remote service.</summary>
        /// <typeparam name="T">The role you want to assume in the remote session.</typeparam>
        public async Task<bool> StartConnectionAs<T>([MaybeNullWhen(false)] RemoteServiceAuthData? authData) where T : IRemoteHubService {
            // CreateConnection runs only when auth data is given; otherwise the existing
            // HubInstance is used, and without one the call returns false.
            if (authData != null)
                CreateConnection(authData.SessionPin, authData.InstanceId);

            if (HubInstance == null) return false;

            // Each call adds another set of handlers to the same HubInstance; only the latest
            // start's set runs, so repeated starts on one instance run them once.
            object start = _latestStart = new object();
            HubInstance.Reconnected += (_) => start == _latestStart ? HandleOnReconnected<T>(HubInstance.ConnectionId!) : Task.CompletedTask;
            HubInstance.Reconnecting += (exception) => start == _latestStart ? HandleOnReconnecting<T>(exception) : Task.CompletedTask;
            HubInstance.Closed += (exception) => start == _latestStart ? HandleConnectionClosed<T>(exception) : Task.CompletedTask;

            await HubInstance.StartAsync();
            // A new token source is made on each start, only after StartAsync returns; if
            // StartAsync throws, the exception leaves this method and the previous source stays.
            ConnectionCancellation = new CancellationTokenSource();
            // StartSession throws InvalidOperationException unless T is IRemoteDevice or
            // IRemoteController.
            return await StartSession(typeof(T));
        }

        public Task<bool> TryToReconnect() {
            // Reuses the role stored in ConnectionType; with none set it returns false without
            // trying.
            if (ConnectionType == null) {
                return Task.FromResult(false);
            }
            return TryToReconnect(ConnectionType);
        }

        public Task<bool> TryToReconnect<T>() where T : IRemoteHubService {
            return TryToReconnect(typeof(T));
        }

        /// <summary>
        /// Restarts the existing hub and session without creating a connection or adding handlers.
        /// Any exception, including an unknown role, is reported to crashlytics and becomes false.
        /// </summary>
        public async Task<bool> TryToReconnect(Type connectionType) {
            IsReconnecting = true;

            try {
                if (HubInstance == null) {
                    return false;
                }

                await HubInstance.StartAsync();
                return await StartSession(connectionType);
            } catch (Exception e) {
                _crashlytics.ReportNonFatalException(e);
                return false;
            } finally {
                // Runs on every exit, including the early false, so IsReconnecting is true only
                // during the attempt.
                IsReconnecting = false;
            }
        }

        /// <summary>Stop the connection to the Service and ping the other Partner.</summary>
        public async Task StopConnection() {
            // The comparison with false is needed because the null-conditional yields null when no
            // source exists; an already cancelled source is left alone.
            if (ConnectionCancellation?.IsCancellationRequested == false) {
                try {
                    ConnectionCancellation.Cancel();
                } catch (ObjectDisposedException) {
                    // pass silently, obviously we succeed we the CancellationTokenSource disposed trying to cancel it.
                }
            }

            // The remote session is stopped even when there was nothing to cancel.
            await StopRemoteSession();
        }

        #region pings

        /// <summary>
        /// Reconnects with stored settings only to end that session. The stored role picks the
        /// StartConnectionAs type, and any role other than IRemoteDevice is treated as controller.
        /// </summary>
        public async Task DisconnectFromExpiredSession(Storage.RemoteSessionSettingsModel expiredSessionData) {
            if (expiredSessionData == null || expiredSessionData.SessionRole == null || expiredSessionData.AuthData == null) {
                return;
            }

            bool success;
            if (expiredSessionData.SessionRole == typeof(IRemoteDevice)) {
                success = await StartConnectionAs<IRemoteDevice>(expiredSessionData.AuthData);
            } else {
                success = await StartConnectionAs<IRemoteController>(expiredSessionData.AuthData);
            }

            // If the session did not start, only the hub is stopped. An exception from StartAsync
            // in StartConnectionAs propagates out of this method instead.
            if (success) {
                await StopRemoteSession();
            } else if (HubInstance != null) {
                await HubInstance.StopAsync();
            }
        }

        /// <remarks>On successfull connection this method also send <see cref="PingRequest"/> to the user repeatedly.</remarks>
        private async Task<bool> StartSession(Type connectionType) {
            // The role type decides between registering as device and joining as controller. The
            // result is kept in IsConnected before it is returned.
            if (connectionType == typeof(IRemoteDevice)) {
                IsConnected = await RegisterRemoteDeviceSession();
            } else if (connectionType == typeof(IRemoteController)) {
                IsConnected = await ConnectToRemoteDeviceSession();
            } else {
                throw new InvalidOperationException("The connectionType was not of an expected type/value.");
            }

            // Pings start only after a successful session. HandleOnReconnected calls this method
            // again after each automatic reconnect.
            if (IsConnected) {
                StartPing(ServerPingMs, PartnerPingMs);
            }

            return IsConnected;
        }

        #endregion

        #region Overrides

        protected override async Task HandleConnectionClosed<T>(Exception? exception) {
            IsConnected = false;

            // A null exception counts as a user disconnect. Otherwise the reason is NoInternet
            // when Connectivity reports anything but Internet access, else ServerNotResponding;
            // the event fires before the base handler runs.
            if (exception == null) {
                OnDisconnected?.Invoke(this, DisconnectionReason.UserDisconneted);
            } else if (Connectivity.NetworkAccess != NetworkAccess.Internet) {
                OnDisconnected?.Invoke(this, DisconnectionReason.NoInternet);
            } else {
                OnDisconnected?.Invoke(this, DisconnectionReason.ServerNotResponding);
            }

            await base.HandleConnectionClosed<T>(exception);
        }

        protected override Task HandleOnReconnecting<T>(Exception? exception) {
            // IsConnected stays false while the client retries, until HandleOnReconnected restarts
            // the session.
            IsConnected = false;
            return base.HandleOnReconnecting<T>(exception);
        }

        protected override async Task HandleOnReconnected<T>(string connectionId) {
            // The session is registered again for the role T bound when StartConnectionAs hooked
            // this handler, before the base handler runs.
            await StartSession(typeof(T));
            await base.HandleOnReconnected<T>(connectionId);
        }

        #endregion
    }
}
