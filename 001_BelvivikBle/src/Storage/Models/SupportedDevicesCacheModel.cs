/*
 * JSON shapes for the cached supported-device list, a creation time plus brand and device-name
 * pairs, stored under short property names.
 */
using Newtonsoft.Json;
using Belvivik.Storage;

namespace Belvivik.Ble.Storage.Models;

public class SupportedDevicesCacheModel : ICachableObject
{
    [JsonProperty(PropertyName = "created")]
    public DateTime CacheCreated { get; set; }

    [JsonProperty(PropertyName = "data")]
    public List<BrandDeviceModel> Data { get; set; } = [];
}

public class BrandDeviceModel
{
    [JsonProperty(PropertyName = "brandname")]
    public string BrandName { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "devicename")]
    public string DeviceName { get; set; } = string.Empty;
}
