/*
 * Client for update event streams: it posts a GetStreamUpdatesRequest to "Stream/Get" and event
 * batches to "Stream/PostList" through RestClientBase.
 */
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
            return await PostAsync<GetStreamUpdatesRequest, GetStreamUpdatesResponse>("Stream/Get", request);
        }

        public async Task<bool> SaveStreamUpdateAsync(AddUpdateEventsRequest addUpdateEventsRequest)
        {
            // The response body is deserialized as a bool; errors surface as exceptions from
            // RestClientBase, not as false.
            return await PostAsync<AddUpdateEventsRequest, bool>("Stream/PostList", addUpdateEventsRequest);
        }

        #endregion P U B L I C
    }
}
