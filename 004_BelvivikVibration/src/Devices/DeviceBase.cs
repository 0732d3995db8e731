using Belvivik.Vibration.Core;
using Belvivik.Vibration.Motors;
using Belvivik.Vibration.Patterns;
using Belvivik.Vibration.Patterns.Core;

namespace Belvivik.Vibration.Devices
{
    /// <summary>
    /// Serves as the basis for creating a device;
    /// every device class should inherit from the Device class.
    /// </summary>
    public abstract class DeviceBase : IDevice
    {
        #region Fields

        /// <summary>
        /// Indicates whether the device has been disposed.
        /// </summary>
        protected bool _disposed;

        #endregion

        #region Properties        
        public abstract string Name { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new device without motors.
        /// </summary>
        protected DeviceBase()
        {
            // Motors added later go through AddMotor, which also subscribes to their tick events.
            _deviceMotors = new List<IDeviceMotor>();
        }

        /// <summary>
        /// Initializes a new device with the specified motors.
        /// </summary>
        /// <param name="motors">List of motors to be added.</param>
        protected DeviceBase(IEnumerable<IDeviceMotor> motors)
        {
            // ToList gives the device its own list, so later additions or removals do not touch
            // the caller's sequence. Each motor is subscribed to its three tick events here;
            // RemoveMotor and RemoveAllMotors undo this.
            _deviceMotors = motors.ToList();
            foreach (var motor in _deviceMotors)
            {
                motor.BeforeEngineTick += Motor_BeforeEngineTick;
                motor.EngineTick += Motor_EngineTick;
                motor.AfterEngineTick += Motor_AfterEngineTick;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the list of motors associated with the device.
        /// </summary>
        public IEnumerable<IDeviceMotor> Motors => _deviceMotors.AsEnumerable();
        /// <summary>
        /// Every per-motor method indexes this list directly, so motorIndex must be in 0..Count-1
        /// or the List indexer throws ArgumentOutOfRangeException.
        /// </summary>
        private List<IDeviceMotor> _deviceMotors { get; set; }

        /// <summary>
        /// Gets a value indicating whether the vibrator is currently running.
        /// </summary>
        public bool IsVibratorRunning => _deviceMotors?.Any(motor => motor.IsRunning) ?? false;

        /// <summary>
        /// Gets a value indicating whether the vibrator is currently paused.
        /// </summary>
        public bool IsVibratorPaused => _deviceMotors?.All(motor => motor.IsPaused) ?? false;
        #endregion
        #region Events

        /// <summary>
        /// Event triggered when a tick occurs for a vibration motor.
        /// </summary>
        public event EventHandler<DeviceMotorTickEventArgs> DeviceMotorTick;

        /// <summary>
        /// Event triggered before a tick occurs for a vibration motor.
        /// </summary>
        public event EventHandler<DeviceMotorTickEventArgs> BeforeDeviceMotorTick;

        /// <summary>
        /// Event triggered after a tick occurs for a vibration motor.
        /// </summary>
        public event EventHandler<DeviceMotorTickEventArgs> AfterDeviceMotorTick;
        /// <summary>
        /// Bulk operations always raise this; the per-motor Pause and Stop raise it only when the
        /// whole device reaches that state.
        /// </summary>
        public event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;
        #endregion
        #region public methods 

        /// <summary>
        /// Pauses the vibration process for all motors.
        /// </summary>
        public virtual void Pause()
        {
            EnsureNotDisposed();
            foreach (var deviceMotor in _deviceMotors)
            {
                deviceMotor.Pause();
            }
            // Raised only after every motor has been paused; if a motor throws, no event is
            // raised.
            DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(DeviceState.Paused));
        }

        /// <summary>
        /// Pauses the vibration process for a specific motor.
        /// </summary>
        /// <param name="motorIndex">The index of the motor to pause.</param>
        public virtual void Pause(int motorIndex)
        {
            EnsureNotDisposed();
            _deviceMotors[motorIndex].Pause();
            // Paused is reported only once every motor is paused, not when just this one is.
            if (IsVibratorPaused)
            {
                DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(DeviceState.Paused));
            }

        }

        /// <summary>
        /// Resumes the vibration process for all motors.
        /// </summary>
        public virtual void Resume()
        {
            EnsureNotDisposed();
            foreach (var deviceMotor in _deviceMotors)
            {
                deviceMotor.Resume();
            }
            DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(DeviceState.Resumed));
        }

