/*
 * Drives the libraries from the command line through the example MainApplication, resolving their
 * services from its container. phone plays a seed pattern on the vibrator service's device and
 * counts the calls the Android Vibrator recorded. toy creates a named toy with
 * StandInRadio.Advertise, scans for it, connects, plays the pattern and lists the commands the toy
 * received. remote-device applies received commands until the hub disconnects, and
 * remote-controller joins a session by pin and sends a pattern, power on, then power off. The exit
 * code is 0 on success, 1 when a connection fails, and 2 for bad arguments or when nothing is
 * found.
 */
using Belvivik.Ble;
using Belvivik.Ble.Enums;
using Belvivik.Example;
using Belvivik.Remote;
using Belvivik.Remote.Abstractions;
using Belvivik.Remote.Commands;
using Belvivik.Remote.Extensions;
using Belvivik.Utility.Extensions;
using Belvivik.Vibration;
using Belvivik.Vibration.Devices;
using Belvivik.Vibration.Patterns;
using Belvivik.Vibration.Patterns.Data;
using Firebase.Analytics;
using Plugin.BLE;

const string Usage = """
    usage: Belvivik.Example phone <seed pattern name> <seconds>
           Belvivik.Example toy <toy name> <seed pattern name> <seconds>
           Belvivik.Example remote-device
           Belvivik.Example remote-controller <pin> <seed pattern name> <seconds>
    """;

BelvivikPattern? FindPattern(string name)
{
    // Matches the name exactly and takes the first seed with it. When none matches, it prints the
    // known names and returns null, which every caller turns into exit code 2.
    var pattern = new BelvivikPatternSeedData().FirstOrDefault(seed => seed.Name == name);
    if (pattern is null)
    {
        Console.Error.WriteLine($"No seed pattern is named '{name}'. Known: {string.Join(", ", new BelvivikPatternSeedData().Select(seed => seed.Name))}");
    }

    return pattern;
}

MainApplication StartApp()
{
    var application = new MainApplication();
    // The container exists only after OnCreate has built the MAUI app, so services are resolved
    // from the returned application after this call.
    application.OnCreate();
    new MainActivity().OnResume();
    return application;
}

void Play(IVibratorService vibratorService, BelvivikPattern pattern, int seconds)
{
    // The pattern list is set before the device starts. Device must already be set, to the phone's
    // vibrator or a connected toy, because its Name is read with the null-forgiving operator.
    vibratorService.SetVibrationPattern(pattern.Patterns.ToList());
    Console.WriteLine($"Playing {pattern.Name} on {vibratorService.Device!.Name} for {seconds} s");
    vibratorService.Device.Start();
    // Blocks the thread for the whole duration; 0 seconds starts and stops the device at once.
    Thread.Sleep(TimeSpan.FromSeconds(seconds));
    vibratorService.Device.Stop();
}

void PrintAnalytics()
{
    foreach (var analyticsEvent in FirebaseAnalytics.GetInstance(Android.App.Application.Context).Events)
    {
        // Each event's parameters are printed as key=value pairs joined by commas.
        var parameters = analyticsEvent.Parameters.KeySet().Select(key => $"{key}={analyticsEvent.Parameters.Get(key)}");
        Console.WriteLine($"Analytics event {analyticsEvent.Name}: {string.Join(", ", parameters)}");
    }
}

// The app's backend is the stand-in server of the README; nothing here reaches the vendor's.
if (Environment.GetEnvironmentVariable("BELVIVIK_REST_ENDPOINT") is null)
{
    // Set before StartApp builds any service; a value that is already set is left as it is.
    Environment.SetEnvironmentVariable("BELVIVIK_REST_ENDPOINT", "http://127.0.0.1:5080/client");
}

if (Environment.GetEnvironmentVariable("BELVIVIK_REMOTE_HUB_URL") is null)
{
    // RemoteHubServiceBase.BuildConnection reads this variable when the hub service is built, so
    // it must be set before StartApp.
    Environment.SetEnvironmentVariable("BELVIVIK_REMOTE_HUB_URL", "http://127.0.0.1:5080/remotehub");
}

