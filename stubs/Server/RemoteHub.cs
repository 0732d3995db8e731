// Stand-in for the vendor's remote hub (a server that relays between phones): sessions by pin, a
// device and a controller per session, and the calls of the remote protocol relayed between them.
// Every payload is a JSON string; auth data is {"sessionpin": 123456, "instanceid": "…"}.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace Belvivik.Stubs.Server;

public sealed class RemoteSession
{
    public required int Pin { get; init; }

    public required string InstanceId { get; init; }

    public string? DeviceConnectionId { get; set; }

    public string? ControllerConnectionId { get; set; }

    /// <summary>A controller joined at some point; its pings went unanswered once it vanished.</summary>
    public bool HadController { get; set; }

    public string AuthData => new JsonObject { ["sessionpin"] = Pin, ["instanceid"] = InstanceId }.ToJsonString();
}

/// <summary>All sessions of the hub, kept in memory.</summary>
public sealed class RemoteSessions
{
    private readonly List<RemoteSession> _sessions = new();

    public RemoteSession? ByPin(int pin)
    {
        lock (_sessions) return _sessions.FirstOrDefault(session => session.Pin == pin);
    }

    public RemoteSession? ByConnection(string connectionId)
    {
        lock (_sessions) return _sessions.FirstOrDefault(session => session.DeviceConnectionId == connectionId || session.ControllerConnectionId == connectionId);
    }

    public RemoteSession Create(string deviceConnectionId)
    {
        lock (_sessions)
        {
            int pin;
            do
            {
                pin = Random.Shared.Next(100_000, 1_000_000);
            }
            while (_sessions.Any(session => session.Pin == pin));

            var session = new RemoteSession { Pin = pin, InstanceId = Guid.NewGuid().ToString("N"), DeviceConnectionId = deviceConnectionId };
            _sessions.Add(session);
            return session;
        }
    }

    public void Remove(RemoteSession session)
    {
        lock (_sessions) _sessions.Remove(session);
    }
}

public class RemoteHub(RemoteSessions sessions) : Hub
{
    /// <summary>
    /// Registers the caller as a session's device: the session of the given pin and instance id
    /// when the hub knows it, else a new one with a new pin and instance id.
    /// </summary>
    public async Task<string> RegisterDevice(string authData)
    {
        var (pin, instanceId) = ReadAuth(authData);
        var session = sessions.ByPin(pin) is { } known && known.InstanceId == instanceId ? known : sessions.Create(Context.ConnectionId);
        session.DeviceConnectionId = Context.ConnectionId;
        await Clients.Caller.SendAsync("OnRegistrationSuccess", session.AuthData);
        return session.AuthData;
    }

    /// <summary>Joins the caller as controller of the session with the given pin.</summary>
    public bool ConnectToDevice(string authData)
    {
        if (sessions.ByPin(ReadAuth(authData).Pin) is not { } session)
        {
            return false;
        }

        session.ControllerConnectionId = Context.ConnectionId;
        session.HadController = true;
        return true;
    }

    public Task SendCommand(string command) => ToPartner("OnCommandReceived", command);

    public Task SendDeviceInformation(string deviceInformation) => ToPartner("OnDeviceInformationReceived", deviceInformation);

    public void PingServer()
    {
    }

    /// <summary>
    /// Goes to the partner; while a device still waits for its first controller, the hub answers
    /// for it. A partner that vanished does not answer.
    /// </summary>
    public Task PingPartner(string authData)
    {
        if (sessions.ByConnection(Context.ConnectionId) is { } session && Partner(session) is null && !session.HadController)
        {
            return Clients.Caller.SendAsync("OnPongReceived", authData);
        }

        return ToPartner("OnPingReceived", authData);
    }

    public Task PongPartner(string authData) => ToPartner("OnPongReceived", authData);

    /// <summary>Ends the caller's session and tells the partner.</summary>
    public async Task StopSession(string authData)
    {
        if (sessions.ByConnection(Context.ConnectionId) is { } session)
        {
            await ToPartner("OnSessionStopped", authData);
            sessions.Remove(session);
        }
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        if (sessions.ByConnection(Context.ConnectionId) is { } session)
        {
            if (session.DeviceConnectionId == Context.ConnectionId)
            {
                session.DeviceConnectionId = null;
            }
            else
            {
                session.ControllerConnectionId = null;
            }
        }

        return base.OnDisconnectedAsync(exception);
    }

    private string? Partner(RemoteSession session)
        => session.DeviceConnectionId == Context.ConnectionId ? session.ControllerConnectionId : session.DeviceConnectionId;

    private Task ToPartner(string method, string payload)
        => sessions.ByConnection(Context.ConnectionId) is { } session && Partner(session) is { } partner
            ? Clients.Client(partner).SendAsync(method, payload)
            : Task.CompletedTask;

    private static (int Pin, string InstanceId) ReadAuth(string authData)
    {
        var auth = JsonNode.Parse(authData);
        return ((int?)auth?["sessionpin"] ?? 0, (string?)auth?["instanceid"] ?? string.Empty);
    }
}