        /// <summary>
        /// Resumes the vibration process for a specific motor.
        /// </summary>
        /// <param name="motorIndex">The index of the motor to resume.</param>
        public virtual void Resume(int motorIndex)
        {
            EnsureNotDisposed();
            _deviceMotors[motorIndex].Resume();
            // Unlike Pause(int) and Stop(int), this always raises the event, even if other motors
            // are still paused.
            DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(DeviceState.Resumed));
        }

        /// <summary>
        /// Starts the vibration process for all motors.
        /// </summary>
        public virtual void Start()
        {
            EnsureNotDisposed();
            foreach (var deviceMotor in _deviceMotors)
            {
                deviceMotor.Start();
            }
            DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(DeviceState.Started));
        }

        /// <summary>
        /// Starts the vibration process for a specific motor.
        /// </summary>
        /// <param name="motorIndex">The index of the motor to start.</param>
        public virtual void Start(int motorIndex)
        {
            EnsureNotDisposed();
            _deviceMotors[motorIndex].Start();
            // Always raises Started, whatever state the other motors are in.
            DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(DeviceState.Started));
        }

        /// <summary>
        /// Stops the vibration process for all motors.
        /// </summary>
        public virtual void Stop()
        {
            EnsureNotDisposed();
            foreach (var deviceMotor in _deviceMotors)
            {
                deviceMotor.Stop();
            }
            DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(DeviceState.Stopped));
        }

        /// <summary>
        /// Stops the vibration process for a specific motor.
        /// </summary>
        /// <param name="motorIndex">The index of the motor to stop.</param>
        public virtual void Stop(int motorIndex)
        {
            EnsureNotDisposed();
            _deviceMotors[motorIndex].Stop();
            // Stopped is reported only when no motor is still running.
            if (!IsVibratorRunning)
            {
                DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(DeviceState.Stopped));
            }
        }

        /// <summary>
        /// Sets the vibration patterns for all motors.
        /// Patterns are applied in order, and if there are more motors than 
        /// patterns, the last pattern is repeated. Conversely, if there are more 
        /// patterns than motors, only some patterns will be applied.
        /// </summary>
        /// <typeparam name="T">The type of the vibration pattern.</typeparam>
        /// <param name="patterns">The list of vibration patterns to set.</param>
        public virtual void SetPattern<T>(IList<T> patterns) where T : IEnginePattern
        {
            EnsureNotDisposed();
            for (int i = 0; i < _deviceMotors.Count(); i++)
            {
                // Example: three motors and patterns [p0, p1] give p0, p1, p1. An empty list makes
                // Last() throw InvalidOperationException, but only if there is at least one motor.
                T pattern = (patterns.Count() - 1) >= i ? patterns[i] : patterns.Last();
                _deviceMotors[i].SetPattern(pattern);
                // The amplitude is range-checked in SetAmplitude. If it throws, this motor's
                // pattern has already been set and earlier motors are already updated.
                if (pattern is IAmplitudePattern amplitudePattern)
                {
                    SetAmplitude(amplitudePattern.Amplitude, i);
                }
            }
        }

        /// <summary>
        /// Sets the vibration pattern for a specific motor.
        /// </summary>
        /// <param name="pattern">The vibration pattern to set.</param>
        /// <param name="motorIndex">The index of the motor.</param>
        public virtual void SetPattern(IEnginePattern pattern, int motorIndex)
        {
            EnsureNotDisposed();
            _deviceMotors[motorIndex].SetPattern(pattern);
            if (pattern is IAmplitudePattern amplitudePattern)
            {
                SetAmplitude(amplitudePattern.Amplitude, motorIndex);
            }
        }

        public virtual void SetPattern(object value, int motorIndex, int valueIndex)
        {
            EnsureNotDisposed();
            // No range check on the value here, unlike SetAmplitude.
            _deviceMotors[motorIndex].SetPattern(valueIndex, value);
        }

        public virtual void SetInterval(int interval, int motorIndex, int valueIndex)
        {
            EnsureNotDisposed();
            _deviceMotors[motorIndex].SetInterval(valueIndex, interval);
        }

        /// <summary>
        /// Sets the amplitude of the vibration for all motors.
        /// </summary>
        /// <param name="amplitude">The amplitude value to set.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the amplitude is out of range.</exception>
        public virtual void SetAmplitude(int amplitude)
        {
            // Wrapping the value in a list sends it through the list overload, which does the
            // disposal and range checks.
            SetAmplitude(new List<int>() { amplitude });
        }

        /// <summary>
        /// Sets the amplitude of the vibration for a specific motor.
        /// </summary>
        /// <param name="amplitude">The amplitude value to set.</param>
        /// <param name="motorIndex">The index of the motor.</param>
        public virtual void SetAmplitude(int amplitude, int motorIndex)
        {
            SetAmplitude(new List<int>() { amplitude }, motorIndex);
        }

        /// <summary>
        /// Sets the amplitude of the vibration for a specific motor and index.
        /// </summary>
        /// <param name="amplitude">The amplitude value to set.</param>
        /// <param name="motorIndex">The index of the motor.</param>
        /// <param name="valueIndex">The index of the value.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the amplitude is out of range.</exception>
        public virtual void SetAmplitude(int amplitude, int motorIndex, int valueIndex)
        {
            EnsureNotDisposed();

            // The range is 0 to 255 inclusive. It is checked before the motor is touched, so an
            // invalid value changes nothing.
            if (amplitude < 0 || amplitude > 255)
            {
                throw new ArgumentOutOfRangeException(nameof(amplitude), "The amplitude must be in the range of 0 to 255.");
            }
            _deviceMotors[motorIndex].SetAmplitude(valueIndex, amplitude);
        }

        /// <summary>
        /// Sets the amplitudes of the vibration for all motors sequentially.
        /// </summary>
        /// <param name="amplitudes">The list of amplitude values to set. 
        /// Amplitudes are applied in order, and if there are more motors 
        /// than amplitudes, the last amplitude is repeated. 
        /// If there are more amplitudes than motors, only some amplitudes will be applied.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if any amplitude is out of range.</exception>
        public virtual void SetAmplitude(List<int> amplitudes)
        {
            EnsureNotDisposed();
            // The whole list is validated before any motor is updated, so a bad value leaves every
            // motor unchanged.
            if (amplitudes.Any(amplitude => amplitude < 0 || amplitude > 255))
            {
                throw new ArgumentOutOfRangeException(nameof(amplitudes), "The amplitude values must be in the range of 0 to 255.");
            }
            foreach (var deviceMotor in _deviceMotors)
            {
                // The same list instance is passed to every motor.
                deviceMotor.SetAmplitude(amplitudes);
            }
        }

        /// <summary>
        /// Sets the amplitudes of the vibration for a specific motor.
        /// </summary>
        /// <param name="amplitudes">The list of amplitude values to set.
        /// Amplitudes are applied in order, and if there are more motors 
        /// than amplitudes, the last amplitude is repeated. 
        /// If there are more amplitudes than motors, only some amplitudes will be applied.</param>
        /// <param name="motorIndex">The index of the motor.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if any amplitude is out of range.</exception>
        public virtual void SetAmplitude(List<int> amplitudes, int motorIndex)
        {
            EnsureNotDisposed();
            if (amplitudes.Any(amplitude => amplitude < 0 || amplitude > 255))
            {
                throw new ArgumentOutOfRangeException(nameof(amplitudes), "The amplitude values must be in the range of 0 to 255.");
            }

            _deviceMotors[motorIndex].SetAmplitude(amplitudes);
        }

        /// <summary>
        /// Sets the master amplitude for the vibration.
        /// </summary>
        /// <param name="amplitude">The master amplitude value to set.</param>
        public virtual void SetMasterAmplitude(int amplitude)
        {
            // Disposal is checked per motor inside the loop, so with no motors a disposed device
            // does not throw here. No range check is made on the master amplitude.
            for (int i = 0; i < _deviceMotors.Count; i++)
            {
                SetMasterAmplitude(amplitude, i);
            }
        }

        /// <summary>
        /// Sets the master amplitude for a specific motor.
        /// </summary>
        /// <param name="amplitude">The master amplitude value to set.</param>
        /// <param name="motorIndex">The index of the motor.</param>
        public virtual void SetMasterAmplitude(int amplitude, int motorIndex)
        {
            EnsureNotDisposed();
            _deviceMotors[motorIndex].SetMasterAmplitude(amplitude);
        }

        /// <summary>
        /// Suppresses or enables device suppression.
        /// </summary>
        /// <param name="suppress">True to suppress the device; false to enable it.</param>
        /// <returns>True if the device is suppressed; false otherwise.</returns>
        public virtual bool SuppressDevice(bool suppress)
        {
            EnsureNotDisposed();
            foreach (var deviceMotor in _deviceMotors)
            {
                deviceMotor.SuppressDeviceMotor = suppress;
            }
            // Returns the argument as given; it is not read back from the motors.
            return suppress;
        }

        /// <summary>
        /// Adds a simulation motor to the device for testing purposes.
        /// </summary>
        /// <param name="count">Count of the Simulation motor/s.</param>
        public void AddSimulationMotors(int count)
        {
            // A count of zero or less adds nothing. There is no disposal check here.
            for (int i = 0; i < count; i++)
            {
                AddMotor(new SimulationMotor());
            }
        }

        /// <summary>
        /// Removes all simulation motors from the device.
        /// </summary>
        public void RemoveSimulationMotors()
        {
            // ToList takes a snapshot because RemoveMotor changes _deviceMotors; removing while
            // enumerating the live list would throw InvalidOperationException.
            foreach (var motor in _deviceMotors.Where(motor => motor.MotorType == MotorType.SimulationMotor).ToList())
            {
                RemoveMotor(motor);
            }
        }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Event handler for motor tick before event.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">Event arguments.</param>
        private void Motor_BeforeEngineTick(object? sender, EventArgs e)
        {
            if (sender is IDeviceMotor deviceMotor)
            {
                // The device is reported as sender. The motor index is looked up at each tick, so
                // it reflects the motor's current position after removals.
                BeforeDeviceMotorTick?.Invoke(this, new DeviceMotorTickEventArgs(_deviceMotors.IndexOf(deviceMotor), deviceMotor.PatternIndex));
            }
        }

        /// <summary>
        /// Event handler for motor tick event.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">Event arguments.</param>
        private void Motor_EngineTick(object? sender, EventArgs e)
        {
            if (sender is IDeviceMotor deviceMotor)
            {
                DeviceMotorTick?.Invoke(this, new DeviceMotorTickEventArgs(_deviceMotors.IndexOf(deviceMotor), deviceMotor.PatternIndex));
            }
        }

        /// <summary>
        /// Event handler for motor tick after event.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">Event arguments.</param>
        private void Motor_AfterEngineTick(object? sender, EventArgs e)
        {
            if (sender is IDeviceMotor deviceMotor)
            {
                AfterDeviceMotorTick?.Invoke(this, new DeviceMotorTickEventArgs(_deviceMotors.IndexOf(deviceMotor), deviceMotor.PatternIndex));
            }
        }

        #endregion
        #region protected methods


        /// <summary>
        /// Adds a motor to the device.
        /// </summary>
        /// <param name="deviceMotor">The motor to add.</param>
        protected void AddMotor(IDeviceMotor deviceMotor)
        {
            // Added before subscribing, so IndexOf already finds the motor when its first tick is
            // forwarded.
            _deviceMotors.Add(deviceMotor);
            deviceMotor.BeforeEngineTick += Motor_BeforeEngineTick;
            deviceMotor.EngineTick += Motor_EngineTick;
            deviceMotor.AfterEngineTick += Motor_AfterEngineTick;
        }

        /// <summary>
        /// Removes a motor from the device.
        /// </summary>
        /// <param name="deviceMotor">The motor to remove.</param>
        protected void RemoveMotor(IDeviceMotor deviceMotor)
        {
            // Unsubscribing before Dispose keeps any tick raised during disposal from being
            // forwarded. The motor is removed from the list last.
            deviceMotor.BeforeEngineTick -= Motor_BeforeEngineTick;
            deviceMotor.EngineTick -= Motor_EngineTick;
            deviceMotor.AfterEngineTick -= Motor_AfterEngineTick;
            deviceMotor.Dispose();
            _deviceMotors.Remove(deviceMotor);
        }

        /// <summary>
        /// Removes all motors from the device.
        /// </summary>
        protected void RemoveAllMotors()
        {
            // The list is cleared after the loop, because removing inside the foreach would throw.
            foreach (var motor in _deviceMotors)
            {
                motor.BeforeEngineTick -= Motor_BeforeEngineTick;
                motor.EngineTick -= Motor_EngineTick;
                motor.AfterEngineTick -= Motor_AfterEngineTick;
                motor.Dispose();
            }
            _deviceMotors.Clear();
        }

        /// <summary>
        /// Raises the device state changed event.
        /// </summary>
        /// <param name="sender">The object reported as the sender.</param>
        /// <param name="args">The state change arguments.</param>
        protected void TriggerDeviceStateChanged(object sender, DeviceStateChangedEventArgs args)
        {
            // Unlike the public methods, which always pass this, the caller chooses the sender
            // here.
            DeviceStateChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// Ensures that the device has not been disposed.
        /// </summary>
        protected abstract void EnsureNotDisposed();

        #endregion

        #region disposing

        #region Methods

        /// <summary>
        /// Disposes the device.
        /// </summary>
        /// <param name="disposing">True if disposing, false if finalizing.</param>
        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing. Motors are disposed only when disposing is true, as
            // other managed objects may already be finalized on the finalizer path.
            if (!_disposed)
            {
                if (disposing)
                {
                    RemoveAllMotors();
                }
                _disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done, so the GC is told not to run a finalizer for this instance.
            GC.SuppressFinalize(this);
        }

        #endregion
        #endregion

    }
}
