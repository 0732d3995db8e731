/*
 * Registers the vibration services on a MAUI app builder and returns the same builder so calls can
 * chain.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Belvivik.Storage;
using Belvivik.Utility.Services;
using Belvivik.Vibration.Abstractions;
using Belvivik.Vibration.Analytics;
using Belvivik.Vibration.Platforms.Android;
using Belvivik.Vibration.Storage;

namespace Belvivik.Vibration.Extensions
{
    public static class ServicesExtensions
    {
        public static MauiAppBuilder ConfigureVibration(this MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<IPlatformVibrator, PlatformVibrator>();
            builder.Services.AddTransient<IStorage, VibrationStorage>();
            // Two IAnalytics registrations coexist; VibratorService takes all of them as a
            // sequence and selects the one for vibration analytics.
            builder.Services.AddTransient<IAnalytics, VibrationAnalytics>();
            builder.Services.AddTransient<IAnalytics, PatternAnalytics>();
            builder.Services.AddSingleton<IVibratorService, VibratorService>();

            return builder;
        }
    }
}
