/*
 * Finds a logger of a given type among the registered IAnalytics implementations, either strictly
 * or through Try variants that report absence with false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Belvivik.Utility.Services;

public static class AnalyticsExtensions
{
    public static T GetAnalytics<T>(this IEnumerable<IAnalytics> analyticsLoggers) where T : class, IAnalytics
    {
        // First picks the earliest logger of type T in sequence order; when there is none, First
        // itself throws InvalidOperationException.
        return analyticsLoggers.First(static x => x is T) is not T logger
            ? throw new InvalidOperationException($"{typeof(T).Name} could not be resolved. Make sure the analytics logger is registered.")
            : logger;
    }

    public static bool TryGetAnalytics<T>(this IEnumerable<IAnalytics> analyticsLoggers, [NotNullWhen(true)] out T? analyticsLogger)
        where T : class, IAnalytics
    {
        analyticsLogger = analyticsLoggers.FirstOrDefault(static x => x is T) as T;

        return analyticsLogger != null;
    }

    public static bool TryGetAnalytics<T>(this IServiceProvider serviceProvider, [NotNullWhen(true)] out T? analyticsLogger) where T : class, IAnalytics
    {
        // Resolves every registered IAnalytics from the provider on each call and keeps the first
        // of type T; with no match, the logger is null and the result is false.
        analyticsLogger = serviceProvider.GetServices<IAnalytics>()?.FirstOrDefault(static x => x is T) as T;
        return analyticsLogger != null;
    }
}
