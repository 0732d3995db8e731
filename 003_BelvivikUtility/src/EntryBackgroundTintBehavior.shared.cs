using Microsoft.Maui.Controls;

#if ANDROID
using Microsoft.Maui.Platform;
using BgColorExtensions = Microsoft.Maui.Controls.Compatibility.Platform.Android.ColorExtensions;
#endif

namespace Belvivik.Utility;

public class EntryBackgroundTintBehavior : Behavior<Entry>
{
    public static readonly BindableProperty BackgroundTintProperty =
        BindableProperty.Create("BackgroundTint", typeof(Color), typeof(EntryBackgroundTintBehavior), Colors.White);

    public Color BackgroundTint
    {
        get => (Color)GetValue(BackgroundTintProperty);
        set => SetValue(BackgroundTintProperty, value);
    }

    protected override void OnAttachedTo(Entry bindable)
    {
        bindable.HandlerChanged += Bindable_HandlerChanged;

        if (bindable.Handler != null)
        {
            SetBackgroundTint(bindable);
        }

        base.OnAttachedTo(bindable);
    }

    protected override void OnDetachingFrom(Entry bindable)
    {
        bindable.HandlerChanged -= Bindable_HandlerChanged;
        base.OnDetachingFrom(bindable);
    }

    private void Bindable_HandlerChanged(object sender, EventArgs e)
    {
        SetBackgroundTint((Entry)sender);
    }

    private void SetBackgroundTint(Entry entry)
    {
#if ANDROID
        if (entry?.Handler?.PlatformView is Android.Widget.EditText editText)
        {
            var background = editText.Background;
            if (background is null)
                return;

            background.SetColorFilter(BgColorExtensions.ToAndroid(BackgroundTint), Microsoft.Maui.FilterMode.SrcAtop);
        }
#endif
    }
}
