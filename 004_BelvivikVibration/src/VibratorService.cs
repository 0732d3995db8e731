/*
 * Holds the active vibration device and a countdown that stops it after the stored timer length.
 * Device state events drive the countdown: start resets it to the stored minutes and starts the
 * one-second clock, stop halts the clock, and pause and resume hold and continue it; start and
 * stop are also logged to analytics. Each clock tick, when the timer is enabled in storage, lowers
 * the remaining time and stops the device once it reaches zero. SetDevice swaps devices, moving
 * the state handler from the old one to the new one.
 */
using System;
using System.Collections.Generic;
using Belvivik.Storage;
using Belvivik.Utility.Services;
using Belvivik.Vibration.Abstractions;
using Belvivik.Vibration.Analytics;
using Belvivik.Vibration.Core;
using Belvivik.Vibration.Devices;
using Belvivik.Vibration.Storage;

namespace Belvivik.Vibration
{
    public sealed class VibratorService : IVibratorService
    {
        #region Services

        private readonly IPlatformVibrator _platformVibrator;
        private readonly IVibrationAnalytics _analytics;
        private readonly IVibrationStorage _storage;

        #endregion Services

        public event EventHandler<DeactivationTimerChangedEventArgs> DeactivationTimerChanged;
        public event EventHandler<EventArgs> DeactivationTimeRanOut;
        public event EventHandler DeviceChanged;
        public event EventHandler<DeviceChangingEventArgs> DeviceChanging;

        #region Properties

        /// <summary>
        /// Any device other than MobileDevice counts as capable; a MobileDevice answers for itself.
        /// </summary>
        public bool HasAmplitudeControl { get => Device is not MobileDevice mobileDevice || mobileDevice.HasAmplitudeControl; }
        public bool HasBuildInVibrator { get => Device is not MobileDevice mobileDevice || mobileDevice.HasBuildInVibrator; }

        private Clock DeactivationTimer { get; } = new Clock();

        private TimeSpan _deactivationTime;

        /// <summary>
        /// The setter raises DeactivationTimerChanged on every assignment, including an unchanged
        /// value.
        /// </summary>
        public TimeSpan DeactivationTime
        {
            get => _deactivationTime;
            private set
            {
                _deactivationTime = value;
                DeactivationTimerChanged?.Invoke(this, new DeactivationTimerChangedEventArgs(value));
            }
        }

        public IDevice Device { get; private set; }

        #endregion Properties

        #region Constructor

        public VibratorService(IPlatformVibrator platformVibrator, IEnumerable<IStorage> storages, IEnumerable<IAnalytics> analytics)
        {
            _platformVibrator = platformVibrator;
            _storage = storages.GetStorage<IVibrationStorage>();
            _analytics = analytics.GetAnalytics<IVibrationAnalytics>();

            // Starts on the built-in motor, hooked like every later device, so its start and stop
            // drive the countdown and analytics.
            Device = new MobileDevice(platformVibrator);
            Device.DeviceStateChanged += Device_StateChanged;

            // Assigned to the field so no event fires during construction; a stored 5 gives
            // 00:05:00.
            _deactivationTime = new TimeSpan(0, _storage.TimerTimeToElapse, 0);

            DeactivationTimer.Interval = 1000;
            DeactivationTimer.Timer_Tick += Timer_Tick;
        }

        #endregion Constructor

        #region Methods

        public void SetDevice(IDevice device)
        {
            // A null device falls back to a new built-in MobileDevice.
            device ??= new MobileDevice(_platformVibrator);
            DeviceChanging?.Invoke(this, new DeviceChangingEventArgs(Device, device));
            // The old device is stopped before its handler is removed, so a state change it raises
            // while stopping still reaches this service.
            Device.Stop();
            Device.DeviceStateChanged -= Device_StateChanged;
            Device.Dispose();
            Device = device;
            Device.DeviceStateChanged += Device_StateChanged;
            DeviceChanged?.Invoke(this, new EventArgs());
        }

        public void SetVibrationPattern<T>(IList<T> pattern) where T : class, IEnginePattern => Device.SetPattern(pattern);

        public void UpdateDeactivationTimer() => DeactivationTime = new TimeSpan(0, _storage.TimerTimeToElapse, 0);

        private void Timer_Tick(object sender, ClockTickEventArgs e)
        {
            if (_storage.IsTimerEnabled)
            {
                // Each tick removes the 1000 ms interval, so a 5-minute timer reaches zero after
                // 300 ticks; with the timer disabled the time does not move.
                DeactivationTime -= TimeSpan.FromMilliseconds(DeactivationTimer.Interval);
                if (DeactivationTime <= TimeSpan.Zero)
                {
                    Device?.Stop();
                    DeactivationTimeRanOut?.Invoke(this, new EventArgs());
                }
            }
        }

        private void Device_StateChanged(object sender, DeviceStateChangedEventArgs e)
        {
            switch (e.DeviceState)
            {
                case DeviceState.Started:
                    // Every start restarts the countdown from the full stored length, not from any
                    // time left over.
                    DeactivationTime = new TimeSpan(0, _storage.TimerTimeToElapse, 0);
                    DeactivationTimer.Start(true);
                    _analytics.LogPowerSwitchChangedEvent(true, Device.Name);
                    break;

                case DeviceState.Stopped:
                    DeactivationTimer.Stop();
                    _analytics.LogPowerSwitchChangedEvent(false, Device.Name);
                    break;

                // Pause and resume keep the remaining time.
                case DeviceState.Paused:
                    DeactivationTimer.Pause();
                    break;

                case DeviceState.Resumed:
                    DeactivationTimer.Resume();
                    break;
            }
        }

        #endregion Methods
    }
}