// Declared once because every case guard assigns it through out.
int seconds;
switch (args)
{
    // Requires exactly three arguments; non-numeric or negative seconds make the guard fail, so
    // the args fall through to the usage text.
    case ["phone", var patternName, var secondsText] when int.TryParse(secondsText, out seconds) && seconds >= 0:
    {
        if (FindPattern(patternName) is not BelvivikPattern pattern)
        {
            return 2;
        }

        var application = StartApp();
        Play(application.Services.GetRequiredService<IVibratorService>(), pattern, seconds);

        var vibrator = (Android.OS.Vibrator)Android.App.Application.Context.GetSystemService(Android.Content.Context.VibratorService)!;
        Console.WriteLine($"Vibrator recorded {vibrator.Calls.Count(call => call.Kind == "vibrate")} vibrations and {vibrator.Calls.Count(call => call.Kind == "cancel")} cancel(s)");
        PrintAnalytics();
        return 0;
    }

    case ["toy", var toyName, var patternName, var secondsText] when int.TryParse(secondsText, out seconds) && seconds >= 0:
    {
        if (FindPattern(patternName) is not BelvivikPattern pattern)
        {
            return 2;
        }

        var toy = StandInRadio.Advertise(toyName);
        var application = StartApp();
        var bluetooth = application.Services.GetRequiredService<IBluetoothService>();
        await bluetooth.StartService();

        // Completes on whichever comes first: scan end, a change to the known list, or any found
        // device. TrySetResult ignores the later signals, and the 20 s delay caps the wait either
        // way.
        var scanned = new TaskCompletionSource();
        bluetooth.ScanningFinnished += (_, _) => scanned.TrySetResult();
        bluetooth.KnownBluetoothDevices.CollectionChanged += (_, _) => scanned.TrySetResult();
        bluetooth.DeviceManager.OnFoundDevice += (_, _) => scanned.TrySetResult();
        await bluetooth.ScanForDevices();
        await Task.WhenAny(scanned.Task, Task.Delay(TimeSpan.FromSeconds(20)));

        // The toy is looked up by address, its Id, not by name.
        if (bluetooth.KnownBluetoothDevices.FirstOrDefault(device => device.BluetoothAddress == toy.Id) is not { } found)
        {
            await bluetooth.StopScanningForDevices();
            Console.Error.WriteLine($"No supported toy named '{toyName}' was found.");
            return 2;
        }

        Console.WriteLine($"Found {found.Name}; connecting");
        // ConnectToDevice stops scanning on its own before it connects.
        if (await bluetooth.ConnectToDevice(found) != ConnectionResult.Success)
        {
            Console.Error.WriteLine($"Could not connect to {found.Name}.");
            return 1;
        }

        Play(application.Services.GetRequiredService<IVibratorService>(), pattern, seconds);
        await bluetooth.DisconnectFromDevice();

        Console.WriteLine($"{toy.Name} received {toy.Commands.Count} commands:");
        foreach (var command in toy.Commands)
        {
            Console.WriteLine($"  {command.Kind} [{string.Join(", ", command.Speeds)}]");
        }

        PrintAnalytics();
        return 0;
    }

    case ["remote-device"]:
    {
        var application = StartApp();
        var hub = application.Services.GetRequiredService<IRemoteHubService>();
        var vibratorService = application.Services.GetRequiredService<IVibratorService>();
        var ended = new TaskCompletionSource();
        var informed = false;
        // The printed pin is what a remote-controller run takes as its first argument.
        hub.RegistrationSuccess += (_, e) => Console.WriteLine($"Session pin: {e.AuthData.SessionPin}");
        hub.CommandReceived += (_, e) =>
        {
            Console.WriteLine($"Command: {e.Command.ChangedElement}");
            vibratorService.RegulateVibratorByRemoteCommand(e.Command);
            if (!informed)
            {
                // The first command shows that the controller has joined: tell it what this phone has.
                informed = true;
                hub.SendDeviceInformation(new RemoteDeviceInformation { DeviceInfo = DeviceInfo.Parse(vibratorService.Device!), CanRegulateAmplitude = vibratorService.HasAmplitudeControl }).Forget();
            }
        };
        hub.SessionStopped += (_, _) => Console.WriteLine("The controller stopped the session");
        // Only OnDisconnected ends the wait; SessionStopped just prints a line.
        hub.OnDisconnected += (_, reason) => ended.TrySetResult();

        try
        {
            // The device role passes no auth data; its pin arrives through RegistrationSuccess. An
            // exception here means the hub did not answer, and the run exits with 1.
            await hub.StartConnectionAs<IRemoteDevice>(null);
        }
        catch (Exception exception)
        {
            Console.Error.WriteLine($"The remote hub at {Environment.GetEnvironmentVariable("BELVIVIK_REMOTE_HUB_URL")} did not answer: {exception.Message}");
            return 1;
        }

        await ended.Task;
        vibratorService.Device!.Stop();
        var vibrator = (Android.OS.Vibrator)Android.App.Application.Context.GetSystemService(Android.Content.Context.VibratorService)!;
        Console.WriteLine($"Session ended; the vibrator recorded {vibrator.Calls.Count(call => call.Kind == "vibrate")} vibrations");
        return 0;
    }

    case ["remote-controller", var pinText, var patternName, var secondsText] when int.TryParse(pinText, out var pin) && int.TryParse(secondsText, out seconds) && seconds >= 0:
    {
        if (FindPattern(patternName) is not BelvivikPattern pattern)
        {
            return 2;
        }

        var application = StartApp();
        var hub = application.Services.GetRequiredService<IRemoteHubService>();
        hub.DeviceInformationReceived += (_, information) => Console.WriteLine(
            $"Partner device: {information.DeviceInfo.DeviceName}, {information.DeviceInfo.VibratorMotorCount} vibrator(s), amplitude control: {information.CanRegulateAmplitude}");

        // False means no session has this pin; StopConnection still runs so the hub connection
        // closes before exiting with 2.
        if (!await hub.StartConnectionAs<IRemoteController>(new RemoteServiceAuthData { SessionPin = pin }))
        {
            Console.Error.WriteLine($"No remote session has the pin {pin}.");
            await hub.StopConnection();
            return 2;
        }

        Console.WriteLine($"Joined session {pin}; playing {pattern.Name} for {seconds} s");
        // The pattern list goes out before power-on, so the partner switches on with the new
        // patterns already set; power-off follows after the wait.
        await hub.SendCommand(new VibratorCommand(pattern.Patterns.ToList()));
        await hub.SendCommand(new VibratorCommand(true));
        await Task.Delay(TimeSpan.FromSeconds(seconds));
        await hub.SendCommand(new VibratorCommand(false));
        await hub.StopConnection();
        Console.WriteLine("Session stopped");
        return 0;
    }

    // Any other argument shape, including unparsable numbers, prints the usage text and exits with
    // 2.
    default:
        Console.Error.WriteLine(Usage);
        return 2;
}
