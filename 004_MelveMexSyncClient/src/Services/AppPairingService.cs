/*
 * Runs the mobile side of pairing with a "pc" peer over a connection opened for the "mobile" role.
 * PairAsync drives the steps in order: send its own public key encrypted, wait for the peer's
 * sendkey packet, let the caller vet the peer's application data, send a confirm carrying its own
 * nonce and IV, then wait for the peer's confirm. OnPacketReceived runs as packets arrive and
 * completes one-shot completion sources that those waiting steps await. The peer's public key
 * arrives encrypted and is decrypted only after the peer's confirm supplies the nonce and IV
 * needed to rebuild the AES key.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.Client.Connection;
using MelveMex.Sync.Client.Data;
using MelveMex.Sync.Client.Data.DataPackets;
using MelveMex.Sync.Client.Exceptions;
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Services
{
    public class AppPairingService : PairingServiceBase, IAppPairingService
    {
        /// <summary>
        /// Created once per instance and never reset, so after it completes or is cancelled, any
        /// later wait sees that same outcome.
        /// </summary>
        protected TaskCompletionSource<PcConfirmDataPacket> ConfirmTaskCompletionSource { get; } =
            new TaskCompletionSource<PcConfirmDataPacket>();

        public AppPairingService(ICryptoService cryptoService, IConnectionsService connectionsService)
            : base(cryptoService, connectionsService, "pc")
        {
        }

        public async Task<AppPairingResult> PairAsync(
            string customerId,
            string pairingCode,
            string deviceUuid,
            string deviceModel,
            string devicePlatform,
            Dictionary<string, object> applicationSpecificData,
            Func<Dictionary<string, object>, Task> verifyApplicationSpecificData,
            CancellationToken cancellationToken = default)
        {
            try {
                // Cancelling the token cancels both completion sources. This is the only way the
                // awaits on incoming packets end early, because those waits do not watch the token
                // themselves.
                using var cancellationRegistration = cancellationToken.Register(() => {
                    SendKeyTaskCompletionSource.TrySetCanceled();
                    ConfirmTaskCompletionSource.TrySetCanceled();
                });

                Connection = await ConnectionsService.CreateConnection(customerId, "mobile", cancellationToken);
                Connection.PacketReceived += OnPacketReceived;
                await Connection.Open();

                // Short codes get leading zeros so the first PairingCodeLength bytes always exist
                // when the AES key is built: "42" becomes "00042". A longer code is kept whole,
                // and only its first five bytes are used.
                PairingCode = pairingCode.PadLeft(PairingCodeLength, '0');
                DeviceUuid = deviceUuid;
                DeviceModel = deviceModel;
                DevicePlatform = devicePlatform;

                Status = PairingStatus.GeneratingKeys;

                // Both tasks start before either is awaited, so waiting for the peer's key
                // overlaps with generating and sending this side's key.
                var generateAndSendKeyTask = GenerateAndSendKeyAsync(applicationSpecificData, cancellationToken);
                var waitForSendKeyTask = WaitForSendKeyAsync(cancellationToken);

                await generateAndSendKeyTask;
                cancellationToken.ThrowIfCancellationRequested();

                Status = PairingStatus.WaitingForKey;
                var incomingApplicationSpecificData = await waitForSendKeyTask;
                cancellationToken.ThrowIfCancellationRequested();

                // If this callback throws, pairing stops before any confirm is sent, and the
                // finally block still closes the connection.
                await verifyApplicationSpecificData(incomingApplicationSpecificData);
                cancellationToken.ThrowIfCancellationRequested();

                Status = PairingStatus.SendingConfirm;
                // Sends the nonce and IV that encrypted this side's public key, so the peer can
                // build the same pairing-code key and decrypt it.
                await SendConfirmAsync(OwnNonce, OwnIv, DeviceUuid, DeviceModel, DevicePlatform, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                Status = PairingStatus.WaitingForConfirm;
                await WaitForConfirmAsync(cancellationToken);

                Status = PairingStatus.Done;

                return new AppPairingResult(
                    PeerPublicKey,
                    OwnPrivateKey,
                    TransferConnectionId,
                    OwnNonce,
                    incomingApplicationSpecificData);
            } finally {
                // Connection is null if CreateConnection failed. Otherwise the handler is detached
                // and the connection closed after success, failure or cancellation alike.
                if (Connection != null) {
                    Connection.PacketReceived -= OnPacketReceived;
                    await Connection.Close();
                }
            }
        }

        private void OnPacketReceived(object sender, PacketReceivedEventArgs args)
        {
            // The packet is parsed first as the base type only to read its version and type, then
            // parsed again below as the concrete packet.
            var dataPacket = JsonConvert.DeserializeObject<DataPacket>(args.Data);
            if (dataPacket.ProtocolVersion != ProtocolVersion)
                throw new UnexpectedProtocolVersionException(ProtocolVersion, dataPacket.ProtocolVersion);

            switch (dataPacket.PacketType) {
                case "sendkey":
                    SendKeyTaskCompletionSource.TrySetResult(JsonConvert.DeserializeObject<SendKeyDataPacket>(args.Data));
                    break;

                case "confirm":
                    ConfirmTaskCompletionSource.TrySetResult(JsonConvert.DeserializeObject<PcConfirmDataPacket>(args.Data));
                    break;

                default:
                    throw new ArgumentException($"Unknown packet type \"{dataPacket.PacketType}\".", nameof(args.Data));
            }
        }

        protected async Task SendConfirmAsync(
            byte[] nonce,
            byte[] iv,
            string deviceUuid,
            string deviceModel,
            string devicePlatform,
            CancellationToken cancellationToken)
        {
            var confirmDataPacket = new AppConfirmDataPacket {
                Nonce = nonce,
                Iv = iv,
                DeviceUuid = deviceUuid,
                DeviceModel = deviceModel,
                DevicePlatform = devicePlatform,
            };

            await Connection.SendDataAsync(PeerRole, confirmDataPacket, cancellationToken);
        }

        protected async Task WaitForConfirmAsync(CancellationToken cancellationToken)
        {
            var confirmDataPacket = await ConfirmTaskCompletionSource.Task;

            TransferConnectionId = confirmDataPacket.TransferConnectionId;
            var nonce = confirmDataPacket.Nonce;
            var iv = confirmDataPacket.Iv;

            // Uses the same 32-byte AES key layout as GenerateAndSendKeyAsync, but with the peer's
            // nonce: pairing-code bytes at 0..4 and 27 nonce bytes at 5..31.
            var cipherKey = new byte[32];
            Array.Copy(System.Text.Encoding.UTF8.GetBytes(PairingCode), 0, cipherKey, 0, PairingCodeLength);
            Array.Copy(nonce, 0, cipherKey, PairingCodeLength, 27);

            // PeerEncryptedPublicKey came from the earlier sendkey packet. A mismatched pairing
            // code gives a wrong key, which usually fails the AES padding check and raises
            // DecryptFailedException.
            var jsonData = CryptoService.AesDecryptToString(PeerEncryptedPublicKey, cipherKey, iv);
            PeerPublicKey = JsonConvert.DeserializeObject<RsaKey>(jsonData);
        }
    }
}
