// Stand-in for Android.Graphics, Android.Views, Android.Widget and Android.Text.Method: the native
// views that MAUI handlers hand to the behaviours, with what was set on them kept for reading back.
namespace Android.Graphics
{
    public readonly record struct Color(byte A, byte R, byte G, byte B);
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>The colour filter last applied, or null while none is set.</summary>
        public (Android.Graphics.Color Color, Microsoft.Maui.FilterMode Mode)? ColorFilter { get; internal set; }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new();
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public Android.Graphics.Drawables.Drawable? Background { get; set; } = new();
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public Android.Text.Method.IMovementMethod? MovementMethod { get; set; }
    }

    public class EditText : TextView
    {
    }
}
