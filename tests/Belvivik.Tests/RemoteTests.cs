using Belvivik.Ble;
using Belvivik.Remote;
using Belvivik.Remote.Abstractions;
using Belvivik.Remote.Analytics;
using Belvivik.Remote.Commands;
using Belvivik.Remote.Extensions;
using Belvivik.Remote.Storage;
using Belvivik.Storage;
using Belvivik.Utility.Services;
using Belvivik.Vibration;
using Belvivik.Vibration.Core;
using Belvivik.Vibration.Devices;
using Belvivik.Vibration.Motors;
using Belvivik.Vibration.Patterns;
using Belvivik.Vibration.Patterns.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.Networking;
using Newtonsoft.Json;

namespace Belvivik.Tests;

public class RemoteTests
{
    /// <summary>
    /// The app's hub service in the device role, and a second one, built with the app's
    /// ICrashlytics, in the controller role; both on the stand-in hub.
    /// </summary>
    private sealed record Pair(TestHost Host, WebApplication Server, IRemoteHubService Device, RemoteHubService Controller, List<string> Log) : IAsyncDisposable
    {
        /// <summary>
        /// Only the server is disposed here; the services are not stopped.
        /// </summary>
        public async ValueTask DisposeAsync() => await Server.DisposeAsync();
    }

    private static async Task<(TestHost Host, WebApplication Server, IRemoteHubService Device, List<string> Log)> StartDevice()
    {
        var host = TestHost.Start();
        var server = await RestServiceTests.StartServer();
        var device = host.Get<IRemoteHubService>();
        var log = new List<string>();
        device.OnDisconnected += (_, reason) => { lock (log) log.Add("device " + reason); };
        device.SessionStopped += (_, _) => { lock (log) log.Add("device stopped"); };
        // With no auth data the device registers a new session, whose pin and instance id then
        // fill device.AuthData.
        Assert.True(await device.StartConnectionAs<IRemoteDevice>(null));
        return (host, server, device, log);
    }

    private static async Task<Pair> StartPair()
    {
        var (host, server, device, log) = await StartDevice();
        // Built directly rather than taken from the host, so it is a second service beside the
        // host's singleton.
        var controller = new RemoteHubService(host.Get<ICrashlytics>());
        controller.OnDisconnected += (_, reason) => { lock (log) log.Add("controller " + reason); };
        controller.SessionStopped += (_, _) => { lock (log) log.Add("controller stopped"); };
        // Only the pin is given, because the hub looks up a controller's session by pin alone.
        Assert.True(await controller.StartConnectionAs<IRemoteController>(new RemoteServiceAuthData { SessionPin = device.AuthData.SessionPin }));
        return new Pair(host, server, device, controller, log);
    }

    /// <summary>
    /// A controller that joins the device's session and vanishes without stopping it, so the
    /// device's partner pings go unanswered.
    /// </summary>
    private static async Task JoinAndVanish(IRemoteHubService device)
    {
        // A raw SignalR connection to the same hub, outside the app's services.
        await using var vanishing = new HubConnectionBuilder().WithUrl(Environment.GetEnvironmentVariable("BELVIVIK_REMOTE_HUB_URL")!).Build();
        await vanishing.StartAsync();
        // Joining marks the session as having had a controller and takes over its controller slot
        // from the pair's controller.
        Assert.True(await vanishing.InvokeAsync<bool>("ConnectToDevice", JsonConvert.SerializeObject(device.AuthData)));
        // Stopping clears the controller slot. Since the session has had a controller, the hub no
        // longer answers the device's pings for it, so they go unanswered.
        await vanishing.StopAsync();
    }

    private static bool Logged(List<string> log, string entry)
    {
        lock (log) return log.Contains(entry);
    }

    [Fact]
    public void R1_ConfigureRemote_RegistersStorageAnalyticsAndHub()
    {
        var host = TestHost.Start();

        Assert.IsType<RemoteHubService>(host.Get<IRemoteHubService>());
        // Two lookups give the same object, so the service is a singleton.
        Assert.Same(host.Get<IRemoteHubService>(), host.Get<IRemoteHubService>());
        Assert.IsType<RemoteStorage>(host.Get<IEnumerable<IStorage>>().GetStorage<IRemoteStorage>());
        Assert.IsType<RemoteAnalytics>(host.Get<IEnumerable<IAnalytics>>().GetAnalytics<IRemoteAnalytics>());
    }

