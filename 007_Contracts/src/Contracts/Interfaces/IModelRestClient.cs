/*
 * Declares REST calls that fetch model updates, send model update requests and push already
 * encrypted models, each returning a response DTO.
 */
using SyncServer.Contracts.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Interfaces
{
    public interface IModelRestClient
    {
        Task<GetModelsResponse> GetUpdatesAsync(GetModelsRequest request);

        Task<UpdateModelsResponse> UpdateModelsAsync(UpdateModelsRequest updateModelRequest);

        Task<UpdateModelsResponse> PushModelsToServerAsync(IEnumerable<EncryptedModel> encryptedModels);
    }
}
