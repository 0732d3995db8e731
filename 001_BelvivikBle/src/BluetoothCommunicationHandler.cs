/*
 * Wraps one device client from the Buttplug client library and routes every command through a
 * write queue created for this handler. The capability properties check which command types the
 * device allows and read its motor counts from that command's feature count. Each send method is
 * void: it passes an async lambda to the queue, and the queue decides when that call runs and in
 * what order.
 */
using Buttplug.Client;
using Buttplug.Core.Messages;
using Belvivik.Ble.Helpers;

namespace Belvivik.Ble;

public class BluetoothCommunicationHandler
{
    private readonly ButtplugClientDevice _clientDevice;
    private readonly CommunicationWriteQueue _communicationWriteQueue;

    public BluetoothCommunicationHandler(ButtplugClientDevice clientDevice)
    {
        _clientDevice = clientDevice;
        _communicationWriteQueue = new CommunicationWriteQueue();
    }

    public bool CanSendVibrateCommand => _clientDevice.AllowedMessages.ContainsKey(typeof(VibrateCmd));
    public bool CanSendLinearCommand => _clientDevice.AllowedMessages.ContainsKey(typeof(LinearCmd));
    public bool CanSendRotateCommand => _clientDevice.AllowedMessages.ContainsKey(typeof(RotateCmd));
    /// <summary>
    /// A count is read only when the command type is allowed, so a device without that command
    /// reports 0 instead of throwing on the missing attributes.
    /// </summary>
    public int VibrationMotorCount => CanSendVibrateCommand ? (int)_clientDevice.GetMessageAttributes<VibrateCmd>().FeatureCount.Value : 0;
    public int LinearMotorCount => CanSendLinearCommand ? (int)_clientDevice.GetMessageAttributes<LinearCmd>().FeatureCount.Value : 0;
    public int RotationMotorCount => CanSendRotateCommand ? (int)_clientDevice.GetMessageAttributes<RotateCmd>().FeatureCount.Value : 0;

    public string DeviceName => _clientDevice.Name;

    /// <summary>
    /// The queue receives a lambda that wraps the device call, so the client call runs only when
    /// the queue invokes it, not when this method runs.
    /// </summary>
    public void SendVibrationCommand(IEnumerable<double> speed) => _communicationWriteQueue.RunWriteCommand(async () => await _clientDevice.SendVibrateCmd(speed));
    public void SendRotationCommand(IEnumerable<(double, bool)> commands) => _communicationWriteQueue.RunWriteCommand(async () => await _clientDevice.SendRotateCmd(commands));
    public void SendLinearCommand(IEnumerable<(uint, double)> commands) => _communicationWriteQueue.RunWriteCommand(async () => await _clientDevice.SendLinearCmd(commands));
    public void StopCommand() => _communicationWriteQueue.RunWriteCommand(async () => await _clientDevice.StopDeviceCmd());
}
