/*
 * App-side transfer: sends a byte array over an existing connection using the peer's public RSA
 * key and its own private RSA key, with a handler callback that takes bytes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.Client.Data;

namespace MelveMex.Sync.Client.Services
{
    public interface IAppTransferService
    {
        event EventHandler<EventArgs> StatusChanged;
        TransferStatus Status { get; }
        
        Task TransferAsync(string customerId, string connectionId, byte[] data, RsaKey peerPublicKey, RsaKey ownPrivateKey, Func<byte[], CancellationToken, Task> handleDataFunc, CancellationToken cancellationToken = default(CancellationToken));
    }
}
