/*
 * Message body with four string fields, serialized opt-in: only members marked JsonProperty are
 * read or written, under the names given there.
 */
using Newtonsoft.Json;

namespace KnxIPBridge.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ShadowDownThroughMsgModel
    {
        [JsonProperty("deviceId")]
        public string deviceId { get; set; }

        [JsonProperty("engineerId")]
        public string engineerId { get; set; }

        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("payload")]
        public string payload { get; set; }
    }
}
