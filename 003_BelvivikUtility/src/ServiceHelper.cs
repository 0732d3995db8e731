using System.Diagnostics.CodeAnalysis;

namespace Belvivik.Utility;

public static class ServiceHelper
{
    /// <summary>
    /// Gets the current service provider
    /// </summary>
    public static IServiceProvider Current =>
#if WINDOWS10_0_17763_0_OR_GREATER
		MauiWinUIApplication.Current.Services;
#elif ANDROID
 MauiApplication.Current.Services;
#elif IOS || MACCATALYST
		MauiUIApplicationDelegate.Current.Services;
#else
		null;
#endif

    /// <summary>
    /// Gets a service of type <typeparamref name="TService" /> from the <see cref="Current" /> service provider.
    /// </summary>
    /// <typeparam name="TService">The type of service object to get.</typeparam>
    /// <returns>A service object of type <typeparamref name="TService" />, or the default value if there is none.</returns>
    public static TService GetService<TService>()
        => Current.GetService<TService>();

    /// <summary>
    /// Gets an enumeration of services of type <typeparamref name="TService" /> from the <see cref="Current" /> service provider.
    /// </summary>
    /// <typeparam name="TService">The type of service object to get.</typeparam>
    /// <returns>An enumeration of services of type <typeparamref name="TService" />.</returns>
    public static IEnumerable<TService> GetServices<TService>()
        => Current.GetServices<TService>();

    /// <summary>
    /// Gets required service of type <typeparamref name="TService" /> from the <see cref="Current" /> service provider.
    /// </summary>
    /// <typeparam name="TService">The type of service object to get.</typeparam>
    /// <returns>A service object of type <typeparamref name="TService" />.</returns>
    /// <exception cref="InvalidOperationException">There is no service of type <typeparamref name="TService" />.</exception>
    public static TService GetRequiredService<TService>() where TService : notnull
        => Current.GetRequiredService<TService>();

    /// <summary>
    /// Gets a service of type <typeparamref name="TService" /> from the <see cref="Current" /> service provider.
    /// </summary>
    /// <typeparam name="TService">The type of service object to get.</typeparam>
    /// <returns><c>true</c> if a service object of type <typeparamref name="TService" /> was found.</returns>
    public static bool TryGetService<TService>([NotNullWhen(true)] out TService? service) where TService : notnull
        => (service = Current.GetService<TService>()) is not null;

    /// <summary>
    /// Gets an enumeration of services of type <typeparamref name="TService" /> from the <see cref="Current" /> service provider.
    /// </summary>
    /// <typeparam name="TService">The type of service object to get.</typeparam>
    /// <returns><c>true</c> if an enumeration of services of type <typeparamref name="TService" /> was returned.</returns>
    public static bool TryGetServices<TService>([NotNullWhen(true)] out IEnumerable<TService>? services) where TService : notnull
        => (services = Current.GetServices<TService>()) is not null;
}
