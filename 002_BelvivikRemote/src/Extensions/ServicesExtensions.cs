/*
 * Registers the remote feature's services on a MAUI app builder and returns the same builder so
 * calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Belvivik.Remote.Abstractions;
using Belvivik.Remote.Analytics;
using Belvivik.Remote.Storage;
using Belvivik.Storage;
using Belvivik.Utility.Services;

namespace Belvivik.Remote.Extensions {
    public static class ServicesExtensions {
        public static MauiAppBuilder ConfigureRemote(this MauiAppBuilder builder) {
            // Storage and analytics are transient, so each resolution creates a new instance; the
            // hub service is a singleton, so every consumer shares its connection state.
            builder.Services.AddTransient<IStorage, RemoteStorage>();
            builder.Services.AddTransient<IAnalytics, RemoteAnalytics>();
            builder.Services.AddSingleton<IRemoteHubService, RemoteHubService>();
            return builder;
        }
    }
}
