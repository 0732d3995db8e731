/*
 * Registers the utility library's services in a MAUI app and routes Android activity results to
 * the lifecycle listener. ConfigureUtility adds the shared services, then the display instance,
 * then the lifecycle listener and its Android callback, and returns the builder for chaining. The
 * Android usings and AddAndroid tie this code to the Android target.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Belvivik.Utility.Constants;
using Belvivik.Utility.Helpers;
using Belvivik.Utility.Implementations;
using Belvivik.Utility.Lifecycle;
using Belvivik.Utility.Platforms.Android.Firebase;
using Belvivik.Utility.Platforms.Android.Services;
using Belvivik.Utility.Services;


namespace Belvivik.Utility.Extensions;

public static class ServicesExtensions
{
    public static MauiAppBuilder ConfigureUtility(this MauiAppBuilder builder)
    {

        builder.Services.AddSingleton<IActionInvokingQueService, ActionInvokingQueService>();
        builder.Services.AddSingleton<ICrashlytics, BelvivikCrashlytics>();
        builder.Services.AddTransient<IAnalyticsService, AnalyticsService>();
        builder.Services.AddTransient<IRestApiService, RestService>();
        builder.Services.AddTransient<IIdService, IdService>();


        builder.Services.AddSingleton<PopupSizeConstants>();
        builder.Services.AddSingleton<IDelayedInvokingService, DelayedInvokingService>();


        RegisterEssentials(builder.Services);

        RegisterLifecycleServices(builder);

        return builder;
    }




    static void RegisterEssentials(in IServiceCollection services)
    {
        // DeviceDisplay.Current is typed IDeviceDisplay, so it is registered under that interface,
        // which the PopupSizeConstants constructor needs.
        services.AddSingleton(DeviceDisplay.Current);
    }

    private static void RegisterLifecycleServices(in MauiAppBuilder builder)
    {
        builder.Services.AddSingleton<ILifecycleListener, AppLifecycleManagerService>();

        builder.ConfigureLifecycleEvents(life =>
        {
            life.AddAndroid(android =>
            {
                android.OnActivityResult((activity, requestCode, resultCode, data) =>
                {
                    // Resolves the singleton listener through ServiceHelper.Current when the
                    // callback fires rather than capturing it, because the container is not built
                    // yet while this lambda is registered; the Android result code is cast to int.
                    ServiceHelper.Current.GetRequiredService<ILifecycleListener>()
                        .OnActivityResult(requestCode, (int)resultCode, data);
                });
            });
        });
    }
}
