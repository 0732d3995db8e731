/*
 * Appends campaign-tracking query parameters to a link, with a medium chosen by the running
 * platform.
 */
using System;
using Microsoft.Maui.Devices;

namespace Belvivik.Utility.Helpers;

public static class UrlHelpers
{
    private const string AndroidUtmQuery = "?utm_source=belvivik&utm_medium=app_android&utm_campaign=good_vibes";
    private const string IosUtmQuery = "?utm_source=belvivik&utm_medium=app_ios&utm_campaign=good_vibes";
    public static string BuildUtmUrl(string url)
    {
        // Setting Query replaces any query the input already has; every platform except Android
        // gets the iOS query.
        UriBuilder uriBuilder = new(url)
        {
            Query = DeviceInfo.Platform == DevicePlatform.Android ? AndroidUtmQuery : IosUtmQuery
        };
        return uriBuilder.Uri.ToString();
    }
}
