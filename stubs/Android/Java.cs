// Stand-in for the Java interop types (Java.Lang) that the libraries name: Object, String and Throwable.
namespace Java.Lang
{
    public class Object
    {
    }

    /// <summary>A Java string as Java APIs hand it back; ToString gives the text.</summary>
    public sealed class String : Object
    {
        private readonly string _value;

        public String(string value) => _value = value;

        public override string ToString() => _value;
    }

    /// <summary>A .NET exception carried as a Java throwable.</summary>
    public class Throwable : Exception
    {
        public Throwable(string message, Exception inner) : base(message, inner)
        {
        }

        public static Throwable FromException(Exception exception) => new(exception.Message, exception);
    }
}

namespace Android.Runtime
{
    /// <summary>Stand-in for Xamarin's resource id table; the generated Resource classes call it.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
