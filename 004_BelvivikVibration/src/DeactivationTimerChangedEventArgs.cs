/*
 * Carries the remaining deactivation time to handlers whenever the vibrator countdown value is
 * set.
 */
using System;

namespace Belvivik.Vibration
{
    public class DeactivationTimerChangedEventArgs : EventArgs
    {
        public TimeSpan DeactivationTime { get; private set; }

        public DeactivationTimerChangedEventArgs(TimeSpan deactivationTime)
        {
            DeactivationTime = deactivationTime;
        }
    }
}
