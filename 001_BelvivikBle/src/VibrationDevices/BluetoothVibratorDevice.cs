/*
 * Drives a Bluetooth device as a vibrator, creating one motor for each vibration and rotation
 * channel the communication handler reports, all ticking on one EngineSynchronizer. After each
 * tick that changed something, it reads each motor's pattern and amplitude, builds one speed array
 * per motor kind, and sends an array only when it differs from the last one sent. Start, Resume
 * and suppression empty those caches so the next send is not skipped, and Pause, Stop and
 * suppression send a stop command.
 */
using Belvivik.Vibration.Core;
using Belvivik.Vibration.Core.EventArgs;
using Belvivik.Vibration.Devices;
using Belvivik.Vibration.Motors;
using Belvivik.Vibration.Patterns;

namespace Belvivik.Ble.VibrationDevices;

public class BluetoothVibratorDevice : DeviceBase
{
    private readonly BluetoothCommunicationHandler _bluetoothCommunication;
    private readonly EngineSynchronizer _engineSynchronizer;

    /// <summary>
    /// Last vibration speeds sent; emptied on start, resume and suppression so the next computed
    /// speeds always differ and are sent again.
    /// </summary>
    private double[] VibratorSpeedCache { get; set; } = [];

    /// <summary>
    /// Last rotation speeds sent; emptied like the vibration cache, and a
    /// rotation command goes out only when the new array differs element by element.
    /// </summary>
    private (double Speed, bool Direction)[] RotatorSpeedCache { get; set; } = [];

    //--- constructors: ------------------------------------------------------

    public BluetoothVibratorDevice(BluetoothCommunicationHandler bluetoothCommunication)
    {
        _bluetoothCommunication = bluetoothCommunication;
        _engineSynchronizer = new EngineSynchronizer();
        Init();
    }

    //--- properties: --------------------------------------------------------

    public override string Name
    {
        get => _bluetoothCommunication.DeviceName;
        // The name always comes from the Bluetooth connection and cannot be set.
        set => throw new NotSupportedException();
    }

    //--- methods: -----------------------------------------------------------

    public override void Start()
    {
        // Clearing the caches before the first send forces fresh commands even if speeds match the
        // previous session.
        VibratorSpeedCache = [];
        RotatorSpeedCache = [];
        // base.Start runs before the first send, because SendVibrationCommand sends nothing unless
        // the device reports running and not paused.
        base.Start();
        SendVibrationCommand();
        _engineSynchronizer.Start();
    }

    public override void Resume()
    {
        base.Resume();
        VibratorSpeedCache = [];
        RotatorSpeedCache = [];
        // Nothing is sent here; the cleared caches make the first tick with changes after resuming
        // send the speeds.
        _engineSynchronizer.Resume();
    }

    public override void Pause()
    {
        base.Pause();
        _engineSynchronizer.Pause();
        // SendVibrationCommand sends nothing while paused, so this stop command is what halts the
        // motors.
        _bluetoothCommunication.StopCommand();
    }

    public override void Stop()
    {
        base.Stop();
        _engineSynchronizer.Stop();
        _bluetoothCommunication.StopCommand();
    }

    public override bool SuppressDevice(bool suppress)
    {
        base.SuppressDevice(suppress);

        if (suppress)
        {
            // Suppression only zeroes speeds in later commands; the stop here halts the device at
            // once, and the emptied caches send the speeds again once it is unsuppressed.
            VibratorSpeedCache = [];
            RotatorSpeedCache = [];
            _bluetoothCommunication.StopCommand();
        }

        // Returns the requested state exactly as passed in.
        return suppress;
    }

    private void Init()
    {
        // Subscribed before the motors are created; every motor shares this synchronizer, so one
        // AfterTick covers all channels.
        _engineSynchronizer.AfterTick += EngineSynchronizer_AfterTick;
        CreateVibrationMotors();
        CreateLinearMotors();
        CreateRotationMotors();
    }

    private void CreateVibrationMotors()
    {
        for (int i = 0; i < _bluetoothCommunication.VibrationMotorCount; i++)
        {
            // Motors of each kind are added in channel order, so the i-th motor of a kind, found
            // with ElementAt in SendVibrationCommand, feeds slot i of that kind's command.
            AddMotor(new BleVibrationMotor(_engineSynchronizer));
        }
    }

