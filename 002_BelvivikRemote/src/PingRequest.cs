/*
 * Sends one ping with the serialized auth data over a SignalR connection, then polls every 500 ms
 * until PongReceived sets the flag or the wait times out. A failed send or a timeout invokes the
 * callback with this request.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;

namespace Belvivik.Remote {
    public class PingRequest {
        private readonly HubConnection _connection;
        private readonly RemoteServiceAuthData _authData;
        private readonly Action<PingRequest> _pingTimeoutCallback;

        /// <summary>
        /// Null while waiting; true after a pong, false once the ping is given up.
        /// </summary>
        private bool? pongReceived;

        public PingRequest(HubConnection connection, RemoteServiceAuthData authData, Action<PingRequest> pingTimeoutCallback) {
            _connection = connection;
            _authData = authData;
            _pingTimeoutCallback = pingTimeoutCallback;
        }

        public void PongReceived() {
            pongReceived = true;
        }

        public async Task Ping() {
            try {
                string serializedData = JsonConvert.SerializeObject(_authData);
                await _connection.SendAsync("PingPartner", serializedData);
            } catch {
                // Setting false here skips the waiting loop after a failed send.
                pongReceived = false;
                _pingTimeoutCallback.Invoke(this);
            }

            if (!pongReceived.HasValue) {
                await Task.Run(async () => {
                    int timeout_ms = 0;
                    while (!pongReceived.HasValue) { //Wait for pong answer
                        await Task.Delay(500);
                        timeout_ms += 500;

                        // Checked after each step, so the callback fires at 10,500 ms on the 21st
                        // step; setting false then ends the loop.
                        if (timeout_ms > 10_000) { //Timeout is 10s
                            _pingTimeoutCallback.Invoke(this);
                            pongReceived = false;
                        }
                    }
                });
            }
        }
    }
}
