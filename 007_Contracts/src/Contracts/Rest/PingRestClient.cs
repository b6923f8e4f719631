/*
 * Sends a POST to "Ping" with an empty JSON string body and discards the response; failures and
 * 401 handling follow RestClientBase.
 */
using Microsoft.Extensions.Logging;
using SyncServer.Contracts.Interfaces;
using System.Net.Http;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Rest
{
    public class PingRestClient : RestClientBase, IPingRestClient
    {
        #region P U B L I C

        public PingRestClient(ILogger<RestClientBase> logger, IHttpClientFactory httpClientFactory) 
            : base(BaseUrl, logger, httpClientFactory)
        {
        }

        public async Task PingAsync()
        {
            await PostAsync<object, object>("Ping", "");
        }

        #endregion P U B L I C
    }
}