    [Fact]
    public async Task R2_DeviceRole_RegistersASessionWithPinAndInstanceId()
    {
        var host = TestHost.Start();
        await using var server = await RestServiceTests.StartServer();
        var device = host.Get<IRemoteHubService>();
        RemoteServiceAuthData? registered = null;
        device.RegistrationSuccess += (_, e) => registered = e.AuthData;

        Assert.True(await device.StartConnectionAs<IRemoteDevice>(null));

        await TestHost.WaitUntil(() => registered != null);
        // The hub draws pins from 100000 up to 999999.
        Assert.InRange(registered!.SessionPin, 100_000, 999_999);
        Assert.False(string.IsNullOrEmpty(registered.InstanceId));
        Assert.Equal((registered.SessionPin, registered.InstanceId), (device.AuthData.SessionPin, device.AuthData.InstanceId));
        Assert.True(device.IsConnected);
        await device.StopConnection();
    }

    [Fact]
    public async Task R3_ControllerRole_CommandsRegulateTheDevicesVibrator()
    {
        await using var pair = await StartPair();
        var vibrator = pair.Host.Get<IVibratorService>();
        var received = new List<VibratorCommand>();
        // Each received command is recorded and then applied to the host's vibrator, as the device
        // side would do.
        pair.Device.CommandReceived += (_, e) => { lock (received) received.Add(e.Command); vibrator.RegulateVibratorByRemoteCommand(e.Command); };
        var stroke = new BelvivikPatternSeedData().First(pattern => pattern.Name == "belvivik_pattern_name_stroke");

        // A value of a type that no command holds is not made on the device.
        await pair.Controller.SendCommand(new VibratorCommand(ChangedElementType.Grid, 0, new Dictionary<string, string> { ["key"] = "value" }));
        // The stroke pattern from the seed data becomes the device's pattern; the next command
        // starts it, and false later stops it.
        await pair.Controller.SendCommand(new VibratorCommand(stroke.Patterns.ToList()));
        await pair.Controller.SendCommand(new VibratorCommand(true));
        // Two vibration calls show that the pattern ran on the phone.
        await TestHost.WaitUntil(() => TestHost.Vibrator.Calls.Count(call => call.Kind == "vibrate") >= 2);
        await pair.Controller.SendCommand(new VibratorCommand(false));
        await TestHost.WaitUntil(() => !vibrator.Device!.IsVibratorRunning);

        Assert.Equal(500, TestHost.Vibrator.Calls.First().Milliseconds);
        lock (received) Assert.DoesNotContain(received, command => command.Value is Dictionary<string, string>);
        var stranger = new RemoteHubService(pair.Host.Get<ICrashlytics>());
        // The pin is 100000 or 100001, whichever differs from the device's. It belongs to no
        // session, so joining as controller fails.
        Assert.False(await stranger.StartConnectionAs<IRemoteController>(new RemoteServiceAuthData { SessionPin = pair.Device.AuthData.SessionPin == 100_000 ? 100_001 : 100_000 }));
        await pair.Controller.StopConnection();
    }

