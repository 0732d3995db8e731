/*
 * Holds app-wide constants and builds the vendor site links, choosing a German or a default page
 * for each link from the current culture. Each URL property forwards to a private getter that
 * checks whether CultureInfo.CurrentCulture's two-letter language name is "de" and returns one of
 * two fixed addresses. Nothing is cached, so a change of culture shows on the next read.
 */
using Microsoft.Maui.Graphics;
using System.Globalization;

namespace Belvivik.Utility.Constants;

public static class BelvivikAppConstants
{
    public static Color BelvivikPrimary = Color.FromArgb("8C50E2");
    public const int TrialDays = 7;
    public const int RewardedAdPrice = 30;
    public const string ColorCodeRed = "#FD0707";
    public const string ColorCodeGreen = "#1AAC0C";


    #region Urls

    /// <summary>
    /// Computed on every access rather than stored, so fetch the value when the link is opened
    /// instead of keeping a copy taken at startup.
    /// </summary>
    public static string BelvivikWebsite => GetLocalizedBelvivikWebsiteUrl();

    public static string PrivacyPolicyUrl => GetLocalizedPrivacyPolicyUrl();

    public static string TermsOfUseUrl => GetLocalizedTermsOfUseUrl();

    public static string ContactUrl => GetLocalizedContactUrl();

    public static string ShopWebsiteUrl => GetLocalizedShopWebsiteUrl();

    public static string SupportedDeviceListWebsiteUrl => GetLocalizedSupportedDeviceListWebsiteUrl();

    public static string DownloadWebsiteUrl => GetLocalizedDownloadWebsiteUrl();
    #endregion

    #region Private Locale Handler
    private static string GetLocalizedBelvivikWebsiteUrl()
    {
        // Every German culture maps to "de", so de-DE, de-AT and de-CH all get the German page;
        // every other language, including the invariant culture's "iv", gets the default page.
        return CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "de" ? "https://vendor.example/de" : "https://vendor.example";
    }

    private static string GetLocalizedPrivacyPolicyUrl()
    {
        return CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "de" ? "https://vendor.example/de/datenschutz" : "https://vendor.example/privacy-policy";
    }

    private static string GetLocalizedTermsOfUseUrl()
    {
        return CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "de" ? "https://vendor.example/de/agb" : "https://vendor.example/terms-conditions";
    }

    private static string GetLocalizedContactUrl()
    {
        return CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "de" ? "https://vendor.example/de/kontakt" : "https://vendor.example/contact";
    }

    private static string GetLocalizedShopWebsiteUrl()
    {
        return CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "de" ? "https://vendor.example/de/shop" : "https://vendor.example/store";
    }

    private static string GetLocalizedSupportedDeviceListWebsiteUrl()
    {
        return CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "de" ? "https://vendor.example/de/shop/unterstutzte-gerate" : "https://vendor.example/store/supported-devices";
    }

    private static string GetLocalizedDownloadWebsiteUrl()
    {
        return CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "de" ? "https://vendor.example/de/die-app-herunterladen" : "https://vendor.example/en/download-the-app";
    }

    #endregion
}
