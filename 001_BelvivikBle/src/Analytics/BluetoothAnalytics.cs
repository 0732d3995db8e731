/*
 * Turns Bluetooth scan and connection moments into named analytics events, most of them carrying
 * the device name, and passes them to the injected analytics service. The connect call writes the
 * current time into the BLE storage, and the disconnect call reads it back, so the disconnect
 * event can report how many minutes the connection lasted. A duration appears only when a connect
 * was logged before the disconnect.
 */
using Belvivik.Ble.Enums;
using Belvivik.Utility.Services;
using Belvivik.Storage;

namespace Belvivik.Ble.Analytics;

public class BluetoothAnalytics : IBluetoothAnalytics
{
    private readonly Storage.IBleStorage _settings;
    private readonly IAnalyticsService _analytics;

    public BluetoothAnalytics(IAnalyticsService analytics, IEnumerable<IStorage> storages)
    {
        // Picks the BLE storage out of all registered storages; the connect time is kept there
        // rather than in a field of this class.
        _settings = storages.GetStorage<Storage.IBleStorage>();
        _analytics = analytics;
    }

    public void LogConnectedToBluetoothDevice(string deviceName)
    {
        _settings.StartedBluetoothDeviceConnection = DateTime.Now;
        _analytics.LogEvent("bluetooth_device_connected", new Dictionary<string, object> { { "device_name", deviceName } });
    }

    public void LogDisconnectedFromBluetoothDevice(string deviceName, DisconnectReason reason)
    {
        Dictionary<string, object> parameters = new()
        {
            { "device_name", deviceName },
            { "reason", reason.ToString() }
        };

        // Only a recorded start gives a duration: a connect 30 minutes before the disconnect adds
        // 30.0. Resetting to MinValue keeps a second disconnect without a new connect from
        // reporting a stale duration.
        if (_settings.StartedBluetoothDeviceConnection > DateTime.MinValue)
        {
            parameters.Add("connection_duration", (DateTime.Now - _settings.StartedBluetoothDeviceConnection).TotalMinutes);
            _settings.StartedBluetoothDeviceConnection = DateTime.MinValue;
        }

        _analytics.LogEvent("bluetooth_device_disconnected", parameters);
    }

    public void LogStartDeviceScan()
    {
        _analytics.LogEvent("bluetooth_started_scan", null);
    }

    public void LogScanFoundDevice(string deviceName)
    {
        _analytics.LogEvent("bluetooth_scan_found_device", new Dictionary<string, object> { { "device_name", deviceName } });
    }

    public void LogScanCanceledByUser()
    {
        _analytics.LogEvent("bluetooth_scan_canceled", null);
    }
}
