/*
 * Holds the state and steps shared by pairing services: the connection, peer role, pairing code,
 * own and peer keys, nonce, IV and device fields that subclasses fill in and read.
 * GenerateAndSendKeyAsync sends this side's RSA public key, encrypted under an AES key built from
 * the pairing code and a fresh 27-byte nonce. WaitForSendKeyAsync collects the peer's encrypted
 * key once a subclass completes SendKeyTaskCompletionSource. Status changes are reported through
 * StatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.Client.Connection;
using MelveMex.Sync.Client.Data;
using MelveMex.Sync.Client.Data.DataPackets;
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Services
{
    public abstract class PairingServiceBase
    {
        public const int ProtocolVersion = 2;

        /// <summary>
        /// Five code bytes plus the 27-byte nonce make the 32-byte AES key.
        /// </summary>
        public const int PairingCodeLength = 5;

        protected TaskCompletionSource<SendKeyDataPacket> SendKeyTaskCompletionSource { get; } =
            new TaskCompletionSource<SendKeyDataPacket>();

        private PairingStatus _status;

        protected PairingServiceBase(
            ICryptoService cryptoService,
            IConnectionsService connectionsService,
            string peerRole)
        {
            CryptoService = cryptoService;
            ConnectionsService = connectionsService;
            PeerRole = peerRole;
        }

        protected IConnection Connection { get; set; }

        protected ICryptoService CryptoService { get; }

        protected IConnectionsService ConnectionsService { get; }

        protected string PeerRole { get; }

        protected string PairingCode { get; set; }

        protected byte[] OwnIv { get; set; }

        protected byte[] OwnNonce { get; set; }

        protected RsaKey OwnPrivateKey { get; set; }

        protected byte[] PeerEncryptedPublicKey { get; set; }

        protected RsaKey PeerPublicKey { get; set; }

        protected string DeviceUuid { get; set; }

        protected string DeviceModel { get; set; }

        protected string DevicePlatform { get; set; }

        protected string TransferConnectionId { get; set; }

        public event EventHandler<EventArgs> StatusChanged;

        public PairingStatus Status {
            get => _status;
            protected set {
                _status = value;
                // Raised on every assignment, even when the value does not change.
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected async Task<Dictionary<string, object>> WaitForSendKeyAsync(CancellationToken cancellationToken)
        {
            // The token is not observed here; the wait ends early only if the completion source is
            // cancelled.
            var sendKeyDataPacket = await SendKeyTaskCompletionSource.Task;
            PeerEncryptedPublicKey = sendKeyDataPacket.EncryptedPublicKey;
            // A sendkey packet without application data yields an empty dictionary rather than
            // null.
            return sendKeyDataPacket.ApplicationSpecificData ?? new Dictionary<string, object>();
        }

        protected Task GenerateAndSendKeyAsync(
            Dictionary<string, object> applicationSpecificData,
            CancellationToken cancellationToken)
        {
            // Task.Run moves the 2048-bit RSA key generation off the calling thread. Connection
            // and PairingCode must already be set before this runs.
            return Task.Run(async () => {
                CryptoService.GenerateRsaKeys(2048, out var privateKey, out var publicKey);

                OwnPrivateKey = privateKey;
                cancellationToken.ThrowIfCancellationRequested();

                OwnNonce = CryptoService.GenerateRandom(27);
                OwnIv = CryptoService.GenerateRandom(16);

                var cipherKey = new byte[32];
                cancellationToken.ThrowIfCancellationRequested();

                // Key layout: bytes 0..4 are the UTF-8 pairing code and bytes 5..31 are the nonce.
                // WaitForConfirmAsync rebuilds the same layout with the peer's nonce.
                Array.Copy(Encoding.UTF8.GetBytes(PairingCode), 0, cipherKey, 0, PairingCodeLength);
                Array.Copy(OwnNonce, 0, cipherKey, PairingCodeLength, 27);

                var publicKeyJson = JsonConvert.SerializeObject(publicKey);
                var encryptedPublicKey = CryptoService.AesEncrypt(publicKeyJson, cipherKey, OwnIv);

                // The nonce and IV are not sent here, so the peer cannot decrypt this key until
                // they arrive in a later confirm packet.
                var sendKeyDataPacket = new SendKeyDataPacket {
                    EncryptedPublicKey = encryptedPublicKey,
                    ApplicationSpecificData = applicationSpecificData,
                };

                await Connection.SendDataAsync(PeerRole, sendKeyDataPacket, cancellationToken);
                Status = PairingStatus.WaitingForKey;
            }, cancellationToken);
        }
    }
}
