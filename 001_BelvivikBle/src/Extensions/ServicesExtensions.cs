/*
 * Registers the Bluetooth module in the MAUI dependency container: analytics, the Plugin.BLE entry
 * point and its adapter, BLE storage and the Bluetooth service.
 */
using Microsoft.Extensions.DependencyInjection;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Belvivik.Ble.Analytics;
using Belvivik.Ble.Storage;
using Belvivik.Utility.Services;
using Belvivik.Storage;

namespace Belvivik.Ble.Extensions;

public static class ServicesExtensions
{
    public static MauiAppBuilder ConfigureBluetooth(this MauiAppBuilder builder)
    {
        builder.Services.AddTransient<IAnalytics, BluetoothAnalytics>();
        builder.Services.AddSingleton(_ => CrossBluetoothLE.Current);
        // Resolves the adapter from the IBluetoothLE singleton registered just above, so it
        // depends on that registration.
        builder.Services.AddSingleton(provider => provider.GetRequiredService<IBluetoothLE>().Adapter);

        // Registered as IStorage, so it reaches consumers such as BluetoothAnalytics through their
        // IEnumerable<IStorage>.
        builder.Services.AddSingleton<IStorage, BleStorage>();
        
        builder.Services.AddSingleton<IBluetoothService, BelvivikBluetoothService>();

        return builder;
    }
}
