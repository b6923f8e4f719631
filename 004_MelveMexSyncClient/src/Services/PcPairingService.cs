/*
 * Runs the PC side of pairing over a connection: open it, generate and send the own key while
 * already waiting for the app's sendkey packet, let the caller check the app's data, send a
 * confirm with a new transfer id, then wait for the app's confirm. Incoming packets arrive on the
 * connection's event and complete task sources that the waiting steps await, and a cancellation
 * registration cancels those sources. The nonce in the app's confirm, together with the pairing
 * code, forms the AES key that decrypts the app's public key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.Client.Connection;
using MelveMex.Sync.Client.Data;
using MelveMex.Sync.Client.Data.DataPackets;
using MelveMex.Sync.Client.Util;
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Services
{
	public class PcPairingService : PairingServiceBase, IPcPairingService
	{
		public PcPairingService(ICryptoService cryptoService, IConnectionsService connectionsService) : base(cryptoService, connectionsService, "mobile")
		{
		}

		protected byte[]                                                                AppNonce                    { get; set; }
		/// <summary>
		/// Created once per instance and completed by the first "confirm" packet; TrySetResult
		/// ignores any later ones.
		/// </summary>
		protected TaskCompletionSource<AppConfirmDataPacket> ConfirmTaskCompletionSource { get; } = new TaskCompletionSource<AppConfirmDataPacket>();

		public async Task<PcPairingResult> PairAsync(string                                        customerId,
													 string                                        pairingCode,
													 Dictionary<string, object>                    applicationSpecificData,
													 Func<Dictionary<string, object>, Task>        verifyApplicationSpecificData,
													 CancellationToken                             cancellationToken = default(CancellationToken))
		{

			try {

				// ReSharper disable once AccessToDisposedClosure
				using var cancellationRegistration = cancellationToken.Register(() =>
										   {
											   SendKeyTaskCompletionSource.TrySetCanceled();
											   ConfirmTaskCompletionSource.TrySetCanceled();
										   });

				// Get connection (hangs up on error)
				Connection = await ConnectionsService.GetConnection(customerId, "pc", cancellationToken);

				// Add event handler for incoming packets
				Connection.PacketReceived += OnPacketReceived;

				// Open the connection
				await Connection.Open();

				// Left-pads short codes with zeros so the key derivation below has
				// PairingCodeLength characters; if that length were 5, "42" would become "00042".
				// A longer code is not cut here.
				PairingCode = pairingCode.PadLeft(PairingCodeLength, '0');

				// Generate own RSA keys and public key hash (throws on error)
				Status = PairingStatus.GeneratingKeys;

				// Both tasks start before either is awaited, so the wait for the app's key already
				// runs while the own key is generated and sent.
				Task generateAndSendTask = GenerateAndSendKeyAsync(applicationSpecificData, cancellationToken);
				Task<Dictionary<string, object>> waitForSendKeyTask = WaitForSendKeyAsync(cancellationToken);

				await generateAndSendTask;
				cancellationToken.ThrowIfCancellationRequested();

				Status = PairingStatus.WaitingForKey;

				var incomingApplicationSpecificData = await waitForSendKeyTask;
				cancellationToken.ThrowIfCancellationRequested();

				// The caller can throw here to reject the app's data; the finally block still
				// closes the connection.
				await verifyApplicationSpecificData(incomingApplicationSpecificData);
				cancellationToken.ThrowIfCancellationRequested();

				// Send confirm
				Status = PairingStatus.SendingConfirm;
				await SendConfirmAsync(OwnNonce, OwnIv, cancellationToken);
				cancellationToken.ThrowIfCancellationRequested();

				Status = PairingStatus.WaitingForConfirm;
				await WaitForConfirmAsync(cancellationToken);

				Status = PairingStatus.Done;
				// PeerPublicKey and AppNonce are filled by WaitForConfirmAsync, so the result can
				// only be built after it.
				return new PcPairingResult(PeerPublicKey,
										   OwnPrivateKey,
										   TransferConnectionId,
										   AppNonce,
										   DeviceUuid,
										   DeviceModel,
										   DevicePlatform,
										   incomingApplicationSpecificData);

			}
			finally {
				// Connection is still null if GetConnection threw before any assignment; otherwise
				// the handler is detached before closing, so later packets no longer reach this
				// instance.
				if (Connection != null) {
					Connection.PacketReceived -= OnPacketReceived;
					await Connection.Close();
				}
			}
		}
		

		private void OnPacketReceived(object sender, PacketReceivedEventArgs args)
		{
			// Only the envelope is parsed first, to check version and type; the full packet is
			// then deserialized a second time from the same text.
			var dataPacketPreview = JsonConvert.DeserializeObject<DataPacket>(args.Data);

			if (dataPacketPreview.ProtocolVersion != ProtocolVersion)
				throw new Exceptions.UnexpectedProtocolVersionException(ProtocolVersion, dataPacketPreview.ProtocolVersion);

			switch (dataPacketPreview.PacketType) {
				case "sendkey":
					// TrySetResult keeps only the first sendkey packet; duplicates are dropped
					// without error.
					SendKeyTaskCompletionSource.TrySetResult(JsonConvert.DeserializeObject<SendKeyDataPacket>(args.Data));
					break;

				case "confirm":
					ConfirmTaskCompletionSource.TrySetResult(JsonConvert.DeserializeObject<AppConfirmDataPacket>(args.Data));
					break;

				default:
					throw new ArgumentException($"Unknown packet type \"{dataPacketPreview.PacketType}\".", nameof(args.Data));
			}
		}


		#region Confirm

		protected async Task SendConfirmAsync(byte[] nonce, byte[] iv, CancellationToken cancellationToken)
		{
			// Generate transfer connection id
			TransferConnectionId = Guid.NewGuid().ToString();

			var dataPacket = new PcConfirmDataPacket {
				Nonce                 = nonce,
				Iv                    = iv,
				TransferConnectionId  = TransferConnectionId,
			};

			await Connection.SendDataAsync(PeerRole, dataPacket, cancellationToken);
		}

		protected async Task WaitForConfirmAsync(CancellationToken cancellationToken)
		{
			// This await does not use the token directly; cancellation reaches it through the
			// registration in PairAsync.
			var confirmDataPacket = await ConfirmTaskCompletionSource.Task;

			DeviceUuid = confirmDataPacket.DeviceUuid;
			DeviceModel = confirmDataPacket.DeviceModel;
			DevicePlatform = confirmDataPacket.DevicePlatform;
			AppNonce = confirmDataPacket.Nonce;

			// aes iv
			var aesIv = confirmDataPacket.Iv;

			// Key layout: the first PairingCodeLength bytes of the UTF-8 padded code, then the
			// first 27 bytes of the app's nonce starting at offset PairingCodeLength; with a
			// length of 5 this fills all 32 bytes. Array.Copy throws if the nonce has fewer than
			// 27 bytes or the two parts would pass 32.
			var aesKey = new byte[32];
			Array.Copy(Encoding.UTF8.GetBytes(PairingCode), 0, aesKey, 0, PairingCodeLength);
			Array.Copy(AppNonce, 0, aesKey, PairingCodeLength, 27);

			// The app's key can only be decrypted at this point, because its AES key needs the
			// nonce from the confirm packet; the plaintext is an RsaKey as JSON.
			var key = CryptoService.AesDecryptToString(PeerEncryptedPublicKey, aesKey, aesIv);

			// Save received public rsa key
			PeerPublicKey = JsonConvert.DeserializeObject<RsaKey>(key);

		}

		#endregion

	}
}
