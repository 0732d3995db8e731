using Belvivik.Ble;
using Belvivik.Ble.Analytics;
using Belvivik.Ble.Enums;
using Belvivik.Ble.Helpers;
using Belvivik.Ble.Models;
using Belvivik.Ble.Storage;
using Belvivik.Ble.Storage.Models;
using Belvivik.Ble.VibrationDevices;
using Belvivik.Storage;
using Belvivik.Utility.Services;
using Belvivik.Vibration;
using Belvivik.Vibration.Core;
using Belvivik.Vibration.Devices;
using Belvivik.Vibration.Patterns;
using Microsoft.Maui.Storage;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;

namespace Belvivik.Tests;

public class BleTests
{
    /// <summary>
    /// Events holds what the service's events reported, in the order they fired: off, scan
    /// finished, difficulties, or the ToString of a connection result or disconnect reason.
    /// </summary>
    private sealed record Session(TestHost Host, IBluetoothService Bluetooth, IVibratorService Vibrator, IBleStorage Storage, List<string> Events);

    /// <summary>
    /// Starts the app and its Bluetooth service; with the server, the supported list is cached.
    /// </summary>
    private static async Task<Session> Start(bool withServer = false)
    {
        var host = TestHost.Start();
        var bluetooth = host.Get<IBluetoothService>();
        var events = new List<string>();
        bluetooth.BluetoothTurnedOff += (_, _) => { lock (events) events.Add("off"); };
        bluetooth.ScanningFinnished += (_, _) => { lock (events) events.Add("scan finished"); };
        bluetooth.ConnectingDifficulties += (_, _) => { lock (events) events.Add("difficulties"); };
        bluetooth.ConnectingFinnished += (_, result) => { lock (events) events.Add(result.ToString()); };
        bluetooth.DeviceDisconnected += (_, reason) => { lock (events) events.Add(reason.ToString()); };
        if (withServer)
        {
            // The server lives only for this block and is disposed once StartService returns, so
            // whatever the service fetches from it must happen during the start.
            await using var server = await RestServiceTests.StartServer();
            await bluetooth.StartService();
        }
        else
        {
            await bluetooth.StartService();
        }

        return new Session(host, bluetooth, host.Get<IVibratorService>(), host.Get<IEnumerable<IStorage>>().GetStorage<IBleStorage>(), events);
    }

    private static async Task<KnownBluetoothDevice> Find(Session session, StandInToy toy)
    {
        await session.Bluetooth.ScanForDevices();
        await TestHost.WaitUntil(() => session.Bluetooth.KnownBluetoothDevices.Any(device => device.BluetoothAddress == toy.Id));
        return session.Bluetooth.KnownBluetoothDevices.First(device => device.BluetoothAddress == toy.Id);
    }

    private static async Task<KnownBluetoothDevice> Connect(Session session, StandInToy toy)
    {
        var device = await Find(session, toy);
        // Any result but Success fails the calling test here, so tests of failed or canceled
        // connections call ConnectToDevice themselves.
        Assert.Equal(ConnectionResult.Success, await session.Bluetooth.ConnectToDevice(device));
        return device;
    }

    private static bool Saw(Session session, string name)
    {
        lock (session.Events) return session.Events.Contains(name);
    }

    [Fact]
    public void B1_ConfigureBluetooth_RegistersAdapterStorageAnalyticsAndService()
    {
        var host = TestHost.Start();

        Assert.IsType<BelvivikBluetoothService>(host.Get<IBluetoothService>());
        // Two lookups give the same object, so the service is registered as a singleton.
        Assert.Same(host.Get<IBluetoothService>(), host.Get<IBluetoothService>());
        // The adapter is the shared one from CrossBluetoothLE, not a separate instance.
        Assert.Same(CrossBluetoothLE.Current.Adapter, host.Get<IAdapter>());
        Assert.IsType<BleStorage>(host.Get<IEnumerable<IStorage>>().GetStorage<IBleStorage>());
        Assert.IsType<BluetoothAnalytics>(host.Get<IEnumerable<IAnalytics>>().GetAnalytics<IBluetoothAnalytics>());
    }

