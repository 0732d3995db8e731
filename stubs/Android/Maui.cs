// Stand-in for MAUI's Android-only members: MauiApplication, the Android lifecycle builders, the
// Compatibility ColorExtensions and the drawable colour filter extension.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;

namespace Microsoft.Maui
{
    /// <summary>
    /// The app's Android application: OnCreate builds the MauiApp and gives its Application a
    /// handler with a MauiContext, as MAUI does on Android.
    /// </summary>
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        public static MauiApplication Current { get; private set; } = null!;

        public IServiceProvider Services { get; private set; } = null!;

        public IApplication Application { get; private set; } = null!;

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Current = this;
            IPlatformApplication.Current = this;
            base.OnCreate();

            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();

            var handler = new HostApplicationHandler();
            handler.SetMauiContext(new MauiContext(Services));
            Application.Handler = handler;
        }

        private sealed class HostApplicationHandler : ApplicationHandler
        {
            /// <summary>
            /// The platform element is the handler itself, not the Android application as in MAUI.
            /// </summary>
            protected override object CreatePlatformElement() => this;
        }
    }
}

namespace Microsoft.Maui.LifecycleEvents
{
    public static class AndroidLifecycle
    {
        public delegate void OnActivityResult(Android.App.Activity activity, int requestCode, Android.App.Result resultCode, Android.Content.Intent? data);
    }

    public interface IAndroidLifecycleBuilder : ILifecycleBuilder
    {
    }

    public static class AndroidLifecycleExtensions
    {
        public static ILifecycleBuilder AddAndroid(this ILifecycleBuilder builder, Action<IAndroidLifecycleBuilder> configureDelegate)
        {
            configureDelegate(new AndroidLifecycleBuilder(builder));
            return builder;
        }

        public static IAndroidLifecycleBuilder OnActivityResult(this IAndroidLifecycleBuilder lifecycle, AndroidLifecycle.OnActivityResult del)
        {
            lifecycle.AddEvent(nameof(AndroidLifecycle.OnActivityResult), del);
            return lifecycle;
        }

        private sealed class AndroidLifecycleBuilder(ILifecycleBuilder builder) : IAndroidLifecycleBuilder
        {
            public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate => builder.AddEvent(eventName, action);
        }
    }
}

namespace Microsoft.Maui.Platform
{
    public static class DrawableExtensions
    {
        /// <summary>
        /// Only stores the pair for reading back; nothing is drawn.
        /// </summary>
        public static void SetColorFilter(this Android.Graphics.Drawables.Drawable drawable, Android.Graphics.Color color, FilterMode mode)
            => drawable.ColorFilter = (color, mode);
    }
}

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Microsoft.Maui.Graphics.Color color)
        {
            color.ToRgba(out var r, out var g, out var b, out var a);
            return new global::Android.Graphics.Color(a, r, g, b);
        }
    }
}
