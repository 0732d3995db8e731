/*
 * Calls the vendor REST backend for the minimum app version, the supported Bluetooth device list
 * and Android purchase checks. Each method first checks for internet access and, when offline,
 * returns a fallback (null, an empty list or false) without sending a request. Requests share one
 * static HttpClient. Any HTTP error, non-success status or bad JSON is caught, reported to
 * ICrashlytics as non-fatal, and turned into the same fallback, so callers get that value instead
 * of an exception.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Belvivik.Utility.Services;


namespace Belvivik.Utility.Implementations;

public class RestService : IRestApiService
{
    /// <summary>
    /// One client for every instance: the service is transient, and each client holds its own
    /// connection pool.
    /// </summary>
    private static readonly HttpClient _client = new HttpClient();
    private readonly ICrashlytics _crashlytics;

    /// <summary>
    /// Read from the environment on every access; when BELVIVIK_REST_ENDPOINT is unset, the
    /// built-in address is used, and each method appends its path after a slash.
    /// </summary>
    private static string RestEndpoint => Environment.GetEnvironmentVariable("BELVIVIK_REST_ENDPOINT") ?? "https://api.vendor.example/client";
    private const string MinimumRemoteVersionAndroid = "minimumandroidversion";
    private const string MinimumRemoteVersionIos = "minimumiosversion";

    public RestService(ICrashlytics crashlytics)
    {
        _crashlytics = crashlytics;
    }

    #region RestService Functions
    public async Task<Version?> GetMinimumRequiredVersionForRemote()
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            return null;
        }

        // On Android the endpoint ends in "/minimumandroidversion"; every other platform requests
        // the iOS path.
        string endpoint = $"{RestEndpoint}/{(DeviceInfo.Current.Platform == DevicePlatform.Android ? MinimumRemoteVersionAndroid : MinimumRemoteVersionIos)}";

        try
        {
            HttpResponseMessage response = await _client.GetAsync(endpoint);

            // A non-success status throws HttpRequestException here, which the catch below reports
            // and maps to null.
            response.EnsureSuccessStatusCode();
            string json = await response.Content.ReadAsStringAsync();

            JObject jobject = JObject.Parse(json);
            // Expects an object with a string "version" field, for example "2.3.1", which becomes
            // Version 2.3.1; a missing or malformed value throws and ends in the catch.
            return new Version(jobject.Value<string>("version"));
        }
        catch (Exception ex)
        {
            _crashlytics.ReportNonFatalException(ex);
            return null;
        }


    }




    public async Task<List<T>> GetSupportedBluetoothDeviceList<T>() where T : class, new()
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            return new List<T>();
        }

        string endpoint = $"{RestEndpoint}/getsupportedbledevices";

        try
        {
            HttpResponseMessage response = await _client.GetAsync(endpoint);

            response.EnsureSuccessStatusCode();
            string json = await response.Content.ReadAsStringAsync();

            // The response must be a JSON array whose objects map onto the properties of the
            // caller's item class T.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<T>>(json);
        }
        catch (Exception ex)
        {
            _crashlytics.ReportNonFatalException(ex);
            return new List<T>();
        }

    }

    public async Task<bool> VerifyPurchaseAndroid(string receipt)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            return false;
        }

        string endpoint = $"{RestEndpoint}/v1.1/verifypurchasea";

        try
        {
            // The receipt string is posted unchanged as the body and labeled as JSON; the answer
            // is read from the response's "isvalid" field.
            HttpResponseMessage response = await _client.PostAsync(endpoint, new StringContent(receipt, Encoding.Default, "application/json"));

            response.EnsureSuccessStatusCode();
            string json = await response.Content.ReadAsStringAsync();

            JToken jtoken = JToken.Parse(json);
            return jtoken.Value<bool>("isvalid");
        }
        catch (Exception ex)
        {
            _crashlytics.ReportNonFatalException(ex);
            return false;
        }

    }

    public async Task<bool> VerifyRedeemedPurchaseAndroid(string receipt)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            return false;
        }

        // Same request and response shape as VerifyPurchaseAndroid, sent to the redeem path.
        string endpoint = $"{RestEndpoint}/v1.1/redeempurchasea";

        try { 
            HttpResponseMessage response = await _client.PostAsync(endpoint, new StringContent(receipt, Encoding.Default, "application/json"));

            response.EnsureSuccessStatusCode();
            string json = await response.Content.ReadAsStringAsync();

            JToken jtoken = JToken.Parse(json);
            return jtoken.Value<bool>("isvalid");
        }
        catch (Exception ex)
        {
            _crashlytics.ReportNonFatalException(ex);
            return false;
        }

    }

    #endregion
}
