// Stand-in for MAUI Essentials as it behaves on Android (the reference build for plain .NET throws):
// Preferences, FileSystem, MainThread, Platform.ActivityStateChanged, Connectivity, DeviceInfo and
// DeviceDisplay.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace Microsoft.Maui.Storage
{
    public static class FileSystem
    {
        /// <summary>Set BELVIVIK_APP_DATA to keep the app's files in a folder of your own.</summary>
        public const string AppDataVariable = "BELVIVIK_APP_DATA";

        /// <summary>
        /// A new random folder under the temp path is made for each process, so unless
        /// BELVIVIK_APP_DATA is set, files, preferences and the installation id do not outlive the
        /// run, unlike app data on a phone.
        /// </summary>
        private static readonly string TemporaryRoot = Path.Combine(Path.GetTempPath(), "belvivik-" + Guid.NewGuid().ToString("N"));

        private static string Root => Environment.GetEnvironmentVariable(AppDataVariable) is { Length: > 0 } root ? root : TemporaryRoot;

        public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Root, "files")).FullName;

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(Root, "cache")).FullName;
    }

    /// <summary>
    /// One file per shared name under the app data folder. Each value keeps its type, and reading it
    /// as another type throws, as Android's shared preferences do; a DateTime is kept as a long.
    /// </summary>
    public static class Preferences
    {
        private static readonly object FileLock = new();

        public static string Get(string key, string defaultValue, string? sharedName = null) => Read(key, defaultValue, sharedName, "string");
        public static bool Get(string key, bool defaultValue, string? sharedName = null) => Read(key, defaultValue, sharedName, "boolean");
        public static int Get(string key, int defaultValue, string? sharedName = null) => Read(key, defaultValue, sharedName, "int");
        public static DateTime Get(string key, DateTime defaultValue, string? sharedName = null)
            => DateTime.FromBinary(Read(key, defaultValue.ToBinary(), sharedName, "long"));

        public static void Set(string key, string value, string? sharedName = null) => Write(key, value, sharedName, "string");
        public static void Set(string key, bool value, string? sharedName = null) => Write(key, value, sharedName, "boolean");
        public static void Set(string key, int value, string? sharedName = null) => Write(key, value, sharedName, "int");
        public static void Set(string key, DateTime value, string? sharedName = null) => Write(key, value.ToBinary(), sharedName, "long");

        private static string PathOf(string? sharedName)
            => Path.Combine(Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "shared_prefs")).FullName, (sharedName ?? "default") + ".json");

        private static T Read<T>(string key, T defaultValue, string? sharedName, string type)
        {
            lock (FileLock)
            {
                var path = PathOf(sharedName);
                if (!File.Exists(path) || JsonNode.Parse(File.ReadAllText(path))?[key] is not JsonObject entry)
                {
                    return defaultValue;
                }

                if ((string?)entry["type"] != type)
                {
                    throw new InvalidCastException($"{key} holds a {(string?)entry["type"]}, not a {type}.");
                }

                return entry["value"]!.GetValue<T>();
            }
        }

        private static void Write<T>(string key, T value, string? sharedName, string type)
        {
            lock (FileLock)
            {
                var path = PathOf(sharedName);
                var values = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))!.AsObject() : new JsonObject();
                values[key] = new JsonObject { ["type"] = type, ["value"] = JsonValue.Create(value) };
                File.WriteAllText(path, values.ToJsonString());
            }
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    /// <summary>One main thread: a loop that runs what is posted to it, in order.</summary>
    public static class MainThread
    {
        private static readonly BlockingCollection<Action> Queue = new();
        /// <summary>
        /// The main thread is a background thread started when MainThread is first touched, not the
        /// thread the program starts on; code running on that starting thread reports IsMainThread
        /// as false, and work still queued is dropped when the process ends.
        /// </summary>
        private static readonly Thread Loop = StartLoop();

        public static bool IsMainThread => Thread.CurrentThread == Loop;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }

            Queue.Add(action);
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (IsMainThread)
            {
                return funcTask();
            }

            var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Queue.Add(async () =>
            {
                try
                {
                    await funcTask();
                    completion.SetResult();
                }
                catch (Exception exception)
                {
                    completion.SetException(exception);
                }
            });
            return completion.Task;
        }

        private static Thread StartLoop()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
                foreach (var action in Queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception exception)
                    {
                        // Android would end the app here; the stand-in reports it and keeps looping.
                        Console.Error.WriteLine($"[main thread] unhandled {exception.GetType().Name}: {exception.Message}");
                    }
                }
            })
            { IsBackground = true, Name = "main" };
            thread.Start();
            return thread;
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object? state) => Queue.Add(() => d(state));
        }
    }

    public enum ActivityState
    {
        Created,
        Resumed,
        Paused,
        Destroyed,
        SaveInstanceState,
        Started,
        Stopped
    }

    public class ActivityStateChangedEventArgs : EventArgs
    {
        public ActivityStateChangedEventArgs(Android.App.Activity activity, ActivityState state)
        {
            Activity = activity;
            State = state;
        }

        public ActivityState State { get; }

        public Android.App.Activity Activity { get; }
    }

    public static class Platform
    {
        public static event EventHandler<ActivityStateChangedEventArgs>? ActivityStateChanged;

        internal static void RaiseActivityStateChanged(Android.App.Activity activity, ActivityState state)
            => ActivityStateChanged?.Invoke(null, new ActivityStateChangedEventArgs(activity, state));
    }
}

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>The phone is online unless a test takes the network away.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }
}

namespace Microsoft.Maui.Devices
{
    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform Android { get; } = new("Android");

        public static DevicePlatform iOS { get; } = new("iOS");

        public override string ToString() => Name;
    }

    public interface IDeviceInfo
    {
        DevicePlatform Platform { get; }
    }

    public static class DeviceInfo
    {
        public static IDeviceInfo Current { get; } = new AndroidDeviceInfo();

        public static DevicePlatform Platform => Current.Platform;

        private sealed class AndroidDeviceInfo : IDeviceInfo
        {
            /// <summary>
            /// Fixed to Android on whatever machine runs the code.
            /// </summary>
            public DevicePlatform Platform => DevicePlatform.Android;
        }
    }

    public readonly record struct DisplayInfo(double Width, double Height, double Density);

    public interface IDeviceDisplay
    {
        DisplayInfo MainDisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>A 1080×2400 px phone screen at density 2.75.</summary>
        public static IDeviceDisplay Current { get; } = new PhoneDisplay();

        private sealed class PhoneDisplay : IDeviceDisplay
        {
            /// <summary>
            /// A fixed screen; MAUI reports the real display.
            /// </summary>
            public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.75);
        }
    }
}