    [Fact]
    public async Task B2_Scan_ReportsSupportedToysSkipsOthersAndEnds()
    {
        var session = await Start();
        // Mystery Toy is not in the configuration table, so the scan must skip it; the Duo is in
        // the table.
        StandInRadio.Advertise("Mystery Toy");
        var duo = StandInRadio.Advertise("Duo");

        await Find(session, duo);
        // Finding a toy does not end the scan; it runs until it is stopped or times out.
        Assert.True(session.Bluetooth.IsScanning);
        // Gives the unsupported toy time to show up if it were wrongly listed.
        await Task.Delay(300);
        Assert.Equal(new[] { "Duo" }, session.Bluetooth.KnownBluetoothDevices.Select(device => device.Name));
        await session.Bluetooth.StopScanningForDevices();
        Assert.False(session.Bluetooth.IsScanning);
        Assert.True(Saw(session, "scan finished"));

        session.Events.Clear();
        // With a 300 ms scan timeout the next scan ends by itself and reports scan finished
        // without a stop call.
        session.Host.Get<IAdapter>().ScanTimeout = 300;
        await session.Bluetooth.ScanForDevices();
        await TestHost.WaitUntil(() => Saw(session, "scan finished"));
        Assert.Contains("bluetooth_scan_found_device", TestHost.Analytics.Events.Select(e => e.Name));

        // With the radio off, a scan raises the off event and scanning never starts.
        StandInRadio.SetBluetooth(false);
        session.Events.Clear();
        await session.Bluetooth.ScanForDevices();
        Assert.True(Saw(session, "off"));
        Assert.False(session.Bluetooth.IsScanning);
    }

    [Fact]
    public async Task B3_Connect_TheToyBecomesTheVibratorsDevice()
    {
        var session = await Start();
        var duo = StandInRadio.Advertise("Duo");

        var device = await Connect(session, duo);

        Assert.Same(device, session.Bluetooth.ConnectedTo);
        Assert.True(session.Bluetooth.IsDeviceConnected);
        var toy = Assert.IsType<BluetoothVibratorDevice>(session.Vibrator.Device);
        Assert.Equal("Duo", toy.Name);
        // The Duo row of the table has two vibrators, so the device gets two motors.
        Assert.Equal(2, toy.Motors.Count());
        Assert.Contains("bluetooth_device_connected", TestHost.Analytics.Events.Select(e => e.Name));
    }

    [Fact]
    public async Task B3_Connect_FailedCanceledAndDifficulties()
    {
        var session = await Start();
        var gone = StandInRadio.Advertise("Solo");
        var found = await Find(session, gone);
        // The toy vanishes between scan and connect, so the connection fails and the vibrator
        // keeps the phone's own device.
        StandInRadio.Remove(gone);
        Assert.Equal(ConnectionResult.Failed, await session.Bluetooth.ConnectToDevice(found));
        Assert.IsType<MobileDevice>(session.Vibrator.Device);

        var slow = StandInRadio.Advertise("Twister");
        // A 30 s connect delay keeps the connection pending long enough for the difficulties event
        // and the cancel.
        slow.ConnectDelay = TimeSpan.FromSeconds(30);
        var connecting = session.Bluetooth.ConnectToDevice(await Find(session, slow));
        await TestHost.WaitUntil(() => Saw(session, "difficulties"));
        await session.Bluetooth.CancelScanOrConnect();

        Assert.Equal(ConnectionResult.Canceled, await connecting);
        // Scan finished may fall anywhere in the list, so it is filtered out before the order is
        // checked.
        Assert.Equal(new[] { "Failed", "difficulties", "Canceled" }, session.Events.Where(e => e != "scan finished"));
        Assert.False(session.Bluetooth.IsDeviceConnected);
    }

