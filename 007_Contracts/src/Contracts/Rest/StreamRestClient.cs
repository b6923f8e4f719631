using Microsoft.Extensions.Logging;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Interfaces;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Rest
{
	public class StreamRestClient : RestClientBase, IStreamRestClient
    {
        #region P U B L I C

        public StreamRestClient(ILogger<RestClientBase> logger, IHttpClientFactory httpClientFactory) 
            : base(BaseUrl, logger, httpClientFactory)
        {
        }

        public async Task<GetStreamUpdatesResponse> GetUpdatesAsync(GetStreamUpdatesRequest request)
        {
            var responseBody = await PostAsync<GetStreamUpdatesRequest, GetStreamUpdatesResponse>("Stream/Get", request);
            return responseBody;
        }

        public async Task<bool> SaveStreamUpdateAsync(AddUpdateEventsRequest addUpdateEventsRequest)
        {
            var responseBody = await PostAsync<AddUpdateEventsRequest, bool>("Stream/PostList", addUpdateEventsRequest);
            return responseBody;
        }

        #endregion P U B L I C
    }
}
