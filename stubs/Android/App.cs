// Stand-in for Android.App and Android.Content: the application context, activities and intents.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.LifecycleEvents;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string VibratorService = "vibrator";
        public const string VibratorManagerService = "vibrator_manager";

        private static readonly Android.OS.Vibrator SharedVibrator = new();

        /// <summary>The phone's system services; this stand-in phone has one vibrator.</summary>
        public Java.Lang.Object? GetSystemService(string name) => name switch
        {
            VibratorService => SharedVibrator,
            VibratorManagerService => new Android.OS.VibratorManager(SharedVibrator),
            _ => null
        };
    }

    public class Intent : Java.Lang.Object
    {
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    public class Application : Android.Content.Context
    {
        private static Android.Content.Context? _context;

        /// <summary>The process-wide application context.</summary>
        public static Android.Content.Context Context => _context ??= new Android.Content.Context();

        public virtual void OnCreate()
        {
            _context = this;
        }
    }

    /// <summary>
    /// The stand-in system calls these as Android does: resume and pause are told to MAUI's
    /// Platform.ActivityStateChanged, and a result goes to the app's Android lifecycle delegates.
    /// </summary>
    public class Activity : Android.Content.Context
    {
        public virtual void OnResume() => Platform.RaiseActivityStateChanged(this, ActivityState.Resumed);

        public virtual void OnPause() => Platform.RaiseActivityStateChanged(this, ActivityState.Paused);

        public virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent? data)
        {
            Microsoft.Maui.MauiApplication.Current.Services.GetRequiredService<ILifecycleEventService>().InvokeEvents<AndroidLifecycle.OnActivityResult>(
                nameof(AndroidLifecycle.OnActivityResult), handler => handler(this, requestCode, resultCode, data));
        }
    }
}