    [Fact]
    public async Task B4_PatternOnTheToy_SendsSpeedsOnlyWhenTheyChange()
    {
        var session = await Start();
        var twister = StandInRadio.Advertise("Twister");
        await Connect(session, twister);
        var device = session.Vibrator.Device!;

        // The Twister has one vibrator and one rotator. Amplitude 255 gives speed 1.0, and 51
        // gives 51 / 255 = 0.2. The vibration step never changes, so only one vibrate is sent. The
        // rotation direction flips every 300 ms step, so each step sends a rotate with its new
        // direction.
        device.SetPattern(new List<IPatternBase>
        {
            new VibrationPattern { Pattern = [true, true], Intervals = [300, 300], Amplitude = [255] },
            new RotationPattern { Pattern = [RotatorDirection.Clockwise, RotatorDirection.CounterClockwise], Intervals = [300, 300], Amplitude = [51] }
        });
        device.Start();
        await TestHost.WaitUntil(() => twister.Commands.Count(c => c.Kind == "rotate") >= 3);
        device.Stop();

        var commands = twister.Commands;
        Assert.Equal(new[] { 1.0 }, Assert.Single(commands, c => c.Kind == "vibrate").Speeds);
        var rotations = commands.Where(c => c.Kind == "rotate").Take(3).ToList();
        Assert.All(rotations, c => Assert.Equal(new[] { 0.2 }, c.Speeds));
        Assert.Equal(new[] { true, false, true }, rotations.Select(c => c.Clockwise[0]));
        // Stop ends the stream with a stop command.
        Assert.Equal("stop", commands.Last().Kind);
    }

    [Fact]
    public async Task B4_PatternOnTheToy_ARestartSendsTheSpeedsAgain()
    {
        var session = await Start();
        var twister = StandInRadio.Advertise("Twister");
        await Connect(session, twister);
        var device = session.Vibrator.Device!;
        device.SetPattern(new List<IPatternBase>
        {
            new VibrationPattern { Pattern = [true], Intervals = [300], Amplitude = [255] },
            new RotationPattern { Pattern = [RotatorDirection.Clockwise], Intervals = [300], Amplitude = [255] }
        });

        device.Start();
        device.Stop();
        device.Start();
        device.Stop();
        device.Start();
        device.SuppressDevice(true);
        device.SuppressDevice(false);
        // Eleven commands come before the last Stop. Each of the three starts and the end of the
        // suppression send a vibrate and a rotate (4 × 2 = 8), and the two Stop calls and the
        // suppression send a stop each (3). The final Stop adds the twelfth.
        await TestHost.WaitUntil(() => twister.Commands.Count >= 11);
        device.Stop();

        // The toy stops on each Stop and on suppression, so each Start, and the first step after
        // the suppression ends, must send both speeds again.
        Assert.Equal(new[] { "vibrate", "rotate", "stop", "vibrate", "rotate", "stop", "vibrate", "rotate", "stop", "vibrate", "rotate", "stop" }, twister.Commands.Select(c => c.Kind));
    }

    [Fact]
    public async Task V5_PatternIOMode_TheToysRotatorReadsIntervalsAsItsVibrationMotor()
    {
        var session = await Start();
        await Connect(session, StandInRadio.Advertise("Twister"));
        var device = session.Vibrator.Device!;

        // Only a vibration pattern is set, yet the check covers both of the Twister's motors, the
        // rotator included.
        device.SetPattern(new List<IPatternBase> { new VibrationPattern { Pattern = [true, false], Intervals = [300, 900], Amplitude = [255], IntervalReadMode = IntervalReadMode.PatternIOMode } });

        // The first step is on, so both motors wait interval 0 after it.
        Assert.Equal(new[] { 0, 0 }, device.Motors.Select(motor => motor.IntervalIndex));
    }

