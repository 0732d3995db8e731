/*
 * Checks what the REST service returns in three cases: the server started by StartServer is
 * reachable, there is no network access, or the endpoint points at a path the server does not
 * serve. Each test starts a fresh TestHost first, because Start resets the endpoint variables and
 * the network state, and only then starts the server, whose URLs overwrite those variables. Each
 * test counts the exceptions Crashlytics has recorded before and after its calls, which separates
 * silent fallbacks from reported ones.
 */
using Belvivik.Stubs.Server;
using Belvivik.Utility.Services;
using Firebase.Crashlytics;
using Microsoft.AspNetCore.Builder;
using Microsoft.Maui.Networking;
using Newtonsoft.Json;

namespace Belvivik.Tests;

public class RestServiceTests
{
    /// <summary>
    /// Only devicename is mapped, through its JSON property name, and the device-list check reads
    /// only this property.
    /// </summary>
    public class SupportedDevice
    {
        [JsonProperty(PropertyName = "devicename")]
        public string DeviceName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Starts the stand-in vendor server on a loopback port (a free one by default) and points the
    /// libraries' REST client and remote hub at it.
    /// </summary>
    public static async Task<WebApplication> StartServer(int port = 0)
    {
        // Port 0 lets the server bind any free port, so the address actually used is read back
        // from server.Urls rather than taken from the port argument.
        var server = StandInServer.Create(["--urls", $"http://127.0.0.1:{port}"]);
        await server.StartAsync();
        // This runs after StartAsync so that the bound address is the one written. Callers must
        // call this after TestHost.Start, which sets these same variables to other values.
        Environment.SetEnvironmentVariable("BELVIVIK_REST_ENDPOINT", server.Urls.First() + "/client");
        Environment.SetEnvironmentVariable("BELVIVIK_REMOTE_HUB_URL", server.Urls.First() + "/remotehub");
        return server;
    }

    [Fact]
    public async Task U5_RestService_AgainstTheStandInServer()
    {
        var rest = TestHost.Start().Get<IRestApiService>();
        // The server starts after the host so that its URLs replace the ones Start wrote, and
        // await using stops it when the test ends.
        await using var server = await StartServer();
        // This is the baseline count, because the last assertion requires that none of the four
        // calls recorded an exception.
        var reported = FirebaseCrashlytics.Instance.RecordedExceptions.Count;

        Assert.Equal(new Version(4, 2, 0), await rest.GetMinimumRequiredVersionForRemote());
        Assert.Contains("Duo", (await rest.GetSupportedBluetoothDeviceList<SupportedDevice>()).Select(device => device.DeviceName));
        Assert.False(await rest.VerifyPurchaseAndroid("{\"receipt\":\"r\"}"));
        Assert.False(await rest.VerifyRedeemedPurchaseAndroid("{\"receipt\":\"r\"}"));
        Assert.Equal(reported, FirebaseCrashlytics.Instance.RecordedExceptions.Count);
    }

    [Fact]
    public async Task U5_RestService_OfflineGivesFallbacksWithoutARequest()
    {
        var rest = TestHost.Start().Get<IRestApiService>();
        // No server is started here, and with no network access the service must return its
        // fallbacks; the final count check shows that nothing was reported.
        Connectivity.NetworkAccess = NetworkAccess.None;
        var reported = FirebaseCrashlytics.Instance.RecordedExceptions.Count;

        Assert.Null(await rest.GetMinimumRequiredVersionForRemote());
        Assert.Empty(await rest.GetSupportedBluetoothDeviceList<SupportedDevice>());
        Assert.False(await rest.VerifyPurchaseAndroid("r"));
        Assert.False(await rest.VerifyRedeemedPurchaseAndroid("r"));
        Assert.Equal(reported, FirebaseCrashlytics.Instance.RecordedExceptions.Count);
    }

    [Fact]
    public async Task U5_RestService_ServerErrorGivesFallbacksAndReports()
    {
        var rest = TestHost.Start().Get<IRestApiService>();
        await using var server = await StartServer();
        // The endpoint points at a path the server does not map, so the server is reachable but
        // every request fails.
        Environment.SetEnvironmentVariable("BELVIVIK_REST_ENDPOINT", server.Urls.First() + "/nothing-here");
        var reported = FirebaseCrashlytics.Instance.RecordedExceptions.Count;

        Assert.Null(await rest.GetMinimumRequiredVersionForRemote());
        Assert.Empty(await rest.GetSupportedBluetoothDeviceList<SupportedDevice>());
        Assert.False(await rest.VerifyPurchaseAndroid("r"));
        // Each of the three failed calls records one exception, and each recorded exception wraps
        // an HttpRequestException.
        Assert.Equal(reported + 3, FirebaseCrashlytics.Instance.RecordedExceptions.Count);
        Assert.All(FirebaseCrashlytics.Instance.RecordedExceptions.TakeLast(3), e => Assert.IsType<HttpRequestException>(e.InnerException));
    }
}
