/*
 * Groups one engine with its tick intervals, its tick handler and a running total of elapsed time.
 * Only TickIntervals and PassedTime can change after construction.
 */
using System;
using System.Collections.Generic;

namespace Belvivik.Vibration.Core
{
    public class EngineSynchronizerItem
    {
        public EngineSynchronizerItem(Engine engine, IReadOnlyList<int> tickIntervals, Action<object, ClockTickEventArgs> tickEventHandler)
        {
            Engine = engine;
            TickIntervals = tickIntervals;
            TickEventHandler = tickEventHandler;
        }

        public Engine Engine { get; }
        public Action<object, ClockTickEventArgs> TickEventHandler { get; }
        public IReadOnlyList<int> TickIntervals { get; set; }

        /// <summary>
        /// Starts at zero; anything that uses this item must add to it and reset it itself.
        /// </summary>
        public TimeSpan PassedTime { get; set; } = TimeSpan.Zero;
    }
}
