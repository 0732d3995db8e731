/*
 * Contract for BLE persistence: cached supported devices, known devices, the auto-reconnect
 * setting and the start time of the current device connection.
 */
using Belvivik.Ble.Storage.Models;
using Belvivik.Storage;

namespace Belvivik.Ble.Storage;

public interface IBleStorage : IStorage
{
    SupportedDevicesCacheModel CachedSupportedDevice { get; set; }
    IEnumerable<Ble.Models.KnownBluetoothDevice> KnownBluetoothDevices { get; set; }

    bool AutomaticallyReconnectBleDevice { get; set; }

    DateTime StartedBluetoothDeviceConnection { get; set; }
}
