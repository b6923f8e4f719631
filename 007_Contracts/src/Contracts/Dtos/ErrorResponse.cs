/*
 * Shape RestClientBase reads from JSON error bodies; its Message goes into the thrown
 * HttpRequestException.
 */
using System.Net;

namespace SyncServer.Contracts.Dtos
{
    public class ErrorResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public string Message { get; set; }
    }
}
