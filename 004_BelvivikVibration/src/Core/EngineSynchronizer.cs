/*
 * Drives several engines from one Clock that fires every fixed base interval, 100 ms by default.
 * On each tick it adds the base interval to the PassedTime of every item whose engine is running
 * and not paused. When that time reaches the engine's current tick interval, it calls the item's
 * handler and restarts the count, so engines tick on multiples of the base interval. BeforeTick
 * and AfterTick bracket each pass, and AfterTick reports whether any engine ticked.
 */
using System;
using System.Collections.Generic;
using Belvivik.Vibration.Core.EventArgs;

namespace Belvivik.Vibration.Core
{
    public class EngineSynchronizer : IDisposable
    {
        private const int DefaultIntervalInMs = 100;

        private readonly List<EngineSynchronizerItem> _engineSynchronizerItems;
        private readonly Clock _clock;
        /// <summary>
        /// Kept so every tick adds the same fixed step to each item's elapsed time.
        /// </summary>
        private readonly int _interval;
        private bool _disposed;

        public EngineSynchronizer() : this(DefaultIntervalInMs)
        {

        }

        public EngineSynchronizer(int interval)
        {
            _engineSynchronizerItems = new List<EngineSynchronizerItem>();
            _interval = interval;
            _clock = new Clock { Interval = interval };
            _clock.Timer_Tick += Timer_Tick;
        }

        public bool IsRunning { get; private set; }
        public bool IsPaused { get; private set; }

        public void Start()
        {
            if (!IsRunning)
            {
                IsRunning = true;
                _clock.Start(true);
            }
        }

        public void Resume()
        {
            if (IsRunning && IsPaused)
            {
                IsPaused = false;
                _clock.Resume();
            }
        }

        public void Pause()
        {
            if (IsRunning && !IsPaused)
            {
                IsPaused = true;
                _clock.Pause();
            }
        }

        public void Stop()
        {
            if (IsRunning)
            {
                IsRunning = false;
                IsPaused = false;
                _clock.Stop();
            }
        }

        public void AddEngine(EngineSynchronizerItem engineSynchronizerItem)
        {
            _engineSynchronizerItems.Add(engineSynchronizerItem);
        }

        public event EventHandler<System.EventArgs> BeforeTick;
        
        public event EventHandler<SynchronizerAfterTickEventArgs> AfterTick;

        private void Timer_Tick(object sender, ClockTickEventArgs e)
        {
            BeforeTick?.Invoke(this, new System.EventArgs());

            bool ticked = false;
            
            foreach (var item in _engineSynchronizerItems)
            {
                if (item.Engine.IsRunning && !item.Engine.IsPaused)
                {
                    // With a 100 ms base and a 250 ms engine interval, elapsed time goes 100, 200,
                    // 300, so the engine fires at 300 ms.
                    item.PassedTime += TimeSpan.FromMilliseconds(_interval);
                    
                    if (item.PassedTime.TotalMilliseconds >= item.TickIntervals[item.Engine.IntervalIndex])
                    {
                        item.TickEventHandler(sender, e);
                        // Reset after the handler, which has already advanced the engine's index,
                        // so the next comparison uses the next interval; any overshoot past the
                        // interval is dropped.
                        item.PassedTime = TimeSpan.Zero;
                        ticked = true;
                    }
                }
            }
            
            AfterTick?.Invoke(this, new SynchronizerAfterTickEventArgs(ticked));
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Stops the clock, forgets all items and unhooks the handler so later clock
                    // ticks do nothing here.
                    Stop();
                    _engineSynchronizerItems.Clear();
                    
                    _clock.Timer_Tick -= Timer_Tick;
                }
                
                _disposed = true;
            }
        }
    }
}