    [Fact]
    public async Task B4_WriteQueue_LatestWriteWinsAndFailuresAreRetried()
    {
        var queue = new CommunicationWriteQueue();
        var written = new List<string>();
        var firstWrite = new TaskCompletionSource();
        var failures = 2;

        queue.RunWriteCommand(async () => { await firstWrite.Task; written.Add("first"); });
        // Queued while the first write is still blocked on firstWrite, this one is replaced by the
        // next command and never runs.
        queue.RunWriteCommand(() => { written.Add("replaced"); return Task.CompletedTask; });
        // failures counts down 2, 1, 0: the first two tries throw, the third writes latest and
        // leaves failures at -1.
        queue.RunWriteCommand(() => failures-- > 0 ? throw new IOException() : Task.Run(() => written.Add("latest")));
        firstWrite.SetResult();

        await TestHost.WaitUntil(() => written.Count == 2);
        Assert.Equal(new[] { "first", "latest" }, written);
        Assert.Equal(-1, failures);

        var attempts = 0;
        queue.RunWriteCommand(() => { attempts++; throw new IOException(); });
        // The first try and five retries, then the command is dropped.
        await TestHost.WaitUntil(() => attempts == 6);
        // Waits past the sixth attempt to show that no seventh follows.
        await Task.Delay(100);
        Assert.Equal(6, attempts);
    }

    [Fact]
    public async Task B5_DisconnectByTheUser()
    {
        var session = await Start();
        var solo = StandInRadio.Advertise("Solo");
        await Connect(session, solo);

        await session.Bluetooth.DisconnectFromDevice();

        // The disconnect reports its reason as the last event.
        Assert.Equal("UserDisconnected", session.Events.Last());
        Assert.False(session.Bluetooth.IsDeviceConnected);
        Assert.IsType<MobileDevice>(session.Vibrator.Device);
        // A stop reaches the toy before its link is closed.
        Assert.Equal("stop", solo.Commands.Last().Kind);
        Assert.Equal(Plugin.BLE.Abstractions.DeviceState.Disconnected, solo.State);
        // The analytics event for the disconnect carries the reason as its reason parameter.
        Assert.Equal("UserDisconnected", TestHost.Analytics.Events.Last().Parameters.Get("reason"));
    }

    [Fact]
    public async Task B5_LinkLost_ReconnectsAutomaticallyOrFails()
    {
        var session = await Start();
        var duo = StandInRadio.Advertise("Duo");
        await Connect(session, duo);

        // Dropping the link reports LostConnection, then the service reconnects by itself and
        // reports a second Success.
        StandInRadio.DropLink(duo);
        await TestHost.WaitUntil(() => session.Events.Count(e => e == "Success") == 2);
        Assert.Contains("LostConnection", session.Events);
        Assert.IsType<BluetoothVibratorDevice>(session.Vibrator.Device);
        Assert.True(session.Bluetooth.IsDeviceConnected);

        // With the toy removed, the next drop cannot be recovered: the service reports
        // ReconnectionFailed and the vibrator falls back to the phone.
        StandInRadio.Remove(duo);
        StandInRadio.DropLink(duo);
        await TestHost.WaitUntil(() => Saw(session, "ReconnectionFailed"));
        Assert.Equal("ReconnectionFailed", TestHost.Analytics.Events.Last().Parameters.Get("reason"));
        Assert.IsType<MobileDevice>(session.Vibrator.Device);
        Assert.False(session.Bluetooth.IsDeviceConnected);
    }

    [Fact]
    public async Task B5_LinkLost_WithoutAutomaticReconnect()
    {
        var session = await Start();
        // Automatic reconnect is switched off before connecting, so a dropped link ends the
        // connection for good.
        session.Storage.AutomaticallyReconnectBleDevice = false;
        var duo = StandInRadio.Advertise("Duo");
        await Connect(session, duo);

        StandInRadio.DropLink(duo);
        await TestHost.WaitUntil(() => Saw(session, "LostConnection"));
        // Gives a reconnect time to happen if one were wrongly started; the single Success shows
        // that none did.
        await Task.Delay(300);

        Assert.Equal(1, session.Events.Count(e => e == "Success"));
        Assert.IsType<MobileDevice>(session.Vibrator.Device);
    }

