/*
 * Six lifecycle events plus an activity-result event, each paired with an On method that returns
 * ValueTask; the Android registration in ServicesExtensions calls OnActivityResult with the
 * request code, the result code cast to int, and the intent as object.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using System;
using System.Threading.Tasks;


namespace Belvivik.Utility.Lifecycle;

public interface ILifecycleListener
{
    event EventHandler Created;

    event EventHandler Activated;

    event EventHandler Resumed;

    event EventHandler Deactivated;

    event EventHandler Stopped;

    event EventHandler Destroying;

    event EventHandler<ActivityResultEventArgs> ActivityResult;

    ValueTask OnCreated(object sender, EventArgs args);

    ValueTask OnActivated(object sender, EventArgs args);

    ValueTask OnResumed(object sender, EventArgs args);

    ValueTask OnDeactivated(object sender, EventArgs args);

    ValueTask OnStopped(object sender, EventArgs args);

    ValueTask OnDestroying(object sender, EventArgs args);

    ValueTask OnActivityResult(int requestCode, int resultCode, object data);
}
