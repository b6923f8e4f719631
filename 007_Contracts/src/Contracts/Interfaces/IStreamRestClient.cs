/*
 * Declares REST calls to fetch stream updates and to save stream update events, the save returning
 * a bool.
 */
using SyncServer.Contracts.Dtos;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Interfaces
{
    public interface IStreamRestClient
    {
        Task<GetStreamUpdatesResponse> GetUpdatesAsync(GetStreamUpdatesRequest request);

        Task<bool> SaveStreamUpdateAsync(AddUpdateEventsRequest addUpdateEventsRequest);
    }
}
