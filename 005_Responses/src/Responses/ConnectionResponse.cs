/*
 * A success reply that carries a connection id, which Newtonsoft.Json writes under the
 * connection_id key beside status.
 */
using Newtonsoft.Json;

namespace MelveMex.Sync.Common.Responses
{
    public class ConnectionResponse : Response
    {
        public ConnectionResponse(string connectionId)
        {
            Status = ResponseStatus.Success;
            ConnectionId = connectionId;
        }

        [JsonProperty("connection_id")]
        public string ConnectionId { get; set; }
    }
}
