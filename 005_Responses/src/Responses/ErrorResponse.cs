/*
 * An error reply whose constructor sets status to Error and stores a machine-readable code with a
 * human-readable message.
 */
using Newtonsoft.Json;

namespace MelveMex.Sync.Common.Responses
{
    public class ErrorResponse : Response
    {
        /// <summary>
        /// These are the known values for Code, but the constructor takes any string, not only
        /// these.
        /// </summary>
        public const string NoConnection = "NO_CONNECTION";
        public const string ServerError = "SERVER_ERROR";
        public const string InvalidParameters = "INVALID_PARAMETERS";

        public ErrorResponse(string code, string message)
        {
            Status = ResponseStatus.Error;
            Code = code;
            Message = message;
        }

        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
