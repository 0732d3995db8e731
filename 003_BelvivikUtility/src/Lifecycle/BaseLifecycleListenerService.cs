/*
 * Gives listener services a default in which each lifecycle callback synchronously raises its
 * matching event and returns an already completed ValueTask, so nothing is awaited. Subclasses
 * override only the callbacks they need. An override that does not call the base method stops that
 * event from being raised.
 */
namespace Belvivik.Utility.Lifecycle
{
    public abstract class BaseLifecycleListenerService : ILifecycleListenerService
    {
        public event EventHandler? Created;

        public event EventHandler? Activated;

        public event EventHandler? Resumed;

        public event EventHandler? Deactivated;

        public event EventHandler? Stopped;

        public event EventHandler? Destroying;

        public event EventHandler<ActivityResultEventArgs>? ActivityResult;

        /// <summary>
        /// Subscribers run on the calling thread before this returns. An exception from a
        /// subscriber is thrown synchronously instead of being carried in the returned ValueTask.
        /// </summary>
        public virtual ValueTask OnCreated(object? sender, EventArgs args)
        {
            Created?.Invoke(sender, args);

            return ValueTask.CompletedTask;
        }

        public virtual ValueTask OnActivated(object? sender, EventArgs args)
        {
            Activated?.Invoke(sender, args);

            return ValueTask.CompletedTask;
        }

        public virtual ValueTask OnDeactivated(object? sender, EventArgs args)
        {
            Deactivated?.Invoke(sender, args);

            return ValueTask.CompletedTask;
        }

        public virtual ValueTask OnStopped(object? sender, EventArgs args)
        {
            Stopped?.Invoke(sender, args);

            return ValueTask.CompletedTask;
        }

        public virtual ValueTask OnResumed(object? sender, EventArgs args)
        {
            Resumed?.Invoke(sender, args);

            return ValueTask.CompletedTask;
        }

        public virtual ValueTask OnDestroying(object? sender, EventArgs args)
        {
            Destroying?.Invoke(sender, args);

            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// Raises ActivityResult with this instance as sender, since the callback carries no sender
        /// of its own.
        /// </summary>
        public virtual ValueTask OnActivityResult(int requestCode, int resultCode, object data)
        {
            ActivityResult?.Invoke(this, new ActivityResultEventArgs(requestCode, resultCode, data));

            return ValueTask.CompletedTask;
        }
    }
}
