/*
 * Fans out each lifecycle callback to every injected listener service, then raises the matching
 * event on itself for plain subscribers. Listeners are awaited one after another in the order the
 * collection enumerates, so each starts only after the previous one has finished. The event fires
 * last, after all listeners complete. If a listener throws, the later listeners and the event are
 * skipped for that call.
 */
namespace Belvivik.Utility.Lifecycle;

public class AppLifecycleManagerService(
    IEnumerable<ILifecycleListenerService> lifecycleListenerServices
    ) : ILifecycleListener
{
    /// <summary>
    /// Enumerated anew on every callback. With an empty collection, each callback just raises its
    /// event.
    /// </summary>
    readonly IEnumerable<ILifecycleListenerService> _lifecycleListenerServices = lifecycleListenerServices;

    public event EventHandler? Created;
    public event EventHandler? Activated;
    public event EventHandler? Resumed;
    public event EventHandler? Deactivated;
    public event EventHandler? Stopped;
    public event EventHandler? Destroying;
    public event EventHandler<ActivityResultEventArgs>? ActivityResult;


    /// <summary>
    /// ConfigureAwait(false) on each await means later listeners and the Created event may run on a
    /// thread-pool thread rather than the caller's context, so subscribers touching UI must marshal
    /// back themselves; the same holds for every callback below.
    /// </summary>
    public async ValueTask OnCreated(object? sender, EventArgs args)
    {
        foreach (var lifecycleListenerService in _lifecycleListenerServices)
        {
            await lifecycleListenerService.OnCreated(sender, args).ConfigureAwait(false);
        }

        Created?.Invoke(sender, args);
    }

    public async ValueTask OnActivated(object? sender, EventArgs args)
    {
        foreach (var lifecycleListenerService in _lifecycleListenerServices)
        {
            await lifecycleListenerService.OnActivated(sender, args).ConfigureAwait(false);
        }

        Activated?.Invoke(sender, args);
    }

    public async ValueTask OnDeactivated(object? sender, EventArgs args)
    {
        foreach (var lifecycleListenerService in _lifecycleListenerServices)
        {
            await lifecycleListenerService.OnDeactivated(sender, args).ConfigureAwait(false);
        }

        Deactivated?.Invoke(sender, args);
    }

    public async ValueTask OnStopped(object? sender, EventArgs args)
    {
        foreach (var lifecycleListenerService in _lifecycleListenerServices)
        {
            await lifecycleListenerService.OnStopped(sender, args).ConfigureAwait(false);
        }

        Stopped?.Invoke(sender, args);
    }

    public async ValueTask OnResumed(object? sender, EventArgs args)
    {
        foreach (var lifecycleListenerService in _lifecycleListenerServices)
        {
            await lifecycleListenerService.OnResumed(sender, args).ConfigureAwait(false);
        }

        Resumed?.Invoke(sender, args);
    }

    public async ValueTask OnDestroying(object? sender, EventArgs args)
    {
        foreach (var lifecycleListenerService in _lifecycleListenerServices)
        {
            await lifecycleListenerService.OnDestroying(sender, args).ConfigureAwait(false);
        }

        Destroying?.Invoke(sender, args);
    }

    /// <summary>
    /// This callback has no sender parameter, so the ActivityResult event reports this manager as
    /// sender and wraps the three values in ActivityResultEventArgs; data goes unchanged to each
    /// listener.
    /// </summary>
    public async ValueTask OnActivityResult(
        int requestCode,
        int resultCode,
        object data)
    {
        foreach (var lifecycleListenerService in _lifecycleListenerServices)
        {
            await lifecycleListenerService.OnActivityResult(requestCode, resultCode, data)
                .ConfigureAwait(false);
        }

        ActivityResult?.Invoke(this, new ActivityResultEventArgs(requestCode, resultCode, data));
    }
}
