/*
 * Contract of the app's Bluetooth service: scanning, connecting to and reconnecting with known
 * devices, disconnecting, and starting, restarting or stopping the service. Events report each
 * outcome, and state flags describe the current scan and connection.
 */
using Belvivik.Ble.Enums;
using Belvivik.Ble.Models;

namespace Belvivik.Ble;

public interface IBluetoothService
{
    event EventHandler? BluetoothTurnedOff;
    event EventHandler? ScanningFinnished;
    event EventHandler<ConnectionResult>? ConnectingFinnished;
    event EventHandler? ConnectingDifficulties;
    /// <summary>
    /// Carries why the connection ended: the user disconnected, the connection was lost, or
    /// reconnecting failed.
    /// </summary>
    event EventHandler<DisconnectReason>? DeviceDisconnected;

    KnownBluetoothDevice? ConnectedTo { get; }

    bool IsScanning { get; }

    bool IsConnected { get; }

    bool IsDeviceConnected { get; }

    KnownBluetoothDeviceCollection KnownBluetoothDevices { get; }

    BluetoothDeviceManager DeviceManager { get; }

    //--- scanning: ----------------------------------------------------------

    Task ScanForDevices();

    Task StopScanningForDevices();

    //--- connecting: --------------------------------------------------------

    Task<ConnectionResult> ConnectToDevice(KnownBluetoothDevice device, bool reconnectAttempt = false);

    Task<ConnectionResult> StartReconnecting();

    Task DisconnectFromDevice();

    Task CancelScanOrConnect();

    //--- service functions: -------------------------------------------------

    Task StartService();

    Task RestartService();

    Task StopService();
}
