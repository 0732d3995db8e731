namespace Belvivik.Utility.Lifecycle;

/// <summary>
/// A service that AppLifecycleManagerService tells of every lifecycle state before it raises its
/// own events.
/// </summary>
public interface ILifecycleListenerService
{
    ValueTask OnCreated(object? sender, EventArgs args);

    ValueTask OnActivated(object? sender, EventArgs args);

    ValueTask OnResumed(object? sender, EventArgs args);

    ValueTask OnDeactivated(object? sender, EventArgs args);

    ValueTask OnStopped(object? sender, EventArgs args);

    ValueTask OnDestroying(object? sender, EventArgs args);

    ValueTask OnActivityResult(int requestCode, int resultCode, object data);
}
