/*
 * Carries the elapsed interval and the wall-clock moment of one clock tick to tick handlers.
 */
using System;

namespace Belvivik.Vibration.Core
{
	public class ClockTickEventArgs : System.EventArgs
	{
		public DateTime EventFiredTimeStamp { get; }
		public TimeSpan TimeElapsed { get; }

		public ClockTickEventArgs(TimeSpan timeElapsed, DateTime eventFiredTimeStamp)
		{
			TimeElapsed = timeElapsed;
			EventFiredTimeStamp = eventFiredTimeStamp;				
		}

	}
}
