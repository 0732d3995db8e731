using Belvivik.Ble.Extensions;
using Belvivik.Remote.Extensions;
using Belvivik.Storage;
using Belvivik.Utility.Extensions;
using Belvivik.Vibration.Extensions;

namespace Belvivik.Example;

/// <summary>
/// The app's part, as an app built on the libraries does it: its Application, its MauiApplication
/// joining the libraries, its activity and its own storage.
/// </summary>
public class App : Application
{
}

public class MainApplication : MauiApplication
{
    protected override MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>()
            .ConfigureUtility()
            .ConfigureVibration()
            .ConfigureBluetooth()
            .ConfigureRemote();
        builder.Services.AddSingleton<IAppStorage, AppStorage>();
        return builder.Build();
    }
}

public class MainActivity : Android.App.Activity
{
}

/// <summary>
/// Nothing has been bought in this example, so full access is never granted.
/// </summary>
public class AppStorage : IAppStorage
{
    public bool HasFullAccess => false;
}
