/*
 * Runs the mobile side of one data transfer over an existing connection found by connectionId,
 * with "pc" as the peer role. TransferAsync compresses and encrypts the outgoing data using keys
 * from a finished pairing. It then waits until the peer's data is reported received, hands that
 * data to the caller, and sends a confirm carrying Nonce. OnPacketReceived feeds incoming senddata
 * packets into the base class's SendDataQueue.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.Client.Connection;
using MelveMex.Sync.Client.Data;
using MelveMex.Sync.Client.Data.DataPackets;
using MelveMex.Sync.Client.Exceptions;
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Services
{
    public class AppTransferService : TransferServiceBase, IAppTransferService
    {
        public AppTransferService(ICryptoService cryptoService, IConnectionsService connectionsService)
            : base(cryptoService, connectionsService, "pc")
        {
        }

        public async Task TransferAsync(
            string customerId,
            string connectionId,
            byte[] data,
            RsaKey peerPublicKey,
            RsaKey ownPrivateKey,
            Func<byte[], CancellationToken, Task> handleDataFunc,
            CancellationToken cancellationToken = default)
        {
            try {
                Connection = await ConnectionsService.GetConnection(customerId, connectionId, "mobile", cancellationToken);
                Connection.PacketReceived += OnPacketReceived;
                await Connection.Open();

                PeerPublicKey = peerPublicKey;
                OwnPrivateKey = ownPrivateKey;

                Status = TransferStatus.Compressing;
                var compressedData = CompressData(data);
                cancellationToken.ThrowIfCancellationRequested();

                Status = TransferStatus.Encrypting;
                // This call takes no cancellation token; the token is checked only after it
                // returns.
                await EncryptAndSendDataAsync(compressedData);
                cancellationToken.ThrowIfCancellationRequested();

                await WaitForSendDataReceivedAsync(cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                Status = TransferStatus.ReceiveComplete;
                // ReceivedData is read only after the wait above returns. If the handler throws,
                // no confirm is sent and the finally block still closes the connection.
                await handleDataFunc(ReceivedData, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                await ConfirmAsync(cancellationToken);
                Status = TransferStatus.Done;
            } finally {
                // Detaching and closing happen on every exit path, including cancellation.
                // Connection stays null if GetConnection threw.
                if (Connection != null) {
                    Connection.PacketReceived -= OnPacketReceived;
                    await Connection.Close();
                }
            }
        }

        private void OnPacketReceived(object sender, PacketReceivedEventArgs args)
        {
            var dataPacket = JsonConvert.DeserializeObject<DataPacket>(args.Data);
            // A packet with any other protocol version, or any type other than senddata, makes the
            // handler throw.
            if (dataPacket.ProtocolVersion != ProtocolVersion)
                throw new UnexpectedProtocolVersionException(ProtocolVersion, dataPacket.ProtocolVersion);

            switch (dataPacket.PacketType) {
                case "senddata":
                    // Packets go into a queue rather than a one-shot completion source, so more
                    // than one senddata packet can be held.
                    SendDataQueue.Enqueue(JsonConvert.DeserializeObject<SendDataDataPacket>(args.Data));
                    break;

                default:
                    throw new ArgumentException($"Unknown packet type \"{dataPacket.PacketType}\".", nameof(args.Data));
            }
        }

        protected async Task ConfirmAsync(CancellationToken cancellationToken = default)
        {
            await Connection.SendDataAsync(PeerRole, new ConfirmDataDataPacket {
                Nonce = Nonce,
            }, cancellationToken);
            Status = TransferStatus.Done;
        }
    }
}
