/*
 * Event data that holds one VibratorCommand, set in the constructor and read-only from outside
 * afterwards.
 */
using Belvivik.Remote.Commands;

namespace Belvivik.Remote.EventArgs {
    public class CommandEventArgs : System.EventArgs {
        public VibratorCommand Command { get; private set; }

        public CommandEventArgs(VibratorCommand command) {
            Command = command;
        }
    }
}
