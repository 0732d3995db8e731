using System;
using System.Threading;

namespace Belvivik.Vibration.Core
{
    /// <summary>
    /// Clock.
    /// </summary>
    public class Clock
    {
        /// <summary>
        /// Loop granularity: elapsed time advances in 50 ms steps, so ticks land on multiples of 50
        /// ms.
        /// </summary>
        private readonly int timer_frequency_ms = 50;
        /// <summary>
        /// Volatile because the UI sets it while the loop thread reads it.
        /// </summary>
        private volatile int _interval = 500;
        private int milliseconds_past;
        /// <summary>
        /// Counts the loop threads started; only the latest one runs on.
        /// </summary>
        private volatile int _loopGeneration;

        public Clock()
        {
        }

        /// <summary>
        /// Gets or sets the interval.
        /// </summary>
        /// <value>The interval.</value>
        public int Interval
        {
            get
            {
                return _interval;
            }

            set
            {
                // Values below 100 are silently ignored and the previous interval stays in effect.
                if (value >= 100)
                {
                    _interval = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Clock"/> is timer running.
        /// </summary>
        /// <value><c>true</c> if is timer running; otherwise, <c>false</c>.</value>
        public bool IsTimerRunning { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is paused.
        /// </summary>
        /// <value><c>true</c> if is paused; otherwise, <c>false</c>.</value>
        public bool IsPaused { get; private set; }

        /// <summary>
        /// Gets the timer running for.
        /// </summary>
        /// <value>The timer running for.</value>
        public TimeSpan TimerRunningFor { get; private set; }

        /// <summary>
        /// Occurs when timer tick.
        /// </summary>
        public event EventHandler<ClockTickEventArgs> Timer_Tick;

        /// <summary>
        /// Start the clock
        /// </summary>
        /// <param name="reset_timer">If set to <c>true</c> reset_timer. Set to true if you not want to resume a paused timer.</param>
        public virtual void Start(bool reset_timer)
        {
            // Calling Start while the clock is running does nothing, so no second loop thread is
            // started.
            if (!IsTimerRunning)
            {
                if (reset_timer)
                {
                    //Reset the timer to 0
                    ResetTimer();
                }

                // Without a reset, the elapsed time and partial interval from before carry on.
                TimerLoop();
            }
        }

        /// <summary>
        /// Resume the clock after a pause
        /// </summary>
        public virtual void Resume()
        {
            // Resume only restarts the loop after Pause. Pause leaves IsTimerRunning true, so
            // Start would not restart it.
            if (IsPaused)
            {
                //Start the loop again
                TimerLoop();
            }
        }

        /// <summary>
        /// Pause the clock
        /// </summary>
        public virtual void Pause()
        {
            if (IsTimerRunning)
            {
                // The loop thread sees this flag on its next iteration and exits, so it may run
                // one more 50 ms step.
                IsPaused = true;
            }
        }

        /// <summary>
        /// Stop the clock
        /// </summary>
        public virtual void Stop()
        {
            // Counters are kept, so a later Start(false) continues from the previous elapsed time.
            IsTimerRunning = false;
        }

        /// <summary>
        /// Handles the timer loop.
        /// </summary>
        private void TimerLoop()
        {
            IsTimerRunning = true;
            IsPaused = false;
            int generation = ++_loopGeneration;

            // A fresh background thread is made on every start or resume, and it ends when the
            // running or paused flags stop it, or when a newer one has started.
            new Thread(() =>
            {
                while (IsTimerRunning && !IsPaused && generation == _loopGeneration)
                {
                    Thread.Sleep(timer_frequency_ms);
                    milliseconds_past += timer_frequency_ms;
                    TimerRunningFor = TimerRunningFor.Add(TimeSpan.FromMilliseconds(timer_frequency_ms));

                    // With an interval of 120, ticks fire at 150 ms because of the 50 ms steps.
                    // The reported elapsed time is the actual 150, not the interval.
                    if (milliseconds_past >= Interval)
                    {
                        TriggerTimerTick(milliseconds_past);
                        milliseconds_past = 0;
                    }
                }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Triggers the timer tick.
        /// </summary>
        /// <param name="ms_past">Ms past.</param>
        private void TriggerTimerTick(int ms_past)
        {
            // Make sure the Ticked event is executed on the main thread.
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                // The handler runs later on the main thread, so the timestamp is the dispatch
                // time, not the time the loop counted.
                Timer_Tick?.Invoke(this, new ClockTickEventArgs(TimeSpan.FromMilliseconds(ms_past), DateTime.Now));
            });
        }

        /// <summary>
        /// Reset the timer
        /// </summary>
        protected virtual void ResetTimer()
        {
            // This does not change IsTimerRunning, so Start only calls it when the clock is not
            // running.
            TimerRunningFor = new TimeSpan();
            milliseconds_past = 0;

            IsPaused = false;
        }
    }
}
