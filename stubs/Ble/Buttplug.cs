// Stand-in for Buttplug: logging, the device subtype manager base, the device configuration table
// (toy names with their vibrate/rotate/linear motor counts), the devices built on a BLE link, and
// the client device whose commands are written to the stand-in toy.
using Buttplug.Core.Logging;
using Buttplug.Core.Messages;
using Buttplug.Devices;
using Buttplug.Devices.Configuration;
using Buttplug.Server;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;

namespace Buttplug.Core.Logging
{
    public interface IButtplugLog
    {
        void Error(string message);

        void Debug(string message);

        void Trace(string message);
    }

    public interface IButtplugLogManager
    {
        IButtplugLog GetLogger(Type type);
    }

    /// <summary>Writes errors to standard error and drops the chattier levels.</summary>
    public class ButtplugLogManager : IButtplugLogManager
    {
        public IButtplugLog GetLogger(Type type) => new Log(type.Name);

        private sealed class Log(string source) : IButtplugLog
        {
            public void Error(string message) => Console.Error.WriteLine($"[{source}] {message}");

            public void Debug(string message)
            {
            }

            public void Trace(string message)
            {
            }
        }
    }
}

namespace Buttplug.Core.Messages
{
    public class VibrateCmd
    {
    }

    public class RotateCmd
    {
    }

    public class LinearCmd
    {
    }

    public class MessageAttributes
    {
        public uint? FeatureCount { get; init; }
    }
}

namespace Buttplug.Devices.Configuration
{
    public interface IProtocolConfiguration
    {
    }

    public class BluetoothLEProtocolConfiguration(string name) : IProtocolConfiguration
    {
        public string Name { get; } = name;
    }

    /// <summary>A toy model from the table: its motor counts, and how to build its device.</summary>
    public class ProtocolDeviceFactory(BluetoothLEProtocolConfiguration config, int vibrators, int rotators, int linears)
    {
        public IProtocolConfiguration Config { get; } = config;

        public Task<IButtplugDevice> CreateDevice(IButtplugLogManager logManager, IButtplugDeviceImpl deviceImpl)
            => Task.FromResult<IButtplugDevice>(new ButtplugDevice(deviceImpl, vibrators, rotators, linears));
    }

    /// <summary>The toys the stand-in knows, the same as the stand-in server's supported list.</summary>
    public class DeviceConfigurationManager
    {
        private static readonly (string Name, int Vibrators, int Rotators, int Linears)[] Table =
        [
            ("Solo", 1, 0, 0),
            ("Duo", 2, 0, 0),
            ("Twister", 1, 1, 0)
        ];

        public static DeviceConfigurationManager Manager { get; } = new();

        /// <summary>The factory for a toy by its advertised name, or null for a name not in the table.</summary>
        public ProtocolDeviceFactory? Find(IProtocolConfiguration configuration)
        {
            if (configuration is not BluetoothLEProtocolConfiguration bluetooth)
            {
                return null;
            }

            var row = Table.FirstOrDefault(row => row.Name == bluetooth.Name);
            return row.Name is null ? null : new ProtocolDeviceFactory(bluetooth, row.Vibrators, row.Rotators, row.Linears);
        }
    }
}

namespace Buttplug.Devices
{
    public interface IButtplugDeviceImpl
    {
        string Name { get; }

        void Disconnect();
    }

    public interface IButtplugDevice
    {
        string Name { get; }

        void Disconnect();
    }

    /// <summary>The Buttplug side of a connected BLE toy.</summary>
    public class BluetoothDevice : IButtplugDeviceImpl
    {
        private BluetoothDevice(Plugin.BLE.Abstractions.Contracts.IDevice device) => Device = device;

        public string Name => Device.Name;

        internal Plugin.BLE.Abstractions.Contracts.IDevice Device { get; }

        public static Task<IButtplugDeviceImpl> Create(IButtplugLogManager logManager, BluetoothLEProtocolConfiguration configuration, Plugin.BLE.Abstractions.Contracts.IDevice device)
            => Task.FromResult<IButtplugDeviceImpl>(new BluetoothDevice(device));

        public void Disconnect() => Device.Dispose();

        internal void Write(ToyCommand command) => ((StandInToy)Device).Write(command);
    }

    public class ButtplugDevice(IButtplugDeviceImpl impl, int vibrators, int rotators, int linears) : IButtplugDevice
    {
        public string Name => impl.Name;

        internal IButtplugDeviceImpl Impl => impl;

        internal (int Vibrators, int Rotators, int Linears) MotorCounts => (vibrators, rotators, linears);

        public void Disconnect() => impl.Disconnect();
    }
}

namespace Buttplug.Server
{
    public class DeviceAddedEventArgs(IButtplugDevice device) : EventArgs
    {
        public IButtplugDevice Device { get; } = device;
    }

    public abstract class DeviceSubtypeManager
    {
        protected DeviceSubtypeManager(IButtplugLogManager logManager)
        {
            LogManager = logManager;
            BpLogger = logManager.GetLogger(GetType());
        }

        public event EventHandler<DeviceAddedEventArgs>? DeviceAdded;

        public event EventHandler? ScanningFinished;

        protected IButtplugLogManager LogManager { get; }

        protected IButtplugLog BpLogger { get; }

        public abstract void StartScanning();

        public abstract void StopScanning();

        public abstract bool IsScanning();

        protected void InvokeDeviceAdded(DeviceAddedEventArgs args) => DeviceAdded?.Invoke(this, args);

        protected void InvokeScanningFinished() => ScanningFinished?.Invoke(this, EventArgs.Empty);
    }
}

namespace Buttplug.Client
{
    /// <summary>A connected toy as a client sees it: what it accepts, and commands written to it.</summary>
    public class ButtplugClientDevice
    {
        private readonly ButtplugDevice _device;

        public ButtplugClientDevice(IButtplugDevice device)
        {
            _device = (ButtplugDevice)device;
            var (vibrators, rotators, linears) = _device.MotorCounts;
            foreach (var (type, count) in new[] { (typeof(VibrateCmd), vibrators), (typeof(RotateCmd), rotators), (typeof(LinearCmd), linears) })
            {
                if (count > 0)
                {
                    AllowedMessages[type] = new MessageAttributes { FeatureCount = (uint)count };
                }
            }
        }

        public string Name => _device.Name;

        public Dictionary<Type, MessageAttributes> AllowedMessages { get; } = new();

        public MessageAttributes GetMessageAttributes<T>() => AllowedMessages[typeof(T)];

        public Task SendVibrateCmd(IEnumerable<double> speeds) => Write(new ToyCommand("vibrate", speeds.ToList(), []));

        public Task SendRotateCmd(IEnumerable<(double Speed, bool Clockwise)> commands)
            => Write(new ToyCommand("rotate", commands.Select(command => command.Speed).ToList(), commands.Select(command => command.Clockwise).ToList()));

        public Task SendLinearCmd(IEnumerable<(uint Duration, double Position)> commands)
            => Write(new ToyCommand("linear", commands.Select(command => command.Position).ToList(), []));

        public Task StopDeviceCmd() => Write(new ToyCommand("stop", [], []));

        /// <summary>
        /// Returns an already completed task right after the write, so nothing waits for a reply;
        /// the Buttplug client's commands complete only when the server answers.
        /// </summary>
        private Task Write(ToyCommand command)
        {
            ((BluetoothDevice)_device.Impl).Write(command);
            return Task.CompletedTask;
        }
    }
}