    [Fact]
    public async Task R3_CommandShapes_RegulateTheMotorTheyName()
    {
        var host = TestHost.Start();
        var vibrator = host.Get<IVibratorService>();
        var motor = vibrator.Device!.Motors.Single();

        // Motor 0 gets two on steps of 300 ms each.
        vibrator.RegulateVibratorByRemoteCommand(new VibratorCommand(ChangedElementType.Grid, 0, new VibrationPattern { Pattern = [true, true], Intervals = [300, 300], Amplitude = [255] }));
        // The slider value sets interval 1 to 700 ms.
        vibrator.RegulateVibratorByRemoteCommand(new VibratorCommand(ChangedElementType.Slider, 0, new MotorCommand(700, 1)));
        vibrator.RegulateVibratorByRemoteCommand(new VibratorCommand(ChangedElementType.Slider | ChangedElementType.Amplitude, 0, new MotorCommand(40, 0)));
        // The grid value false switches step 1 off.
        vibrator.RegulateVibratorByRemoteCommand(new VibratorCommand(ChangedElementType.Grid, 0, new MotorCommand(false, 1)));
        // Motor 5 does not exist beside the phone's single motor. This command and the next, which
        // has no motor index and a plain string, must pass without error and change nothing the
        // assertions see.
        vibrator.RegulateVibratorByRemoteCommand(new VibratorCommand(ChangedElementType.Slider, 5, new MotorCommand(700, 0)));
        vibrator.RegulateVibratorByRemoteCommand(new VibratorCommand(ChangedElementType.Grid, null, "nothing"));
        vibrator.Device.Start();
        await TestHost.WaitUntil(() => TestHost.Vibrator.Calls.Count(call => call.Kind == "vibrate") >= 2);
        vibrator.Device.Stop();

        // Step 0 (on, 300 ms) then step 1 switched off by the grid value, so the second vibration
        // comes after 300 + 700 ms; amplitude control is off on this phone, so 40 is not heard.
        Assert.Equal(new long[] { 400, 400 }, TestHost.Vibrator.Calls.Where(call => call.Kind == "vibrate").Take(2).Select(call => call.Milliseconds));
        // On a null service the call throws ArgumentNullException rather than
        // NullReferenceException, so it is an extension method that checks its target.
        Assert.Throws<ArgumentNullException>(() => ((IVibratorService)null!).RegulateVibratorByRemoteCommand(new VibratorCommand(true)));
        // The commands leave the motor a vibration motor.
        Assert.Equal(MotorType.VibrationMotor, motor.MotorType);
    }

    [Fact]
    public async Task R3_ControllerRole_ExtraMotorsFollowThePartnersLastMotor()
    {
        var host = TestHost.Start();
        var bluetooth = host.Get<IBluetoothService>();
        await bluetooth.StartService();
        var duo = Plugin.BLE.StandInRadio.Advertise("Duo");
        await bluetooth.ScanForDevices();
        await TestHost.WaitUntil(() => bluetooth.KnownBluetoothDevices.Any());
        await bluetooth.ConnectToDevice(bluetooth.KnownBluetoothDevices.Single());
        var vibrator = host.Get<IVibratorService>();
        // The Duo gives two BLE motors, both at amplitude 255 from the pattern set next.
        var motors = vibrator.Device!.Motors.Cast<BleVibrationMotor>().ToList();
        vibrator.Device.SetPattern(new[] { new VibrationPattern { Pattern = [true], Intervals = [300], Amplitude = [255] } });

        // Only motors past the partner's count follow the partner's last motor. With one partner
        // motor, 77 for motor 0 lands on motor 1 while motor 0 keeps 255. With two partner motors
        // the Duo has no motor past them, so 11 changes nothing.
        vibrator.RegulateControllerVibratorByRemoteCommand(new VibratorCommand(ChangedElementType.Slider | ChangedElementType.Amplitude, 0, new MotorCommand(77, 0)), partnerMotorCount: 1);
        vibrator.RegulateControllerVibratorByRemoteCommand(new VibratorCommand(ChangedElementType.Slider | ChangedElementType.Amplitude, 0, new MotorCommand(11, 0)), partnerMotorCount: 2);
        // The start command does not start the vibrator, and nothing is written to the toy.
        vibrator.RegulateControllerVibratorByRemoteCommand(new VibratorCommand(true), partnerMotorCount: 1);

        Assert.Equal((255, 77), (motors[0].CurrentAmplitudeValue, motors[1].CurrentAmplitudeValue));
        Assert.False(vibrator.Device.IsVibratorRunning);
        Assert.Empty(duo.Commands);
    }

