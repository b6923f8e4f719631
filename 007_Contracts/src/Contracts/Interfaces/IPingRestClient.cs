/*
 * Declares a single asynchronous ping call with no arguments and no result.
 */
using System.Threading.Tasks;

namespace SyncServer.Contracts.Interfaces
{
    public interface IPingRestClient
    {
        Task PingAsync();
    }
}
