/*
 * Stored record of a remote session: role type, auth data and last activity time, under lowercase
 * JSON names. Role and auth data read as nullable, but their setters are annotated to disallow
 * null.
 */
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Belvivik.Remote.Storage {
    public class RemoteSessionSettingsModel {

        [JsonProperty(PropertyName = "sessionrole")]
        public Type? SessionRole { get; [param: DisallowNull] set; }

        [JsonProperty(PropertyName = "authdata")]
        public RemoteServiceAuthData? AuthData { get; [param: DisallowNull] set; }

        [JsonProperty(PropertyName = "lastactive")]
        public DateTime LastActive { get; set; }
    }
}
