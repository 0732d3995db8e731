using System.Reflection;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Belvivik.Remote.Attributes;
using Belvivik.Remote.Commands;
using Belvivik.Remote.EventArgs;
using Belvivik.Utility.Extensions;

namespace Belvivik.Remote.Abstractions {
    /// <summary>
    /// The SignalR side of a remote session: the hub connection (with automatic reconnect), the
    /// session's auth data, the calls to the hub and the [OnActionMethod] handlers of its events.
    /// Every payload is a JSON string.
    /// </summary>
    public abstract class RemoteHubServiceBase {
        #region constants

        private const string HubUrlVariable = "BELVIVIK_REMOTE_HUB_URL";
        private const string DefaultHubUrl = "https://api.vendor.example/remotehub";

        /// <summary>
        /// Waits between automatic reconnect attempts; the connection closes after the last one.
        /// </summary>
        private static readonly TimeSpan[] ReconnectDelays = [TimeSpan.Zero, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5)];

        /// <summary>
        /// Commands carry patterns as interfaces, so their concrete types travel with them; a
        /// received type name binds only to a command value type.
        /// </summary>
        private static readonly JsonSerializerSettings CommandSerializerSettings = new() { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new CommandSerializationBinder() };

        #endregion

        #region delegates and events

        public event EventHandler<RegistrationSuccessEventArgs>? RegistrationSuccess;
        public event EventHandler<CommandEventArgs>? CommandReceived;
        public event EventHandler<RemoteDeviceInformation>? DeviceInformationReceived;
        public event EventHandler? SessionStopped;

        #endregion

        #region privates

        private CancellationTokenSource? _pingCancellation;

        #endregion

        #region Properties

        public bool IsConnected { get; protected set; }

        public bool IsReconnecting { get; protected set; }

        public RemoteServiceAuthData AuthData { get; private set; } = new();

        /// <summary>
        /// The role of the running session: typeof(IRemoteDevice) or typeof(IRemoteController).
        /// </summary>
        public Type? ConnectionType { get; private set; }

        protected HubConnection? HubInstance { get; private set; }

        protected PingRequest? PingRequest { get; private set; }

        #endregion

        #region Constructor

        protected RemoteHubServiceBase() {
            HubInstance = BuildConnection();
        }

        #endregion

        #region connection

        /// <summary>
        /// Replaces the hub connection with a new one for the given session.
        /// </summary>
        protected void CreateConnection(int sessionPin, string instanceId) {
            AuthData = new RemoteServiceAuthData { SessionPin = sessionPin, InstanceId = instanceId };
            HubInstance?.DisposeAsync().AsTask().Forget();
            HubInstance = BuildConnection();
        }

        /// <summary>
        /// Registers the device's session: the hub answers with its pin and instance id, new ones
        /// when the hub does not know the session.
        /// </summary>
        protected async Task<bool> RegisterRemoteDeviceSession() {
            string authData = await HubInstance!.InvokeAsync<string>("RegisterDevice", JsonConvert.SerializeObject(AuthData));
            AuthData = JsonConvert.DeserializeObject<RemoteServiceAuthData>(authData)!;
            ConnectionType = typeof(IRemoteDevice);
            return true;
        }

        /// <summary>
        /// Joins the device session with the pin in the auth data.
        /// </summary>
        protected async Task<bool> ConnectToRemoteDeviceSession() {
            bool connected = await HubInstance!.InvokeAsync<bool>("ConnectToDevice", JsonConvert.SerializeObject(AuthData));
            if (connected) {
                ConnectionType = typeof(IRemoteController);
            }

            return connected;
        }

        /// <summary>
        /// Tells the partner that the session ends, closes the connection and forgets the session.
        /// </summary>
        protected async Task StopRemoteSession() {
            StopPing();

            if (HubInstance?.State == HubConnectionState.Connected) {
                try {
                    await HubInstance.InvokeAsync("StopSession", JsonConvert.SerializeObject(AuthData));
                } catch (Exception) {
                    // The connection is closed below in any case.
                }
            }

            if (HubInstance != null) {
                await HubInstance.StopAsync();
            }

            IsConnected = false;
            ConnectionType = null;
            AuthData = new RemoteServiceAuthData();
        }

        public Task SendCommand(VibratorCommand command)
            => HubInstance!.SendAsync("SendCommand", JsonConvert.SerializeObject(command, CommandSerializerSettings));

