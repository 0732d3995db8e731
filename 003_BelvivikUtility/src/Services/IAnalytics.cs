namespace Belvivik.Utility.Services;

/// <summary>
/// Marker for the libraries' analytics loggers; they are registered as IAnalytics and picked by
/// type through AnalyticsExtensions.
/// </summary>
public interface IAnalytics
{
}
