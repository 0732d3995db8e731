/*
 * Drives a device through a repeating list of millisecond tick intervals. On each tick it advances
 * the interval index, calls the subclass's SendNextCommandToDevice, raises EngineTick, and sets
 * the wait until the next tick to the interval at the new index. Timing comes either from the
 * engine's own Clock or from a shared EngineSynchronizer, which gets an EngineSynchronizerItem
 * wrapping this engine's intervals and tick handler. Start, Pause, Resume and Stop only flip
 * IsRunning and IsPaused, which gate the tick work. Interval values are clamped to
 * subclass-defined bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvivik.Vibration.Core.EventArgs;

namespace Belvivik.Vibration.Core
{
    public abstract class Engine : IEngine, IDisposable
    {
        public abstract int MinIntervalValueInMs { get; }
        public abstract int MaxIntervalValueInMs { get; }
        public IntervalReadMode IntervalReadMode { get; protected set; } = IntervalReadMode.SequentialMode;

        #region Events

        public event EventHandler<System.EventArgs> BeforeEngineTick;
        public event EventHandler<System.EventArgs> EngineTick;
        public event EventHandler<System.EventArgs> AfterEngineTick;

        #endregion

        #region Run Fields

        private readonly Clock _clock;
        private EngineSynchronizerItem _synchronizerItem;
        private bool _disposed;

        #endregion
        
        #region Tick Properties And Fields

        private int[] _tickIntervals = new[] { 300 };
        private int _intervalIndex;

        #endregion
        
        protected Engine()
        {
            _clock = new Clock { Interval = 100 };
            _clock.Timer_Tick += Timer_Tick;
        }

        /// <summary>
        /// With a synchronizer no clock is created, so _clock stays null and every clock call below
        /// is skipped; ticks arrive when the synchronizer invokes Timer_Tick through the item.
        /// </summary>
        protected Engine(EngineSynchronizer synchronizer)
        {
            _synchronizerItem = new EngineSynchronizerItem(this, TickIntervals, Timer_Tick);
            synchronizer.AddEngine(_synchronizerItem);
        }
        
        public bool IsRunning { get; private set; }
        public bool IsPaused { get; private set; }
        public virtual int PatternIndex { get => IntervalIndex; protected set => IntervalIndex = value; }

        public virtual int IntervalIndex
        {
            // Returns 0 if the stored index lies past the end, for example after SetPattern
            // installs a shorter list without resetting.
            get => _intervalIndex <= TickIntervals.Count - 1 ? _intervalIndex : 0;
            // Wraps to 0 past the last index: with 3 intervals, IntervalIndex++ from 2 stores 0,
            // so the pattern repeats.
            private set => _intervalIndex = value > TickIntervals.Count - 1 ? 0 : value;
        }

        protected IReadOnlyList<int> TickIntervals => _tickIntervals;
        
        protected abstract void SendNextCommandToDevice();
        
        public virtual void Start()
        {
            if (!IsRunning)
            {
                IsRunning = true;
                // Index 0 only sets the wait before the first tick; that tick then advances to
                // index 1 (or back to 0 for a single interval) before sending a command.
                IntervalIndex = 0;

                if (_clock != null)
                {
                    _clock.Interval = TickIntervals[IntervalIndex];
                    _clock.Start(true);
                }
                else if (_synchronizerItem != null)
                {
                    _synchronizerItem.PassedTime = TimeSpan.Zero;
                }
            }
        }

        public virtual void Resume()
        {
            if (IsRunning && IsPaused)
            {
                IsPaused = false;
                _clock?.Resume();
            }
        }

        public virtual void Pause()
        {
            if(IsRunning && !IsPaused)
            {
                IsPaused = true;
                _clock?.Pause();
            }
        }

        public virtual void Stop()
        {
            if (IsRunning)
            {
                IsRunning = false;
                IsPaused = false;
                _clock?.Stop();
            }
        }

        public virtual void SetInterval(int index, int interval)
        {
            if(interval < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(interval), 0, "The interval value must not be a negative value.");
            }

            // Out-of-range values are clamped, not rejected; an index outside the array throws
            // IndexOutOfRangeException from the array write.
            _tickIntervals[index] = FixOutOfRangeIntervals(interval);
        }

        public virtual void SetPattern(IEnginePattern pattern, bool resetIndex = false)
        {
            if (pattern == null)
            {
                throw new ArgumentNullException(nameof(pattern));
            }

            if (pattern.Intervals.Count == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pattern), 0, "The array must not be empty, at least 1 value is required.");
            }

            if (pattern.IntervalReadMode == IntervalReadMode.PatternIOMode && pattern.Intervals.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(pattern), pattern.Intervals.Count, "The array must contain at least 2 interval values when the read mode is set to pattern IO mode.");
            }

            // ToArray makes a new array, which the array overload then clamps in place, so the
            // pattern's own list is not modified.
            _tickIntervals = FixOutOfRangeIntervals(pattern.Intervals.ToArray());
            IntervalReadMode = pattern.IntervalReadMode;
            
            if (_synchronizerItem != null)
            {
                // The item keeps its own TickIntervals reference, so it must be handed the new
                // list to time ticks against it.
                _synchronizerItem.TickIntervals = TickIntervals;
            }

            // Without a reset the old index carries into the new pattern, falling back to 0
            // through the getter if it is out of range.
            if (resetIndex)
            {
                IntervalIndex = 0;
                if (_synchronizerItem != null)
                    _synchronizerItem.PassedTime = TimeSpan.Zero;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                Stop();

                if (_clock != null)
                {
                    _clock.Timer_Tick -= Timer_Tick;
                }

                EngineTick = null;
                _synchronizerItem = null;
            }

            _disposed = true;
        }

        /// <summary>
        /// Serves both timing sources. BeforeEngineTick and AfterEngineTick fire on every call,
        /// even when stopped or paused; only the middle part is gated.
        /// </summary>
        private void Timer_Tick(object sender, ClockTickEventArgs e)
        {
            BeforeEngineTick?.Invoke(this, new System.EventArgs());

            if (IsRunning && !IsPaused)
            {
                // The index advances before the command is sent, so SendNextCommandToDevice sees
                // the new position.
                IntervalIndex++;

                SendNextCommandToDevice();
                EngineTick?.Invoke(this, new System.EventArgs());

                if (_clock != null)
                {
                    // With intervals {100, 200}, the gaps between ticks after Start are 100 ms,
                    // then 200 ms, then 100 ms again.
                    _clock.Interval = TickIntervals[IntervalIndex];
                }
            }

            AfterEngineTick?.Invoke(this, new System.EventArgs());
        }
        
        private int FixOutOfRangeIntervals(int interval)
        {
            if (interval < MinIntervalValueInMs)
                return MinIntervalValueInMs;

            if (interval > MaxIntervalValueInMs)
                return MaxIntervalValueInMs;

            return interval;
        }

        private int[] FixOutOfRangeIntervals(int[] intervals)
        {
            for (int i = 0; i < intervals.Length; i++)
            {
                if(intervals[i] < MinIntervalValueInMs)
                {
                    intervals[i] = MinIntervalValueInMs;
                }
                else if(intervals[i] > MaxIntervalValueInMs)
                {
                    intervals[i] = MaxIntervalValueInMs;
                }
            }

            return intervals;
        }

        ~Engine()
        {
            // From the finalizer only the disposed flag is set; managed members are left
            // untouched.
            Dispose(false);
        }
    }
}
