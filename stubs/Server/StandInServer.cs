// Stand-in for the vendor's backend, started with --urls http://127.0.0.1:PORT. Under /client it
// answers the minimum app versions from its settings, the supported BLE toys from
// Data/supportedbledevices.json, and refuses every purchase and redeem receipt, as a licence server
// stand-in must. The remote hub (RemoteHub) is at /remotehub.
namespace Belvivik.Stubs.Server;

public static class StandInServer
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Services.AddSignalR();
        builder.Services.AddSingleton<RemoteSessions>();
        var app = builder.Build();
        app.MapHub<RemoteHub>("/remotehub");
        var client = app.MapGroup("/client");

        client.MapGet("/minimumandroidversion", (IConfiguration configuration) => Results.Json(new { version = configuration["Client:MinimumAndroidVersion"] }));
        client.MapGet("/minimumiosversion", (IConfiguration configuration) => Results.Json(new { version = configuration["Client:MinimumIosVersion"] }));
        client.MapGet("/getsupportedbledevices", () => Results.Text(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "supportedbledevices.json")), "application/json"));
        client.MapPost("/v1.1/verifypurchasea", () => Results.Json(new { isvalid = false }));
        client.MapPost("/v1.1/redeempurchasea", () => Results.Json(new { isvalid = false }));

        return app;
    }
}
