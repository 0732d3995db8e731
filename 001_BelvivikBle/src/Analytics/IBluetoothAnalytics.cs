/*
 * Declares the Bluetooth analytics events as an extension of the general analytics contract:
 * connect, disconnect with its reason, scan start, device found and user cancel.
 */
using Belvivik.Ble.Enums;
using Belvivik.Utility.Services;

namespace Belvivik.Ble.Analytics;

public interface IBluetoothAnalytics : IAnalytics
{
    void LogConnectedToBluetoothDevice(string deviceName);

    void LogDisconnectedFromBluetoothDevice(string deviceName, DisconnectReason reason);

    void LogStartDeviceScan();

    void LogScanFoundDevice(string deviceName);

    void LogScanCanceledByUser();
}