    [Fact]
    public void R3_Commands_SurviveTheJsonRoundTrip()
    {
        // TypeNameHandling.Auto writes a type name where the runtime type differs from the
        // declared one, so the pattern list and the MotorCommand value come back as their own
        // types.
        var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        var patterns = new List<IEnginePattern> { new RotationPattern(2) { Pattern = [RotatorDirection.Clockwise, RotatorDirection.None] } };

        var listCommand = JsonConvert.DeserializeObject<VibratorCommand>(JsonConvert.SerializeObject(new VibratorCommand(patterns), settings), settings);
        var motorCommand = JsonConvert.DeserializeObject<VibratorCommand>(JsonConvert.SerializeObject(new VibratorCommand(ChangedElementType.Grid, 1, new MotorCommand(true, 3)), settings), settings);

        // A command compares equal to the element type it changes, and the list constructor makes
        // it a Pattern command.
        Assert.True(listCommand == ChangedElementType.Pattern);
        var rotation = Assert.IsType<RotationPattern>(Assert.Single(Assert.IsAssignableFrom<IList<IEnginePattern>>(listCommand.Value)));
        Assert.Equal(RotatorDirection.Clockwise, rotation.Pattern[0]);
        Assert.Equal((ChangedElementType.Grid, 1), (motorCommand.ChangedElement, motorCommand.MotorIndex));
        var value = Assert.IsType<MotorCommand>(motorCommand.Value);
        Assert.Equal((true, 3), ((bool)value.Value, value.ValueIndex));
        // HasFlag on a command checks its changed element, here the combination Slider |
        // Amplitude.
        Assert.True(new VibratorCommand(ChangedElementType.Slider | ChangedElementType.Amplitude, 0, 1).HasFlag(ChangedElementType.Slider));
        // Commands and motor commands compare by value.
        Assert.True(new VibratorCommand(true) == new VibratorCommand(true));
        Assert.True(new MotorCommand(700, 1) == new MotorCommand(700, 1));
    }

    [Fact]
    public async Task R4_DeviceInformationReachesTheController()
    {
        await using var pair = await StartPair();
        RemoteDeviceInformation? received = null;
        pair.Controller.DeviceInformationReceived += (_, information) => received = information;
        var vibrator = pair.Host.Get<IVibratorService>();

        await pair.Device.SendDeviceInformation(new RemoteDeviceInformation { DeviceInfo = DeviceInfo.Parse(vibrator.Device!), CanRegulateAmplitude = vibrator.HasAmplitudeControl });

        await TestHost.WaitUntil(() => received != null);
        // The phone's device arrives as name Mobile Device with one motor.
        Assert.Equal(new DeviceInfo("Mobile Device", 1), received!.DeviceInfo);
        Assert.Equal(vibrator.HasAmplitudeControl, received.CanRegulateAmplitude);
        await pair.Controller.StopConnection();
    }

    [Fact]
    public async Task R5_PingsArePongedAndAVanishedPartnerTimesOut()
    {
        await using var pair = await StartPair();

        await pair.Controller.PingServer();
        var ping = pair.Controller.PingPartner();
        // The device pongs the controller's ping, so the ping task finishes well inside 5 s.
        Assert.Same(ping, await Task.WhenAny(ping, Task.Delay(5000)));
        Assert.True(pair.Controller.IsConnected);

        // After the 10 s ping timeout the device stops the session.
        await JoinAndVanish(pair.Device);
        // This ping from the device reaches no partner and gets no hub reply, so the device ends
        // its session after the timeout.
        await ((RemoteHubService)pair.Device).PingPartner();

        await TestHost.WaitUntil(() => Logged(pair.Log, "device UserDisconneted"));
        Assert.False(pair.Device.IsConnected);
    }

    [Fact]
    public async Task R5_APingLeftUnansweredByAnEndedSessionDoesNotEndTheNext()
    {
        var (_, server, device, _) = await StartDevice();
        await using var running = server;
        await JoinAndVanish(device);
        // Started in the first session, this ping stays pending while that session ends and a new
        // one starts.
        var leftOver = ((RemoteHubService)device).PingPartner();

        await device.StopConnection();
        Assert.True(await device.StartConnectionAs<IRemoteDevice>(null));
        var pin = device.AuthData.SessionPin;
        // The left-over ping finishes before the checks run.
        await leftOver;
        // Time for a stop that the timed-out ping would start to end the session.
        await Task.Delay(1000);

        Assert.True(device.IsConnected);
        // The unchanged pin shows that the new session survived the old ping.
        Assert.Equal(pin, device.AuthData.SessionPin);
        await device.StopConnection();
    }

    [Fact]
    public async Task R6_StopTellsThePartner()
    {
        await using var pair = await StartPair();

        // The hub tells the device, which raises SessionStopped, and both sides report
        // UserDisconneted.
        await pair.Controller.StopConnection();

        await TestHost.WaitUntil(() => Logged(pair.Log, "device UserDisconneted") && Logged(pair.Log, "controller UserDisconneted"));
        Assert.Contains("device stopped", pair.Log);
        Assert.False(pair.Controller.IsConnected);
        Assert.False(pair.Device.IsConnected);
        // Stopping resets the controller's pin to 0.
        Assert.Equal(0, pair.Controller.AuthData.SessionPin);
    }

