/*
 * Session pin and instance id, serialized by Newtonsoft.Json under the lowercase names sessionpin
 * and instanceid.
 */
using Newtonsoft.Json;

namespace Belvivik.Remote {
    public class RemoteServiceAuthData {
        [JsonProperty(PropertyName = "sessionpin")]
        public int SessionPin { get; set; }

        [JsonProperty(PropertyName = "instanceid")]
        public string InstanceId { get; set; } = string.Empty;
    }
}
