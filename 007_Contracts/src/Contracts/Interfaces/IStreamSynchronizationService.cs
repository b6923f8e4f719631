/*
 * Declares one parameterless asynchronous stream synchronisation entry point.
 */
using System.Threading.Tasks;

namespace SyncServer.Contracts.Interfaces
{
    public interface IStreamSynchronizationService
    {
        Task SynchronizeAsync();
    }
}
