// Stand-in for Google Play services tasks and Firebase (Analytics, Crashlytics, Installations).
// Analytics keeps each event with its bundle, Crashlytics each exception and log line, and
// Installations one random id per install, kept in the app data folder.
using Android.OS;
using Microsoft.Maui.Storage;

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        internal Task(System.Threading.Tasks.Task<Java.Lang.Object> work) => Work = work;

        internal System.Threading.Tasks.Task<Java.Lang.Object> Work { get; }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static async System.Threading.Tasks.Task<TResult> AsAsync<TResult>(this Android.Gms.Tasks.Task task) where TResult : Java.Lang.Object
            => (TResult)await task.Work;
    }
}

namespace Firebase.Analytics
{
    public record AnalyticsEvent(string Name, Bundle Parameters);

    public class FirebaseAnalytics : Java.Lang.Object
    {
        private static readonly FirebaseAnalytics Shared = new();
        private readonly List<AnalyticsEvent> _events = new();

        public static FirebaseAnalytics GetInstance(Android.Content.Context context) => Shared;

        /// <summary>Every logged event, oldest first.</summary>
        public IReadOnlyList<AnalyticsEvent> Events
        {
            get { lock (_events) return _events.ToList(); }
        }

        public void ClearEvents()
        {
            lock (_events) _events.Clear();
        }

        /// <summary>
        /// Events stay in memory and go nowhere, unlike Firebase, which uploads them.
        /// </summary>
        public void LogEvent(string name, Bundle parameters)
        {
            lock (_events) _events.Add(new AnalyticsEvent(name, parameters));
        }
    }
}

namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics : Java.Lang.Object
    {
        private readonly List<Java.Lang.Throwable> _exceptions = new();
        private readonly List<string> _logLines = new();

        public static FirebaseCrashlytics Instance { get; } = new();

        public IReadOnlyList<Java.Lang.Throwable> RecordedExceptions
        {
            get { lock (_exceptions) return _exceptions.ToList(); }
        }

        public IReadOnlyList<string> LogLines
        {
            get { lock (_logLines) return _logLines.ToList(); }
        }

        public void RecordException(Java.Lang.Throwable throwable)
        {
            // Kept in memory only, not reported anywhere.
            lock (_exceptions) _exceptions.Add(throwable);
        }

        public void Log(string message)
        {
            lock (_logLines) _logLines.Add(message);
        }
    }
}

namespace Firebase.Installations
{
    public class FirebaseInstallations : Java.Lang.Object
    {
        private static readonly object IdLock = new();

        public static FirebaseInstallations Instance { get; } = new();

        /// <summary>The id of this install: made once at random, then read from the app data folder.</summary>
        public Android.Gms.Tasks.Task GetId() => new(System.Threading.Tasks.Task.Run<Java.Lang.Object>(() =>
        {
            // The file lives in AppDataDirectory, so without BELVIVIK_APP_DATA each run gets a new
            // id.
            var path = Path.Combine(FileSystem.AppDataDirectory, "firebase_installation_id");
            lock (IdLock)
            {
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_'));
                }

                return new Java.Lang.String(File.ReadAllText(path));
            }
        }));
    }
}
