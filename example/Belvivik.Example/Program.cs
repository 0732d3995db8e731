using Belvivik.Example;
using Belvivik.Vibration;
using Belvivik.Vibration.Patterns.Data;
using Firebase.Analytics;

const string Usage = "usage: Belvivik.Example phone <seed pattern name> <seconds>";

if (args.Length != 3 || args[0] != "phone" || !int.TryParse(args[2], out var seconds) || seconds < 0)
{
    Console.Error.WriteLine(Usage);
    return 2;
}

var pattern = new BelvivikPatternSeedData().FirstOrDefault(seed => seed.Name == args[1]);
if (pattern is null)
{
    Console.Error.WriteLine($"No seed pattern is named '{args[1]}'. Known: {string.Join(", ", new BelvivikPatternSeedData().Select(seed => seed.Name))}");
    return 2;
}

var application = new MainApplication();
application.OnCreate();
new MainActivity().OnResume();

var vibratorService = application.Services.GetRequiredService<IVibratorService>();
vibratorService.SetVibrationPattern(pattern.Patterns.ToList());
Console.WriteLine($"Playing {pattern.Name} on {vibratorService.Device!.Name} for {seconds} s");
vibratorService.Device.Start();
Thread.Sleep(TimeSpan.FromSeconds(seconds));
vibratorService.Device.Stop();

var vibrator = (Android.OS.Vibrator)Android.App.Application.Context.GetSystemService(Android.Content.Context.VibratorService)!;
Console.WriteLine($"Vibrator recorded {vibrator.Calls.Count(call => call.Kind == "vibrate")} vibrations and {vibrator.Calls.Count(call => call.Kind == "cancel")} cancel(s)");
foreach (var analyticsEvent in FirebaseAnalytics.GetInstance(Android.App.Application.Context).Events)
{
    var parameters = analyticsEvent.Parameters.KeySet().Select(key => $"{key}={analyticsEvent.Parameters.Get(key)}");
    Console.WriteLine($"Analytics event {analyticsEvent.Name}: {string.Join(", ", parameters)}");
}

return 0;
