using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System.Globalization;
using System.Reflection;
using Belvivik.Storage;

namespace Belvivik.Remote.Storage {
    public class RemoteStorage : StorageBase, IRemoteStorage {
        /// <summary>Returns <see cref="DateTime.MinValue"/> when no remote session was started since the installation. Note: it will not be deleted after the remote session ends.</summary>
        public DateTime StartedRemoteSession {
            get => Preferences.Get(nameof(StartedRemoteSession), DateTime.MinValue, BackupExcludedSharedPrefPath);
            set => Preferences.Set(nameof(StartedRemoteSession), value, BackupExcludedSharedPrefPath);
        }

        /// <summary>Returns <see cref="DateTime.MinValue"/> when no remote session was started since the installation. Note: it will not be deleted after the remote session ends.</summary>
        public DateTime StartedRemoteSessionWithDevice {
            get => Preferences.Get(nameof(StartedRemoteSessionWithDevice), DateTime.MinValue, BackupExcludedSharedPrefPath);
            set => Preferences.Set(nameof(StartedRemoteSessionWithDevice), value, BackupExcludedSharedPrefPath);
        }

        public RemoteSessionSettingsModel? RemoteSessionSettings {
            get {
                string json = Preferences.Get(nameof(RemoteSessionSettings), string.Empty, BackupExcludedSharedPrefPath);
                // An empty string stands for no saved session, matching the setter, which writes
                // empty for null.
                if (!string.IsNullOrEmpty(json)) {
                    //This here depends on the RemoteSessionSettingsModel. If it changes over time, its properties must not be removed (can be obsolete in the worst case)
                    return JsonConvert.DeserializeObject<RemoteSessionSettingsModel>(json);
                }
                return null;
            }
            set => Preferences.Set(nameof(RemoteSessionSettings), value == null ? string.Empty : JsonConvert.SerializeObject(value), BackupExcludedSharedPrefPath);
        }

        /// <summary>
        /// The checks are independent, so an install older than 4.0.0 runs both migrations in
        /// order.
        /// </summary>
        public override void MigrateLatestChanges(Version previousAppVersion) {
            if (previousAppVersion < new Version(4,0,0)) {
                Migration1();
            }

            if (previousAppVersion < new Version(4, 0, 1)) {
                Migration2();
            }
        }

        private void Migration1() {
            // Reads from the default preferences file, not the backup-excluded one used by the
            // properties. Values stored as ticks are skipped, and text that does not parse becomes
            // MinValue.
            foreach (PropertyInfo prop in GetType().GetProperties().Where(prop => prop.PropertyType == typeof(DateTime) && prop.CanWrite)) {
                string currentValue = Preferences.Get(prop.Name, string.Empty);

                // Use round trip format DateTimeKind.Utc if it's a new timestamp.
                // If it was previously saved as ticks, it will be DateTimeKind.Local which is what the timestamps used before.
                // see https://docs.microsoft.com/en-us/dotnet/standard/base-types/standard-date-and-time-format-strings#the-round-trip-o-o-format-specifier
                if (!long.TryParse(currentValue, out _)) {
                    if (!DateTime.TryParse(currentValue, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime date))
                        date = DateTime.MinValue;

                    prop.SetValue(this, date);
                }
            }
        }

        private void Migration2() {
            // Clears saved session settings, so sessions stored by older versions are never
            // rejoined.
            RemoteSessionSettings = null;
        }
    }
}
