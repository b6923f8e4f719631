/*
 * Contract for fetching and saving items, implemented over HTTP by ItemRestClient.
 */
using SyncServer.Contracts.Dtos;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Interfaces
{
	public interface IItemRestClient
    {
        Task<GetItemsResponse> GetItemsAsync(GetItemsRequest request);
        Task<bool> AddUpdateItemsAsync(AddUpdateItemsRequest request);
    }
}
