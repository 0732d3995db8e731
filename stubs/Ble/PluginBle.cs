// Stand-in for Plugin.BLE: Bluetooth state and an adapter on a stand-in radio. The radio's control
// surface (StandInRadio) advertises toys by name, switches Bluetooth off and on, and drops links;
// each toy records the commands written to it and prints one line each.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE.Abstractions
{
    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected,
        Limited
    }

    /// <summary>
    /// An empty class in this stub, whereas Plugin.BLE's ConnectParameters carries connection
    /// options such as AutoConnect and ForceBleTransport, so no option can be set here.
    /// </summary>
    public class ConnectParameters
    {
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public enum ScanMode
    {
        Passive,
        LowPower,
        Balanced,
        LowLatency
    }

    public enum BluetoothState
    {
        Unknown,
        Unavailable,
        Unauthorized,
        TurningOn,
        On,
        TurningOff,
        Off
    }

    public interface IDevice : IDisposable
    {
        Guid Id { get; }

        string Name { get; }

        DeviceState State { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs>? DeviceDiscovered;

        event EventHandler<DeviceErrorEventArgs>? DeviceConnectionLost;

        event EventHandler? ScanTimeoutElapsed;

        bool IsScanning { get; }

        int ScanTimeout { get; set; }

        ScanMode ScanMode { get; set; }

        Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default);

        Task StopScanningForDevicesAsync();

        Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default!, CancellationToken cancellationToken = default);
    }

    public interface IBluetoothLE
    {
        event EventHandler<BluetoothStateChangedArgs>? StateChanged;

        BluetoothState State { get; }

        IAdapter Adapter { get; }
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice? Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public string ErrorMessage { get; set; } = string.Empty;
    }

    public class BluetoothStateChangedArgs(BluetoothState oldState, BluetoothState newState) : System.EventArgs
    {
        public BluetoothState OldState { get; } = oldState;

        public BluetoothState NewState { get; } = newState;
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException(Guid deviceId, string deviceName, string message) : Exception(message)
    {
        public Guid DeviceId { get; } = deviceId;

        public string DeviceName { get; } = deviceName;
    }
}

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current => StandInRadio.BluetoothLE;
    }

    /// <summary>One command a toy received, with the values written.</summary>
    public record ToyCommand(string Kind, IReadOnlyList<double> Speeds, IReadOnlyList<bool> Clockwise);

    /// <summary>A toy that the stand-in radio advertises, connects and writes to.</summary>
    public sealed class StandInToy : IDevice
    {
        private readonly List<ToyCommand> _commands = new();

        internal StandInToy(string name) => Name = name;

        public Guid Id { get; } = Guid.NewGuid();

        public string Name { get; }

        public DeviceState State { get; internal set; } = DeviceState.Disconnected;

        /// <summary>How long a connection attempt takes.</summary>
        public TimeSpan ConnectDelay { get; set; } = TimeSpan.FromMilliseconds(50);

        /// <summary>How many of the next writes fail, as a write on a weak link does.</summary>
        public int FailNextWrites { get; set; }

        public IReadOnlyList<ToyCommand> Commands
        {
            get { lock (_commands) return _commands.ToList(); }
        }

        /// <summary>Takes one command; fails while the link is down or a failure is due.</summary>
        public void Write(ToyCommand command)
        {
            if (State != DeviceState.Connected)
            {
                throw new InvalidOperationException($"{Name} is not connected.");
            }

            if (FailNextWrites > 0)
            {
                FailNextWrites--;
                throw new IOException($"Write to {Name} failed.");
            }

            lock (_commands) _commands.Add(command);
            Console.WriteLine($"[toy {Name}] {command.Kind}" + (command.Speeds.Count > 0 ? " " + string.Join(", ", command.Speeds.Select(speed => speed.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture))) : string.Empty)
                + (command.Kind == "rotate" ? " (" + string.Join(", ", command.Clockwise.Select(clockwise => clockwise ? "cw" : "ccw")) + ")" : string.Empty));
        }

        public void Dispose() => State = DeviceState.Disconnected;

        public override string ToString() => Name;
    }

    /// <summary>The stand-in radio and its control surface.</summary>
    public static class StandInRadio
    {
        private static readonly List<StandInToy> Toys = new();
        private static readonly StandInBluetoothLE Radio = new();

        internal static IBluetoothLE BluetoothLE => Radio;

        internal static IReadOnlyList<StandInToy> Advertised
        {
            get { lock (Toys) return Toys.ToList(); }
        }

        /// <summary>Starts advertising a toy with this name.</summary>
        public static StandInToy Advertise(string name)
        {
            var toy = new StandInToy(name);
            lock (Toys) Toys.Add(toy);
            return toy;
        }

        /// <summary>Stops advertising a toy, as when it is switched off or out of range.</summary>
        public static void Remove(StandInToy toy)
        {
            lock (Toys) Toys.Remove(toy);
        }

        /// <summary>Removes every toy and switches Bluetooth on.</summary>
        public static void Reset()
        {
            lock (Toys) Toys.Clear();
            SetBluetooth(true);
        }

        public static void SetBluetooth(bool on) => Radio.SetState(on ? BluetoothState.On : BluetoothState.Off);

        /// <summary>Drops a connected toy's link; the adapter reports the lost connection.</summary>
        public static void DropLink(StandInToy toy)
        {
            toy.State = DeviceState.Disconnected;
            Radio.StandInAdapter.RaiseConnectionLost(toy);
        }
    }

    internal sealed class StandInBluetoothLE : IBluetoothLE
    {
        public event EventHandler<BluetoothStateChangedArgs>? StateChanged;

        public BluetoothState State { get; private set; } = BluetoothState.On;

        public IAdapter Adapter => StandInAdapter;

        internal StandInAdapter StandInAdapter { get; } = new();

        internal void SetState(BluetoothState state)
        {
            var old = State;
            State = state;
            if (old != state)
            {
                StateChanged?.Invoke(this, new BluetoothStateChangedArgs(old, state));
            }
        }
    }

    internal sealed class StandInAdapter : IAdapter
    {
        private int _scanNumber;

        public event EventHandler<DeviceEventArgs>? DeviceDiscovered;

        public event EventHandler<DeviceErrorEventArgs>? DeviceConnectionLost;

        public event EventHandler? ScanTimeoutElapsed;

        public bool IsScanning { get; private set; }

        public int ScanTimeout { get; set; } = 10000;

        public ScanMode ScanMode { get; set; }

        /// <summary>
        /// Reports each advertised toy once per scan, also those that start advertising while it
        /// runs, until the scan timeout, a stop or the token ends it.
        /// </summary>
        public async Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
        {
            var reported = new HashSet<Guid>();
            var watch = System.Diagnostics.Stopwatch.StartNew();
            var scan = ++_scanNumber;
            IsScanning = StandInRadio.BluetoothLE.State == BluetoothState.On;
            try
            {
                while (IsScanning && scan == _scanNumber)
                {
                    foreach (var toy in StandInRadio.Advertised.Where(toy => reported.Add(toy.Id)))
                    {
                        DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = toy });
                    }

                    if (watch.ElapsedMilliseconds >= ScanTimeout)
                    {
                        IsScanning = false;
                        ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
                        return;
                    }

                    await Task.Delay(50, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled scan ends itself only, not a newer one that started meanwhile.
                if (scan == _scanNumber)
                {
                    IsScanning = false;
                }
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            IsScanning = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The connectParameters argument is ignored in this stub, unlike Plugin.BLE, which applies
        /// its options when it connects.
        /// </summary>
        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default!, CancellationToken cancellationToken = default)
        {
            var toy = StandInRadio.Advertised.FirstOrDefault(toy => toy.Id == deviceGuid);
            if (toy is null || StandInRadio.BluetoothLE.State != BluetoothState.On)
            {
                throw new DeviceConnectionException(deviceGuid, toy?.Name ?? string.Empty, "The device is not in range.");
            }

            toy.State = DeviceState.Connecting;
            try
            {
                await Task.Delay(toy.ConnectDelay, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                toy.State = DeviceState.Disconnected;
                throw;
            }

            toy.State = DeviceState.Connected;
            return toy;
        }

        internal void RaiseConnectionLost(StandInToy toy)
            => DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = toy, ErrorMessage = "The link was lost." });
    }
}
