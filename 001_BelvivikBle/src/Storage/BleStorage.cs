/*
 * Persists BLE data: the supported-device and known-device lists as JSON files in the app cache
 * directory, and two settings in MAUI Preferences. Each file is read at most once, on first
 * access, through a Lazy. Setters write the file first and then, if it was already loaded, update
 * the cached object in place, so references handed out earlier see the new values. A migration
 * rewrites DateTime preferences from before version 4.0.0 through their property setters.
 */
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Belvivik.Ble.Storage.Models;
using Belvivik.Storage;

namespace Belvivik.Ble.Storage;

public class BleStorage : StorageBase, IBleStorage
{
    private const string SupportedDeviceCacheFileName = "SupportedDevicesCache.txt";
    private const string KnownDeviceCacheFileName = "KnownBleDevices.txt";

    /// <summary>
    /// A missing file yields an empty model; no file is created until the setter runs.
    /// </summary>
    private readonly Lazy<SupportedDevicesCacheModel> _lazySupportedDevicesCache = new(() => File.Exists(Path.Combine(FileSystem.CacheDirectory, SupportedDeviceCacheFileName))
                                                                                                 ? JsonConvert.DeserializeObject<SupportedDevicesCacheModel>(File.ReadAllText(Path.Combine(FileSystem.CacheDirectory, SupportedDeviceCacheFileName)))!
                                                                                                 : new SupportedDevicesCacheModel());

    private readonly Lazy<List<Ble.Models.KnownBluetoothDevice>> _lazyKnownDevicesCache = new(() => File.Exists(Path.Combine(FileSystem.CacheDirectory, KnownDeviceCacheFileName))
                                                                                                    ? JsonConvert.DeserializeObject<List<Ble.Models.KnownBluetoothDevice>>(File.ReadAllText(Path.Combine(FileSystem.CacheDirectory, KnownDeviceCacheFileName)))!
                                                                                                    : []);

    public SupportedDevicesCacheModel CachedSupportedDevice
    {
        get => _lazySupportedDevicesCache.Value;
        set
        {
            File.WriteAllText(Path.Combine(FileSystem.CacheDirectory, SupportedDeviceCacheFileName), JsonConvert.SerializeObject(value));

            // If nothing was loaded yet, the next read picks up the file just written, so no
            // in-memory update is needed.
            if (_lazySupportedDevicesCache.IsValueCreated)
            {
                _lazySupportedDevicesCache.Value.CacheCreated = value.CacheCreated;
                _lazySupportedDevicesCache.Value.Data = value.Data;
            }
        }
    }

    public IEnumerable<Ble.Models.KnownBluetoothDevice> KnownBluetoothDevices
    {
        get => _lazyKnownDevicesCache.Value;
        set
        {
            // The file is written before memory, so if the write throws, the cached list stays
            // unchanged.
            File.WriteAllText(Path.Combine(FileSystem.CacheDirectory, KnownDeviceCacheFileName), JsonConvert.SerializeObject(value));

            if (_lazyKnownDevicesCache.IsValueCreated)
            {
                // Clearing and refilling keeps the list instance that the getter returned to
                // earlier callers.
                _lazyKnownDevicesCache.Value.Clear();
                _lazyKnownDevicesCache.Value.AddRange(value);
            }
        }
    }

    public bool AutomaticallyReconnectBleDevice
    {
        // Defaults to true when never set; stored in a named preference share.
        get => Preferences.Get(nameof(AutomaticallyReconnectBleDevice), true, "vibratosettings");
        set => Preferences.Set(nameof(AutomaticallyReconnectBleDevice), value, "vibratosettings");
    }

    public DateTime StartedBluetoothDeviceConnection
    {
        // DateTime.MinValue means no connection start is recorded, and BluetoothAnalytics checks
        // for exactly this value.
        get => Preferences.Get(nameof(StartedBluetoothDeviceConnection), DateTime.MinValue, BackupExcludedSharedPrefPath);
        set => Preferences.Set(nameof(StartedBluetoothDeviceConnection), value, BackupExcludedSharedPrefPath);
    }

    //--- migration methods: -------------------------------------------------

    public override void MigrateLatestChanges(Version previousAppVersion)
    {
        // A previous version of 4.0.0 or newer skips the migration.
        if (previousAppVersion < new Version(4, 0, 0))
        {
            Migration1();
        }
    }

    private void Migration1()
    {
        // Visits each public writable DateTime property of this instance,
        // StartedBluetoothDeviceConnection among them.
        foreach (PropertyInfo propertyInfo in GetType()
                                              .GetProperties()
                                              .Where(prop => prop.PropertyType == typeof(DateTime) && prop.CanWrite))
        {
            string value = Preferences.Get(propertyInfo.Name, string.Empty);

            // Text that parses as a long is left untouched; other text is parsed as an
            // invariant-culture date read as local time, or becomes MinValue, and is then written
            // back through the property setter.
            if (!long.TryParse(value, out _))
            {
                if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime date))
                {
                    date = DateTime.MinValue;
                }

                propertyInfo.SetValue(this, date);
            }
        }
    }
}
