/*
 * Runs write commands one at a time on a background loop and keeps only the newest pending
 * command, so a command waiting to start is replaced by any later one. A failing command is
 * retried until a newer one arrives or it has failed six times. The lock guards the fields shared
 * by callers and the loop, and the awaited command runs outside it.
 */
using Belvivik.Utility.Extensions;

namespace Belvivik.Ble.Helpers;

public class CommunicationWriteQueue
{
    private const int MaxRetryCount = 5;
    
    private readonly object _commandLock = new();

    private volatile Func<Task>? _currentlyRunningWriteCommand;

    private volatile Func<Task>? _nextWriteCommand;

    private int _retryCount;

    private bool _isWriteLoopRunning;

    public void RunWriteCommand(Func<Task> command)
    {
        lock (_commandLock)
        {
            _nextWriteCommand = command;

            // The loop is started only when none runs; otherwise the running loop picks up the
            // pending command.
            if (_isWriteLoopRunning)
            {
                return;
            }

            _isWriteLoopRunning = true;
        }

        RunWriteCommandLoop().Forget();
    }

    private async Task RunWriteCommandLoop()
    {
        do
        {
            lock (_commandLock)
            {
                if (_nextWriteCommand is not null)
                {
                    _currentlyRunningWriteCommand = _nextWriteCommand;
                    _nextWriteCommand = null;
                    _retryCount = 0;
                }
                else if (_retryCount > MaxRetryCount || _currentlyRunningWriteCommand is null)
                {
                    // Written or given up, with nothing pending: the next command starts a new loop.
                    _currentlyRunningWriteCommand = null;
                    _isWriteLoopRunning = false;
                    break;
                }
            }

            try
            {
                // Not null here: it was either just taken from the pending slot, or the branch
                // above would have ended the loop.
                await _currentlyRunningWriteCommand!();

                lock (_commandLock)
                {
                    // Clearing marks success, so the next pass ends the loop unless a new command
                    // is pending.
                    _currentlyRunningWriteCommand = null;
                }
            }
            catch
            {
                // With MaxRetryCount 5, counts 1 to 5 rerun the same command and count 6 ends the
                // loop, giving six attempts in all; a newly pending command resets the count.
                _retryCount++;
            }
        }
        while (true);
    }
}
