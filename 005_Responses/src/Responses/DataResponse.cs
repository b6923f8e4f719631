/*
 * A success reply that wraps a string array, written by Newtonsoft.Json under the data key beside
 * status.
 */
using Newtonsoft.Json;

namespace MelveMex.Sync.Common.Responses
{
    public class DataResponse : Response
    {
        public DataResponse(string[] data)
        {
            Status = ResponseStatus.Success;
            Data = data;
        }

        [JsonProperty("data")]
        public string[] Data { get; set; }
    }
}
