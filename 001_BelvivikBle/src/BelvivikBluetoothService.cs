/*
 * Connects the app to supported Bluetooth toys through a Buttplug BluetoothDeviceManager and
 * passes a connected toy to the vibrator service as its device. StartService creates the manager
 * and the known-device list and attaches the handlers, so scanning and connecting need it to have
 * run first. Each device found by a scan is added to the known list by address. ConnectToDevice
 * connects by address, and the manager's DeviceAdded then wraps the toy as the vibrator service's
 * device. A user disconnect or a lost link clears ConnectedTo and hands null to the vibrator
 * service; a lost link may also start a reconnect to the last device.
 */
using Buttplug.Client;
using Buttplug.Core.Logging;
using Buttplug.Server;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Belvivik.Ble.Analytics;
using Belvivik.Ble.Enums;
using Belvivik.Ble.Models;
using Belvivik.Ble.Storage;
using Belvivik.Ble.Storage.Models;
using Belvivik.Ble.VibrationDevices;
using Belvivik.Storage;
using Belvivik.Utility.Services;
using Belvivik.Vibration;

namespace Belvivik.Ble;

/// <summary>
/// Scans for supported toys, connects one at a time and hands it to the vibrator service as its
/// device; a lost link falls back to the phone's vibrator and, when the user allows it, reconnects.
/// </summary>
public class BelvivikBluetoothService : IBluetoothService
{
    /// <summary>
    /// A connection attempt still running after this long is reported as having difficulties.
    /// </summary>
    private static readonly TimeSpan ConnectingDifficultiesDelay = TimeSpan.FromSeconds(3);

    private readonly IBluetoothLE _bluetoothLE;
    private readonly IVibratorService _vibratorService;
    private readonly IBleStorage _storage;
    private readonly IBluetoothAnalytics _analytics;
    private readonly IRestApiService _restApiService;
    private readonly ICrashlytics _crashlytics;

    /// <summary>
    /// Set only while a ConnectToDevice call is running, so CancelScanOrConnect can cancel it; it
    /// is null at all other times.
    /// </summary>
    private CancellationTokenSource? _connectCancellation;
    /// <summary>
    /// The device StartReconnecting retries. A lost link leaves it set, since that handler clears
    /// only ConnectedTo, but a user disconnect clears it, so StartReconnecting then returns Failed.
    /// </summary>
    private KnownBluetoothDevice? _lastConnectedDevice;

    public BelvivikBluetoothService(IBluetoothLE bluetoothLE, IVibratorService vibratorService, IEnumerable<IStorage> storages,
        IEnumerable<IAnalytics> analytics, IRestApiService restApiService, ICrashlytics crashlytics)
    {
        _bluetoothLE = bluetoothLE;
        _vibratorService = vibratorService;
        // GetStorage throws InvalidOperationException when no IBleStorage is registered, so
        // construction fails in that case.
        _storage = storages.GetStorage<IBleStorage>();
        _analytics = analytics.GetAnalytics<IBluetoothAnalytics>();
        _restApiService = restApiService;
        _crashlytics = crashlytics;
    }

    //--- events: ------------------------------------------------------------

    public event EventHandler? BluetoothTurnedOff;
    public event EventHandler? ScanningFinnished;
    public event EventHandler<ConnectionResult>? ConnectingFinnished;
    public event EventHandler? ConnectingDifficulties;
    public event EventHandler<DisconnectReason>? DeviceDisconnected;

    //--- properties: --------------------------------------------------------

    public KnownBluetoothDevice? ConnectedTo { get; private set; }

    /// <summary>
    /// False before StartService, while DeviceManager is still null.
    /// </summary>
    public bool IsScanning => DeviceManager?.IsScanning() ?? false;

    /// <summary>
    /// True while the service runs, between StartService and StopService.
    /// </summary>
    public bool IsConnected { get; private set; }

    /// <summary>
    /// Tracks the toy link, not the service: it turns false on disconnect or link loss while
    /// IsConnected stays true.
    /// </summary>
    public bool IsDeviceConnected => ConnectedTo is not null;

    public KnownBluetoothDeviceCollection KnownBluetoothDevices { get; private set; } = null!;

    public BluetoothDeviceManager DeviceManager { get; private set; } = null!;

    //--- scanning: ----------------------------------------------------------

