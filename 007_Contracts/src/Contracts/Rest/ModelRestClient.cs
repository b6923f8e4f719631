/*
 * Client for model sync: it posts a GetModelsRequest to "Model/GetModels" and model lists to
 * "Model/PostList" through RestClientBase's shared authentication and error handling.
 */
using Microsoft.Extensions.Logging;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Rest
{
	public class ModelRestClient : RestClientBase, IModelRestClient
    {
        #region P U B L I C

        public ModelRestClient(ILogger<RestClientBase> logger, IHttpClientFactory httpClientFactory) 
            : base(BaseUrl, logger, httpClientFactory)
        {
        }

        public async Task<GetModelsResponse> GetUpdatesAsync(GetModelsRequest request)
        {
            return await PostAsync<GetModelsRequest, GetModelsResponse>("Model/GetModels", request);
        }

        public async Task<UpdateModelsResponse> UpdateModelsAsync(UpdateModelsRequest request)
        {
            return await PostAsync<UpdateModelsRequest, UpdateModelsResponse>("Model/PostList", request);
        }

        /// <summary>
        /// The models are copied into a list with a fresh request Id; a null sequence throws from
        /// ToList before any request is sent.
        /// </summary>
        public async Task<UpdateModelsResponse> PushModelsToServerAsync(IEnumerable<EncryptedModel> encryptedModels)
        {
            return await UpdateModelsAsync(new UpdateModelsRequest { Id = Guid.NewGuid(), EncryptedModels = encryptedModels.ToList() });
        }

        #endregion P U B L I C
    }
}
