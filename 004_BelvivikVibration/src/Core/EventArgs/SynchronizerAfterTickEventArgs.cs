/*
 * Event data reporting whether a synchronizer tick changed anything.
 */
using System;

namespace Belvivik.Vibration.Core.EventArgs
{
    public class SynchronizerAfterTickEventArgs : System.EventArgs
    {
        public bool ChangesOccured { get; }

        public SynchronizerAfterTickEventArgs(bool changesOccured)
        {
            ChangesOccured = changesOccured;
        }
    }
}