    [Fact]
    public async Task B6_KnownDevices_KeptSortedFilteredAndRemovable()
    {
        var session = await Start(withServer: true);
        await Find(session, StandInRadio.Advertise("Twister"));
        await Find(session, StandInRadio.Advertise("Duo"));
        session.Storage.KnownBluetoothDevices = session.Storage.KnownBluetoothDevices.Append(new KnownBluetoothDevice { Name = "Retired Toy", BluetoothAddress = Guid.NewGuid() }).ToList();

        await session.Bluetooth.RestartService();

        var known = session.Bluetooth.KnownBluetoothDevices;
        Assert.Equal(new[] { "Duo", "Twister" }, known.Select(device => device.Name));
        // Removing Duo through its command changes the very list read before the removal, and
        // storage as well.
        known[0].RemoveItemClickedCommand.Execute(null);
        Assert.Equal(new[] { "Twister" }, known.Select(device => device.Name));
        Assert.Equal(new[] { "Twister" }, session.Storage.KnownBluetoothDevices.Select(device => device.Name));
    }

    [Fact]
    public async Task B7_BleStorageAndAnalytics()
    {
        var session = await Start();
        var storage = session.Storage;
        Assert.True(storage.AutomaticallyReconnectBleDevice);
        storage.CachedSupportedDevice = new SupportedDevicesCacheModel { CacheCreated = new DateTime(2026, 1, 1), Data = [new BrandDeviceModel { DeviceName = "Duo" }] };
        // A fresh BleStorage reads the cache back, so the value is persisted rather than held by
        // the instance.
        Assert.Equal("Duo", new BleStorage().CachedSupportedDevice.Data.Single().DeviceName);

        // Migration to 3.9 turns the start time stored as text into a DateTime.
        Preferences.Set(nameof(IBleStorage.StartedBluetoothDeviceConnection), "2024-05-06 07:08:09");
        storage.MigrateLatestChanges(new Version(3, 9));
        Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), storage.StartedBluetoothDeviceConnection);

        var analytics = session.Host.Get<IEnumerable<IAnalytics>>().GetAnalytics<IBluetoothAnalytics>();
        // Connecting records a start time. The first disconnect reports a duration since then and
        // clears it, so the second disconnect has no duration to report.
        analytics.LogConnectedToBluetoothDevice("Duo");
        analytics.LogDisconnectedFromBluetoothDevice("Duo", DisconnectReason.LostConnection);
        analytics.LogDisconnectedFromBluetoothDevice("Duo", DisconnectReason.UserDisconnected);
        var events = TestHost.Analytics.Events.TakeLast(3).ToList();
        Assert.InRange((double)events[1].Parameters.Get("connection_duration")!, 0, 1);
        Assert.DoesNotContain("connection_duration", events[2].Parameters.KeySet());
        Assert.Equal(DateTime.MinValue, storage.StartedBluetoothDeviceConnection);
    }

    [Fact]
    public async Task B8_ServiceLifecycle_CachesTheSupportedListAndStops()
    {
        var session = await Start(withServer: true);
        Assert.True(session.Bluetooth.IsConnected);
        Assert.Equal(new[] { "Solo", "Duo", "Twister" }, session.Storage.CachedSupportedDevice.Data.Select(device => device.DeviceName));

        var solo = StandInRadio.Advertise("Solo");
        await Connect(session, solo);
        // A restart keeps the service connected and the cached list, but drops the connection to
        // the toy.
        await session.Bluetooth.RestartService();
        Assert.True(session.Bluetooth.IsConnected);
        Assert.False(session.Bluetooth.IsDeviceConnected);
        Assert.Equal(3, session.Storage.CachedSupportedDevice.Data.Count);

        // Stopping the service also disconnects the toy.
        await session.Bluetooth.StopService();
        Assert.False(session.Bluetooth.IsConnected);
        Assert.Equal(Plugin.BLE.Abstractions.DeviceState.Disconnected, solo.State);
    }
}
