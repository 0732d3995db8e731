namespace Other;

/// <summary>
/// An activity outside the app's Belvivik namespaces, such as a third-party one.
/// </summary>
public class ForeignActivity : Android.App.Activity
{
}
