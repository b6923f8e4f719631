/*
 * Connection factory: creates a new connection for a customer and role, or gets an existing one
 * either with or without a known connection id.
 */
using System.Threading;
using System.Threading.Tasks;

namespace MelveMex.Sync.Client.Services
{
    public interface IConnectionsService
    {
        Task<Connection.IConnection> CreateConnection(string customerId, string role, CancellationToken cancellationToken = default);
        Task<Connection.IConnection> GetConnection(string customerId, string role, CancellationToken cancellationToken = default);
        Task<Connection.IConnection> GetConnection(string customerId, string connectionId, string role, CancellationToken cancellationToken = default);
    }
}
