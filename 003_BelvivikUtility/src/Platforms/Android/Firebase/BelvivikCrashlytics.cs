/*
 * Forwards non-fatal errors to Firebase Crashlytics: exceptions are wrapped as Java throwables and
 * recorded, while plain messages are only logged.
 */
using Firebase.Crashlytics;
using Belvivik.Utility.Services;
using Exception = System.Exception;
using Throwable = Java.Lang.Throwable;

namespace Belvivik.Utility.Platforms.Android.Firebase
{
    public class BelvivikCrashlytics : ICrashlytics
    {
        public void ReportNonFatalException(Exception ex)
        {
            FirebaseCrashlytics.Instance.RecordException(Throwable.FromException(ex));
        }

        /// <summary>
        /// Adds a log line, not a recorded exception.
        /// </summary>
        public void ReportNonFatalException(string message)
        {
            FirebaseCrashlytics.Instance.Log(message);
        }
    }
}