        public Task SendDeviceInformation(RemoteDeviceInformation deviceInformation)
            => HubInstance!.SendAsync("SendDeviceInformation", JsonConvert.SerializeObject(deviceInformation));

        #endregion

        #region pings

        /// <summary>
        /// Pings the server and the partner, each at its own interval, until the session stops.
        /// </summary>
        protected void StartPing(int serverPingMs, int partnerPingMs) {
            StopPing();
            var pingCancellation = _pingCancellation = new CancellationTokenSource();
            RepeatUntilCancelled(serverPingMs, PingServer, pingCancellation.Token).Forget();
            RepeatUntilCancelled(partnerPingMs, PingPartner, pingCancellation.Token).Forget();
        }

        public Task PingServer() => HubInstance!.InvokeAsync("PingServer");

        /// <summary>
        /// Completes when the partner answers, or when the ping times out and stops the session.
        /// </summary>
        public Task PingPartner() {
            PingRequest = new PingRequest(HubInstance!, AuthData, OnPartnerPingTimeout);
            return PingRequest.Ping();
        }

        private void OnPartnerPingTimeout(PingRequest pingRequest) {
            // A request left over from an ended session does not stop the next one.
            if (pingRequest == PingRequest) {
                StopRemoteSession().Forget();
            }
        }

        private void StopPing() {
            _pingCancellation?.Cancel();
            _pingCancellation = null;
            PingRequest = null;
        }

        private static async Task RepeatUntilCancelled(int intervalMs, Func<Task> ping, CancellationToken cancellationToken) {
            while (!cancellationToken.IsCancellationRequested) {
                try {
                    await Task.Delay(intervalMs, cancellationToken);
                    await ping();
                } catch (OperationCanceledException) {
                    return;
                } catch (Exception) {
                    // A failed ping is told by the connection's own Reconnecting and Closed events.
                }
            }
        }

        #endregion

        #region hub events

        [OnActionMethod]
        private void OnRegistrationSuccess(string authData) {
            AuthData = JsonConvert.DeserializeObject<RemoteServiceAuthData>(authData)!;
            RegistrationSuccess?.Invoke(this, new RegistrationSuccessEventArgs(AuthData));
        }

        [OnActionMethod]
        private void OnCommandReceived(string command) {
            CommandReceived?.Invoke(this, new CommandEventArgs(JsonConvert.DeserializeObject<VibratorCommand>(command, CommandSerializerSettings)));
        }

        [OnActionMethod]
        private void OnDeviceInformationReceived(string deviceInformation) {
            DeviceInformationReceived?.Invoke(this, JsonConvert.DeserializeObject<RemoteDeviceInformation>(deviceInformation)!);
        }

        [OnActionMethod]
        private void OnPingReceived(string authData) {
            HubInstance?.SendAsync("PongPartner", JsonConvert.SerializeObject(AuthData)).Forget();
        }

        [OnActionMethod]
        private void OnPongReceived(string authData) {
            PingRequest?.PongReceived();
        }

        /// <summary>
        /// The partner ended the session: no more pings, and the connection closes.
        /// </summary>
        [OnActionMethod]
        private void OnSessionStopped(string authData) {
            StopPing();
            IsConnected = false;
            ConnectionType = null;
            SessionStopped?.Invoke(this, System.EventArgs.Empty);
            HubInstance?.StopAsync().Forget();
        }

        #endregion

        #region connection handlers

        protected virtual Task HandleConnectionClosed<T>(Exception? exception) where T : IRemoteHubService {
            StopPing();
            return Task.CompletedTask;
        }

        protected virtual Task HandleOnReconnecting<T>(Exception? exception) where T : IRemoteHubService {
            StopPing();
            return Task.CompletedTask;
        }

        protected virtual Task HandleOnReconnected<T>(string connectionId) where T : IRemoteHubService {
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// A connection to BELVIVIK_REMOTE_HUB_URL, else the vendor's hub, with every
        /// [OnActionMethod] method bound to the hub event of its name.
        /// </summary>
        private HubConnection BuildConnection() {
            var connection = new HubConnectionBuilder()
                .WithUrl(Environment.GetEnvironmentVariable(HubUrlVariable) ?? DefaultHubUrl)
                .WithAutomaticReconnect(ReconnectDelays)
                .Build();

            foreach (var method in typeof(RemoteHubServiceBase).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                         .Where(method => method.GetCustomAttributes<OnActionMethodAttribute>().Any())) {
                connection.On<string>(method.Name, payload => method.Invoke(this, [payload]));
            }

            return connection;
        }
    }
}
