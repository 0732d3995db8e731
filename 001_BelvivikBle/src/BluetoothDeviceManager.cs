/*
 * Finds and connects BLE devices for the Buttplug server through the Plugin.BLE adapter taken from
 * the MAUI service container. StartScanning subscribes DeviceDiscovered, which passes on only
 * named devices that have a Bluetooth LE protocol configuration, and raises OnFoundDevice for
 * them. A caller then passes a device id to ConnectToDevice, which builds the device impl and its
 * wrapper, stores the result in ConnectedDevice and raises DeviceAdded. Only one connected device
 * is held, and a lost connection or Dispose disconnects it. A scan ends through StopScanning, the
 * adapter's 15 s timeout or the scan token's 30 s limit.
 */
using Buttplug.Core.Logging;
using Buttplug.Devices;
using Buttplug.Devices.Configuration;
using Buttplug.Server;
using Microsoft.Extensions.DependencyInjection;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Belvivik.Utility.Extensions;
using Belvivik.Utility;
using Belvivik.Utility.Services;
using EventArgs = System.EventArgs;

namespace Belvivik.Ble;

public class BluetoothDeviceManager : DeviceSubtypeManager, IDisposable
{
    /// <summary>
    /// 15000 ms is 15 s, so the adapter timeout normally ends a scan before the 30 s cancellation
    /// token in StartScanning does.
    /// </summary>
    private const int BluetoothScanTimeoutMs = 15000;
    public event EventHandler<DeviceEventArgs>? OnFoundDevice;

    /// <summary>
    /// Holds the ids of devices whose name matched no protocol factory, so later advertisements
    /// from them are skipped. Nothing shown clears the list, so it lasts as long as the manager.
    /// </summary>
    private readonly List<Guid> _seenAddresses;
    private readonly IAdapter _adapter;
    private bool _disposed;

    private IButtplugDevice? ConnectedDevice { get; set; }
    private CancellationTokenSource _scanCancellationSource;

    public BluetoothDeviceManager(IButtplugLogManager aLogManager) : base(aLogManager)
    {
        _seenAddresses = new List<Guid>();

        // Any null along this chain, such as no current app or no handler yet, leaves adapter null
        // and the constructor throws. The manager must therefore be created after the MAUI app has
        // its handler.
        var adapter = (Microsoft.Maui.Controls.Application.Current as Microsoft.Maui.IApplication)
            ?.Handler?.MauiContext
            ?.Services.GetRequiredService<IAdapter>();
        if (adapter is null)
        {
            throw new ApplicationException("Couldn't resolve required service IAdapter in the BluetoothDeviceManager constructor.");
        }
        _adapter = adapter;
        _adapter.ScanTimeout = BluetoothScanTimeoutMs;
        _adapter.ScanTimeoutElapsed += ScanTimeoutElapsed;
        _adapter.ScanMode = Plugin.BLE.Abstractions.Contracts.ScanMode.Balanced;
        _adapter.DeviceConnectionLost += DeviceConnectionLost;
    }

    public override bool IsScanning() => _adapter.IsScanning;

    public override void StartScanning()
    {
        // The guard keeps DeviceDiscovered from being subscribed twice while a scan is already
        // running.
        if (IsScanning() == false)
        {
            _scanCancellationSource?.Dispose();
            _scanCancellationSource = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            _adapter.DeviceDiscovered += DeviceDiscovered;
            // The scan task is not awaited, so StartScanning returns once the scan has been
            // started.
            _adapter.StartScanningForDevicesAsync(cancellationToken: _scanCancellationSource.Token).Forget();
        }
    }

    public override void StopScanning()
    {
        if (IsScanning())
        {
            // The handler is detached before the scan stops, so no discovery events arrive once
            // scanning has been reported as finished.
            _adapter.DeviceDiscovered -= DeviceDiscovered;
            _scanCancellationSource?.Cancel();
            _adapter.StopScanningForDevicesAsync().Forget();
            InvokeScanningFinished();
        }
    }