    private void CreateLinearMotors()
    {
        for (int i = 0; i < _bluetoothCommunication.LinearMotorCount; i++)
        {
        }
    }

    private void CreateRotationMotors()
    {
        for (int i = 0; i < _bluetoothCommunication.RotationMotorCount; i++)
        {
            AddMotor(new BleRotationMotor(_engineSynchronizer));
        }
    }

    private void SendVibrationCommand()
    {
        // Also returns when every motor is suppressed; a partly suppressed device still sends,
        // with zero for each suppressed motor.
        if (!IsVibratorRunning || IsVibratorPaused || Motors.All(motor => motor.SuppressDeviceMotor))
        {
            return;
        }

        double[] vibratorSpeeds = _bluetoothCommunication.VibrationMotorCount > 0
                                      ? new double[_bluetoothCommunication.VibrationMotorCount]
                                      : [];
        (double Speed, bool Direction)[] rotatorSpeeds = _bluetoothCommunication.RotationMotorCount > 0
                                                             ? new (double Speed, bool Direction)[_bluetoothCommunication.RotationMotorCount]
                                                             : [];

        for (int i = 0; i < vibratorSpeeds.Length; i++)
        {
            BleVibrationMotor motor = Motors.OfType<BleVibrationMotor>().ElementAt(i);
            // Scales amplitude by 1/255 and rounds to three decimals: 255 gives 1.0, and 128 gives
            // 0.50196, sent as 0.502. An off pattern step or a suppressed motor gives 0.
            vibratorSpeeds[i] = motor.CurrentPatternValue && !motor.SuppressDeviceMotor
                                    ? Math.Round(motor.CurrentAmplitudeValue / 255.0d, 3, MidpointRounding.AwayFromZero)
                                    : 0.0d;
        }

        for (int i = 0; i < rotatorSpeeds.Length; i++)
        {
            BleRotationMotor motor = Motors.OfType<BleRotationMotor>().ElementAt(i);

            // Direction true means clockwise; a motor with no direction, or a suppressed one, gets
            // speed 0 with direction true.
            rotatorSpeeds[i] = motor.CurrentPatternValue != RotatorDirection.None && !motor.SuppressDeviceMotor
                                   ? (Math.Round(motor.CurrentAmplitudeValue / 255.0d, 3, MidpointRounding.AwayFromZero), motor.CurrentPatternValue == RotatorDirection.Clockwise)
                                   : (0.0d, true);
        }

        // Two ticks with equal speeds produce one command, and a device without vibration motors
        // never sends this command.
        if (vibratorSpeeds.Length != 0 && !vibratorSpeeds.SequenceEqual(VibratorSpeedCache))
        {
            VibratorSpeedCache = vibratorSpeeds;
            _bluetoothCommunication.SendVibrationCommand(vibratorSpeeds);
        }

        // Tuples compare by value, so the array is resent only when some speed or direction
        // differs.
        if (rotatorSpeeds.Length != 0 && !rotatorSpeeds.SequenceEqual(RotatorSpeedCache))
        {
            RotatorSpeedCache = rotatorSpeeds;
            _bluetoothCommunication.SendRotationCommand(rotatorSpeeds);
        }
    }

    //--- Tick for the Engine: -----------------------------------------------

    private void EngineSynchronizer_AfterTick(object? sender, SynchronizerAfterTickEventArgs e)
    {
        if (!e.ChangesOccured)
        {
            return;
        }

        SendVibrationCommand();
    }

    //--- dispose methods: ---------------------------------------------------

    protected override void Dispose(bool disposing)
    {
        // Unhooks and disposes the synchronizer only once, and only on explicit disposal, before
        // base.Dispose runs.
        if (!_disposed)
        {
            if (disposing)
            {
                _engineSynchronizer.AfterTick -= EngineSynchronizer_AfterTick;
                _engineSynchronizer.Dispose();
            }
        }

        base.Dispose(disposing);
    }

    protected override void EnsureNotDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(BluetoothVibratorDevice));
        }
    }
}