    [Fact]
    public async Task R6_ServerGoneGivesItsReasonAndReconnects()
    {
        var (host, server, device, log) = await StartDevice();
        // The port is kept so the restarted server listens at the same address.
        var port = new Uri(server.Urls.First()).Port;
        // Network access is set to Internet before the server stops, and the reason the device
        // then reports is ServerNotResponding.
        Connectivity.NetworkAccess = NetworkAccess.Internet;

        await server.StopAsync();
        await server.DisposeAsync();
        // Up to 30 s is allowed for the loss to be noticed.
        await TestHost.WaitUntil(() => Logged(log, "device ServerNotResponding"), 30_000);
        Assert.False(device.IsConnected);

        await using var restarted = await RestServiceTests.StartServer(port);
        Assert.True(await device.TryToReconnect());
        Assert.True(device.IsConnected);
        // The new server knows no sessions, so the reconnect registers a new one with a fresh pin.
        Assert.InRange(device.AuthData.SessionPin, 100_000, 999_999);
        await device.StopConnection();
    }

    [Fact]
    public async Task R6_LeavingAnExpiredSessionStopsItForThePartner()
    {
        await using var pair = await StartPair();
        // Settings a restarted app would hold for the device role, carrying the live session's
        // auth data.
        var expired = new RemoteSessionSettingsModel { SessionRole = typeof(IRemoteDevice), AuthData = pair.Device.AuthData, LastActive = DateTime.Now };
        var restartedApp = new RemoteHubService(pair.Host.Get<ICrashlytics>());

        // Leaving the expired session stops it on the hub, which tells the controller.
        await restartedApp.DisconnectFromExpiredSession(expired);

        await TestHost.WaitUntil(() => Logged(pair.Log, "controller stopped"));
        Assert.False(restartedApp.IsConnected);
        // Empty settings, with no role or auth data, are accepted as well.
        await restartedApp.DisconnectFromExpiredSession(new RemoteSessionSettingsModel());
        await pair.Device.StopConnection();
    }

    [Fact]
    public void R7_RemoteStorageAndAnalytics()
    {
        var host = TestHost.Start();
        var storage = host.Get<IEnumerable<IStorage>>().GetStorage<IRemoteStorage>();
        var analytics = host.Get<IEnumerable<IAnalytics>>().GetAnalytics<IRemoteAnalytics>();

        // A fresh storage has no saved session.
        Assert.Null(storage.RemoteSessionSettings);
        storage.RemoteSessionSettings = new RemoteSessionSettingsModel { SessionRole = typeof(IRemoteController), AuthData = new RemoteServiceAuthData { SessionPin = 123456, InstanceId = "i" } };
        Assert.Equal((typeof(IRemoteController), 123456), (storage.RemoteSessionSettings!.SessionRole, storage.RemoteSessionSettings.AuthData!.SessionPin));
        Microsoft.Maui.Storage.Preferences.Set(nameof(IRemoteStorage.StartedRemoteSessionWithDevice), "2023-03-04 05:06:07");
        // Migration to 3.9 drops the saved session and turns the start time stored as text into a
        // DateTime.
        storage.MigrateLatestChanges(new Version(3, 9));
        Assert.Null(storage.RemoteSessionSettings);
        Assert.Equal(new DateTime(2023, 3, 4, 5, 6, 7), storage.StartedRemoteSessionWithDevice);

        analytics.LogDeviceUsageTimeInRemoteSession("Duo", "device");
        analytics.LogRemoteSessionStart("controller");
        analytics.LogRemoteSessionEnd("controller");
        analytics.LogRemoteSessionEnd("controller");
        var events = TestHost.Analytics.Events;
        // Indexing from 0 relies on the host starting with an empty analytics log.
        Assert.Equal(new[] { "remote_session_device_usage", "remote_session_start", "remote_session_end", "remote_session_end" }, events.Select(e => e.Name));
        // The upper bound is 60 × 24 × 365 × 10 = 5256000.
        Assert.InRange((double)events[0].Parameters.Get("usage_duration")!, 0, 60 * 24 * 365 * 10);
        Assert.InRange((double)events[2].Parameters.Get("duration")!, 0, 1);
        // The first end clears the session start, so the second end has no duration.
        Assert.DoesNotContain("duration", events[3].Parameters.KeySet());
    }
}
