using Microsoft.Maui.Controls;

#if ANDROID
using ALinkMovementMethod = Android.Text.Method.LinkMovementMethod;
#endif

namespace Belvivik.Utility;

public class MovementMethodLinkBehavior : Behavior<Label>
{
    protected override void OnAttachedTo(Label bindable)
    {
        bindable.HandlerChanged += Bindable_HandlerChanged;

        if (bindable.Handler != null)
        {
            SetMovementMethod(bindable);
        }

        base.OnAttachedTo(bindable);
    }

    protected override void OnDetachingFrom(Label bindable)
    {
        bindable.HandlerChanged -= Bindable_HandlerChanged;
        base.OnDetachingFrom(bindable);
    }

    private void Bindable_HandlerChanged(object sender, EventArgs e)
    {
        SetMovementMethod((Label)sender);
    }

    private void SetMovementMethod(Label label)
    {
#if ANDROID
        if (label?.Handler?.PlatformView is Android.Widget.TextView textView)
        {
            textView.MovementMethod = ALinkMovementMethod.Instance;
        }
#endif
    }

}
