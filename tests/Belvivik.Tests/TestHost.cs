using Belvivik.Ble.Extensions;
using Belvivik.Remote.Extensions;
using Belvivik.Storage;
using Belvivik.Utility.Extensions;
using Belvivik.Vibration.Extensions;

// The stand-in phone is one process-wide host (one main thread, one vibrator, one Firebase), so
// the tests take turns on it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belvivik.Tests;

/// <summary>
/// The libraries joined as an app joins them: a MauiApplication whose CreateMauiApp calls the
/// Configure methods, with the test's own IAppStorage. Each host gets a fresh app data folder.
/// </summary>
public sealed class TestHost : MauiApplication
{
    private Action<IServiceCollection>? _register;

    public TestAppStorage AppStorage { get; } = new();

    /// <summary>
    /// Builds and creates the app; register adds the app's own services, such as lifecycle
    /// listeners.
    /// </summary>
    public static TestHost Start(bool fullAccess = false, Action<IServiceCollection>? register = null)
    {
        Environment.SetEnvironmentVariable(Microsoft.Maui.Storage.FileSystem.AppDataVariable,
            Directory.CreateTempSubdirectory("belvivik-test-").FullName);
        // Nothing reaches the vendor: a test that needs the stand-in server starts it afterwards.
        Environment.SetEnvironmentVariable("BELVIVIK_REST_ENDPOINT", "http://127.0.0.1:9/client");
        Environment.SetEnvironmentVariable("BELVIVIK_REMOTE_HUB_URL", "http://127.0.0.1:9/remotehub");
        Microsoft.Maui.Networking.Connectivity.NetworkAccess = Microsoft.Maui.Networking.NetworkAccess.Internet;
        Vibrator.ClearCalls();
        Plugin.BLE.StandInRadio.Reset();
        Analytics.ClearEvents();

        var host = new TestHost { _register = register };
        host.AppStorage.HasFullAccess = fullAccess;
        host.OnCreate();
        return host;
    }

    public static Android.OS.Vibrator Vibrator =>
        (Android.OS.Vibrator)Android.App.Application.Context.GetSystemService(Android.Content.Context.VibratorService)!;

    public static Firebase.Analytics.FirebaseAnalytics Analytics =>
        Firebase.Analytics.FirebaseAnalytics.GetInstance(Android.App.Application.Context);

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    protected override MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<TestApp>()
            .ConfigureUtility()
            .ConfigureVibration()
            .ConfigureBluetooth()
            .ConfigureRemote();
        builder.Services.AddSingleton<IAppStorage>(AppStorage);
        _register?.Invoke(builder.Services);
        return builder.Build();
    }

    /// <summary>
    /// Polls until the condition holds; fails after the time-out.
    /// </summary>
    public static async Task WaitUntil(Func<bool> condition, int timeoutMs = 10000)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out waiting for the condition");
            await Task.Delay(20);
        }
    }
}

public class TestApp : Application
{
}

/// <summary>
/// The test's own purchase state; only a test may grant full access.
/// </summary>
public class TestAppStorage : IAppStorage
{
    public bool HasFullAccess { get; set; }
}