    public async Task<bool> ConnectToDevice(Guid deviceId, CancellationToken cancellationToken = default)
    {
        var (connected, device) = await AdapterConnectToDevice(deviceId, cancellationToken);

        // A device that comes back already in the Disconnected state also counts as a failure and
        // is disposed.
        if (!connected || device is null || device.State == DeviceState.Disconnected)
        {
            device?.Dispose();
            return false;
        }

        // The factory is looked up by the device's name alone. If no factory matches, the access
        // at 120 throws inside the try, so the raw device is disposed and the method returns
        // false.
        var deviceFactory = DeviceConfigurationManager.Manager.Find(new BluetoothLEProtocolConfiguration(device.Name));
        IButtplugDeviceImpl? deviceImpl = null;
        IButtplugDevice? createdDevice = null;

        try
        {
            deviceImpl = await BluetoothDevice.Create(LogManager,
                (deviceFactory.Config as BluetoothLEProtocolConfiguration)!,
                device);
            ConnectedDevice = createdDevice = await deviceFactory.CreateDevice(LogManager, deviceImpl);
            InvokeDeviceAdded(new DeviceAddedEventArgs(ConnectedDevice));
            return true;
        }
        catch (Exception ex)
        {
            BpLogger.Error($"Cannot connect to device {device.Name} {device.Id}: {ex.Message}");
            // Cleanup disconnects only one layer, the most complete one that exists: the wrapper,
            // then the device impl, then the raw adapter device. A device connected before stays.
            if (createdDevice != null)
            {
                createdDevice.Disconnect();
            }
            else
            {
                if (deviceImpl != null)
                {
                    deviceImpl.Disconnect();
                }
                else
                {
                    device.Dispose();
                }
            }

            return false;
        }
    }

    public void DisconnectFromDevice()
    {
        if (ConnectedDevice != null)
        {
            ConnectedDevice.Disconnect();
            ConnectedDevice = null;
        }
    }

    public void Dispose()
     => Dispose(disposing: true);

    /// <summary>
    /// _disposed turns repeated calls into no-ops. Only the managed cleanup runs, and only when
    /// disposing is true.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                this.DisconnectFromDevice();
                _adapter.DeviceDiscovered -= DeviceDiscovered;
                _adapter.ScanTimeoutElapsed -= ScanTimeoutElapsed;
                _adapter.DeviceConnectionLost -= DeviceConnectionLost;
            }
            _disposed = true;
        }
    }

    /// <summary>
    /// Connection errors and unexpected exceptions become (false, null), and unexpected ones are
    /// also reported when a crash service is registered. Cancellation is rethrown, so a caller of
    /// ConnectToDevice sees the cancellation rather than a false result.
    /// </summary>
    private async Task<(bool result, IDevice? device)> AdapterConnectToDevice(Guid deviceId, CancellationToken cancellationToken = default)
    {
        try
        {
            var device = await _adapter.ConnectToKnownDeviceAsync(deviceId, new ConnectParameters(), cancellationToken);
            return (true, device);
        }
        catch (DeviceConnectionException)
        {
            // ... could not connect to device
            return (false, null);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            ServiceHelper.GetService<ICrashlytics>()?.ReportNonFatalException(ex);
            return (false, null);
        }
    }

    private void DeviceDiscovered(object? sender, DeviceEventArgs e)
    {
        if (e.Device is null)
        {
            BpLogger.Debug("Null BLE advertisement received: skipping");
            return;
        }

        if (_seenAddresses.Contains(e.Device.Id))
        {
            BpLogger.Trace($"Ignoring advertisement for already connecting device: {e.Device} / {e.Device.Id}");
            return;
        }

        // An unnamed advertisement is skipped without recording its id, so a later advertisement
        // from the same device that carries a name is still checked.
        if (string.IsNullOrEmpty(e.Device.Name))
        {
            return;
        }

        var bluetoothLegacyInfo = new BluetoothLEProtocolConfiguration(e.Device.Name);
        var factoryCandidate = DeviceConfigurationManager.Manager.Find(bluetoothLegacyInfo);

        // The pattern also catches a null factory, because factoryCandidate?.Config is then null.
        if(factoryCandidate?.Config is not BluetoothLEProtocolConfiguration)
        {
            BpLogger.Debug("No usable device factory available for " + e.Device.Name + ".");
            _seenAddresses.Add(e.Device.Id);
            return;
        }

        // Supported devices are never added to _seenAddresses, so this event can fire again for
        // every advertisement from the same device.
        OnFoundDevice?.Invoke(this, e);
    }

    /// <summary>
    /// Here the adapter has ended the scan itself, so the only work left is to detach the handler
    /// and report the end. The token source stays until the next StartScanning disposes it.
    /// </summary>
    private void ScanTimeoutElapsed(object? sender, EventArgs e)
    {
        _adapter.DeviceDiscovered -= DeviceDiscovered;
        InvokeScanningFinished();
    }

    /// <summary>
    /// Any lost connection disconnects the held device, whichever device the event arguments name.
    /// </summary>
    private void DeviceConnectionLost(object? sender, DeviceErrorEventArgs e)
    {
        DisconnectFromDevice();
    }
}
