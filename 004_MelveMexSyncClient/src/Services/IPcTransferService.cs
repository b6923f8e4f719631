/*
 * PC-side transfer over an existing connection using RSA keys; its handler asynchronously maps one
 * byte array to another.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.Client.Data;

namespace MelveMex.Sync.Client.Services
{
    public interface IPcTransferService
    {
        event EventHandler<EventArgs> StatusChanged;
        TransferStatus Status { get; }

        Task TransferAsync(string customerId, string connectionId, RsaKey peerPublicKey, RsaKey ownPrivateKey, Func<byte[], CancellationToken, Task<byte[]>> handleDataFunc, CancellationToken cancellationToken = default(CancellationToken));
    }
}