    public Task ScanForDevices()
    {
        // With Bluetooth off, only the event is raised: no scan starts and no scan is logged.
        if (_bluetoothLE.State != BluetoothState.On)
        {
            BluetoothTurnedOff?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        _analytics.LogStartDeviceScan();
        // Found devices arrive later through DeviceManager_OnFoundDevice and ScanningFinished; the
        // returned task is already complete.
        DeviceManager.StartScanning();
        return Task.CompletedTask;
    }

    public Task StopScanningForDevices()
    {
        DeviceManager?.StopScanning();
        return Task.CompletedTask;
    }

    //--- connecting: --------------------------------------------------------

    /// <summary>
    /// Stops scanning, connects, and on success the toy becomes the vibrator service's device (on
    /// the manager's DeviceAdded). CancelScanOrConnect ends the attempt as Canceled.
    /// </summary>
    public async Task<ConnectionResult> ConnectToDevice(KnownBluetoothDevice device, bool reconnectAttempt = false)
    {
        await StopScanningForDevices();

        using var connectCancellation = new CancellationTokenSource();
        using var difficultiesCancellation = new CancellationTokenSource();
        // Published so CancelScanOrConnect can reach it. The finally resets the field before the
        // using declarations dispose both sources at the end of the method.
        _connectCancellation = connectCancellation;
        // The event fires only if the 3 s delay finishes before the finally cancels it;
        // OnlyOnRanToCompletion drops the continuation once the delay is canceled. For example, a
        // 5 s connect raises ConnectingDifficulties once, at 3 s, and a 1 s connect raises
        // nothing.
        _ = Task.Delay(ConnectingDifficultiesDelay, difficultiesCancellation.Token)
            .ContinueWith(_ => ConnectingDifficulties?.Invoke(this, EventArgs.Empty), TaskContinuationOptions.OnlyOnRanToCompletion);

        ConnectionResult result;
        try
        {
            // The manager's bool maps to Success or Failed, and a canceled token becomes Canceled.
            // Any other exception leaves the method after the finally, and ConnectingFinnished is
            // not raised.
            result = await DeviceManager.ConnectToDevice(device.BluetoothAddress, connectCancellation.Token) ? ConnectionResult.Success : ConnectionResult.Failed;
        }
        catch (OperationCanceledException)
        {
            result = ConnectionResult.Canceled;
        }
        finally
        {
            difficultiesCancellation.Cancel();
            _connectCancellation = null;
        }

        if (result == ConnectionResult.Success)
        {
            // Only ConnectedTo is set here; the toy becomes the vibrator service's device
            // separately, in DeviceManager_DeviceAdded.
            ConnectedTo = device;
            _lastConnectedDevice = device;
            _analytics.LogConnectedToBluetoothDevice(device.Name);
        }

        // Raised for every result, including Canceled.
        ConnectingFinnished?.Invoke(this, result);
        return result;
    }

    public async Task<ConnectionResult> StartReconnecting()
    {
        if (_lastConnectedDevice is null)
        {
            return ConnectionResult.Failed;
        }

        // Runs the whole connect path again, so ConnectingDifficulties and ConnectingFinnished
        // fire as they do for a first connect.
        return await ConnectToDevice(_lastConnectedDevice, reconnectAttempt: true);
    }

    public Task DisconnectFromDevice()
    {
        // Does nothing when no toy is connected, so a second call, or the one from StopService,
        // raises no further event.
        if (ConnectedTo is KnownBluetoothDevice device)
        {
            ConnectedTo = null;
            _lastConnectedDevice = null;
            // The toy is stopped as the vibrator service lets go of it, before its link closes.
            _vibratorService.SetDevice(null!);
            DeviceManager.DisconnectFromDevice();
            _analytics.LogDisconnectedFromBluetoothDevice(device.Name, DisconnectReason.UserDisconnected);
            DeviceDisconnected?.Invoke(this, DisconnectReason.UserDisconnected);
        }

        return Task.CompletedTask;
    }

    public Task CancelScanOrConnect()
    {
        // A scan stop is logged as a user cancel only when a scan is actually running.
        if (IsScanning)
        {
            _analytics.LogScanCanceledByUser();
            DeviceManager.StopScanning();
        }

        // Cancels a running ConnectToDevice, which then returns Canceled; with no attempt running
        // the field is null and nothing happens.
        _connectCancellation?.Cancel();
        return Task.CompletedTask;
    }

    //--- service functions: -------------------------------------------------

    /// <summary>
    /// Refreshes the supported-device cache when the server answers with entries, then loads the
    /// known devices and starts the device manager.
    /// </summary>
    public async Task StartService()
    {
        // A second start returns early; otherwise it would attach every handler twice and replace
        // DeviceManager.
        if (IsConnected)
        {
            return;
        }

        var supportedDevices = await _restApiService.GetSupportedBluetoothDeviceList<BrandDeviceModel>();
        // An empty answer leaves the earlier cache in place rather than overwriting it.
        if (supportedDevices.Count > 0)
        {
            _storage.CachedSupportedDevice = new SupportedDevicesCacheModel { CacheCreated = DateTime.Now, Data = supportedDevices };
        }

        KnownBluetoothDevices = new KnownBluetoothDeviceCollection(_storage);
        DeviceManager = new BluetoothDeviceManager(new ButtplugLogManager());
        DeviceManager.OnFoundDevice += DeviceManager_OnFoundDevice;
        DeviceManager.ScanningFinished += DeviceManager_ScanningFinished;
        DeviceManager.DeviceAdded += DeviceManager_DeviceAdded;
        // Bluetooth state changes and link losses come from the Plugin.BLE adapter, not from the
        // device manager.
        _bluetoothLE.StateChanged += BluetoothLE_StateChanged;
        _bluetoothLE.Adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
        IsConnected = true;
    }

    public async Task RestartService()
    {
        await StopService();
        await StartService();
    }

    public async Task StopService()
    {
        if (!IsConnected)
        {
            return;
        }

        // The scan and the toy link end while the handlers are still attached, so
        // DisconnectFromDevice still raises DeviceDisconnected with UserDisconnected.
        await StopScanningForDevices();
        await DisconnectFromDevice();
        _bluetoothLE.StateChanged -= BluetoothLE_StateChanged;
        _bluetoothLE.Adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLost;
        DeviceManager.OnFoundDevice -= DeviceManager_OnFoundDevice;
        DeviceManager.ScanningFinished -= DeviceManager_ScanningFinished;
        DeviceManager.DeviceAdded -= DeviceManager_DeviceAdded;
        DeviceManager.Dispose();
        IsConnected = false;
    }

    //--- event handlers: ----------------------------------------------------

    private void DeviceManager_OnFoundDevice(object? sender, DeviceEventArgs e)
    {
        _analytics.LogScanFoundDevice(e.Device!.Name);
        // Devices are matched by address, so a toy seen in several scans is added once and keeps
        // the name from its first sighting.
        if (KnownBluetoothDevices.All(known => known.BluetoothAddress != e.Device.Id))
        {
            KnownBluetoothDevices.Add(new KnownBluetoothDevice { Name = e.Device.Name, BluetoothAddress = e.Device.Id });
        }
    }

    private void DeviceManager_ScanningFinished(object? sender, EventArgs e) => ScanningFinnished?.Invoke(this, EventArgs.Empty);

    private void DeviceManager_DeviceAdded(object? sender, DeviceAddedEventArgs e)
    {
        // Every DeviceAdded builds a new handler and device, which replace whatever device the
        // vibrator service held.
        var communication = new BluetoothCommunicationHandler(new ButtplugClientDevice(e.Device));
        _vibratorService.SetDevice(new BluetoothVibratorDevice(communication));
    }

    private void BluetoothLE_StateChanged(object? sender, BluetoothStateChangedArgs e)
    {
        // Only the change to Off is handled; turning Bluetooth back on raises nothing.
        if (e.NewState == BluetoothState.Off)
        {
            DeviceManager.StopScanning();
            BluetoothTurnedOff?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The phone's vibrator takes over; with automatic reconnect on, the toy is tried again.
    /// </summary>
    private async void Adapter_DeviceConnectionLost(object? sender, DeviceErrorEventArgs e)
    {
        // Ignores the loss when no toy is connected or when the lost device's Id differs from the
        // connected toy's address.
        if (ConnectedTo is not KnownBluetoothDevice device || e.Device?.Id != device.BluetoothAddress)
        {
            return;
        }

        // An async void handler cannot pass an exception back to the adapter, so any failure here,
        // reconnecting included, is reported as non-fatal.
        try
        {
            ConnectedTo = null;
            _vibratorService.SetDevice(null!);
            _analytics.LogDisconnectedFromBluetoothDevice(device.Name, DisconnectReason.LostConnection);
            DeviceDisconnected?.Invoke(this, DisconnectReason.LostConnection);

            // The && short-circuits: with automatic reconnect off, only LostConnection is
            // reported. With it on, a Failed or Canceled reconnect also reports
            // ReconnectionFailed, while Success reports nothing more because ConnectToDevice sets
            // ConnectedTo again.
            if (_storage.AutomaticallyReconnectBleDevice && await StartReconnecting() != ConnectionResult.Success)
            {
                _analytics.LogDisconnectedFromBluetoothDevice(device.Name, DisconnectReason.ReconnectionFailed);
                DeviceDisconnected?.Invoke(this, DisconnectReason.ReconnectionFailed);
            }
        }
        catch (Exception ex)
        {
            _crashlytics.ReportNonFatalException(ex);
        }
    }
}
