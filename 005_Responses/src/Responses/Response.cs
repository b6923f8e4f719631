/*
 * A base reply that holds the status key shared by the success and error replies.
 */
using Newtonsoft.Json;

namespace MelveMex.Sync.Common.Responses
{
    public enum ResponseStatus
    {
        Success,
        Error
    }

    public class Response
    {
        [JsonProperty("status")]
        public ResponseStatus Status { get; set; }
    }
}
