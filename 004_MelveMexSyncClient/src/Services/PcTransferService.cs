/*
 * Runs the PC side of one data exchange on a transfer connection: receive the app's encrypted,
 * compressed data, pass it to the caller, then compress, encrypt and send the caller's reply, and
 * finally wait for a confirmdata packet that repeats the same nonce. Packets arrive through the
 * connection event; senddata packets go into a queue, and the confirm completes a task source. The
 * nonce comes from the first accepted senddata packet and is reused for the reply, so the app can
 * match the reply and the confirmation to its own request.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.Client.Connection;
using MelveMex.Sync.Client.Data;
using MelveMex.Sync.Client.Data.DataPackets;
using MelveMex.Sync.Client.Exceptions;
using MelveMex.Sync.Client.Util;
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Services
{
	public class PcTransferService : TransferServiceBase, IPcTransferService
	{
		/// <summary>
		/// Completed by the first confirmdata packet, and cancelled through the token registration
		/// in TransferAsync.
		/// </summary>
		protected TaskCompletionSource<ConfirmDataDataPacket> ConfirmDataTaskCompletionSource { get; } = new TaskCompletionSource<ConfirmDataDataPacket>();

		public PcTransferService(ICryptoService cryptoService, IConnectionsService connectionsService) : base(cryptoService, connectionsService, "mobile")
		{
		}
		

		public async Task TransferAsync(string customerId, string connectionId, RsaKey peerPublicKey, RsaKey ownPrivateKey, Func<byte[], CancellationToken, Task<byte[]>> handleDataFunc, CancellationToken cancellationToken = default(CancellationToken))
		{

			// Open the transfer connection
			try {
				// ReSharper disable once AccessToDisposedClosure
				using var cancellationRegistration = cancellationToken.Register(() => {
					// Only the confirm wait needs this, because the queue wait receives the token
					// directly.
					ConfirmDataTaskCompletionSource.TrySetCanceled();
				});
				
				// Get connection (hangs up on error)
				Connection = await ConnectionsService.GetConnection(customerId, connectionId, "pc", cancellationToken);

				// Add event handler for incoming packets
				Connection.PacketReceived += OnPacketReceived;

				// Open the connection
				await Connection.Open();


				// Both keys must be set before the wait: decrypting the incoming packet uses
				// OwnPrivateKey, and encrypting the reply uses PeerPublicKey.
				PeerPublicKey = peerPublicKey;
				OwnPrivateKey = ownPrivateKey;
				Status = TransferStatus.WaitingForData;

				await WaitForSendDataReceivedAsync(cancellationToken);
				cancellationToken.ThrowIfCancellationRequested();

				Status = TransferStatus.ReceiveComplete;

				// Pass data to the app
				var outgoingData = await handleDataFunc(ReceivedData, cancellationToken);
				cancellationToken.ThrowIfCancellationRequested();

				// Compress the data
				Status = TransferStatus.Compressing;
				var compressedData = CompressData(outgoingData);
				cancellationToken.ThrowIfCancellationRequested();

				// Encrypt and send the data
				Status = TransferStatus.Encrypting;
				// The reply reuses the nonce of the received packet; this call takes no token, so
				// cancellation is checked only after it.
				await EncryptAndSendDataAsync(compressedData);
				cancellationToken.ThrowIfCancellationRequested();

				// Wait for confirmation
				Status = TransferStatus.WaitingForConfirm;
				await WaitForConfirmDataReceivedAsync(cancellationToken);

				Status = TransferStatus.Done;
				
			}
			finally {
				if (Connection != null) {
					Connection.PacketReceived -= OnPacketReceived;
					await Connection.Close();
				}
			}
		}


		private void OnPacketReceived(object sender, PacketReceivedEventArgs args)
		{
			var dataPacketPreview = JsonConvert.DeserializeObject<DataPacket>(args.Data);

			if (dataPacketPreview.ProtocolVersion != ProtocolVersion)
				throw new UnexpectedProtocolVersionException(ProtocolVersion, dataPacketPreview.ProtocolVersion);

			switch (dataPacketPreview.PacketType) {
				case "senddata":
					// Queued rather than completed once, so packets with another nonce can be
					// skipped and later ones still read.
					SendDataQueue.Enqueue(JsonConvert.DeserializeObject<SendDataDataPacket>(args.Data));
					break;

				case "confirmdata":
					ConfirmDataTaskCompletionSource.TrySetResult(JsonConvert.DeserializeObject<ConfirmDataDataPacket>(args.Data));
					break;

				default:
					throw new ArgumentException($"Unknown packet type \"{dataPacketPreview.PacketType}\".", nameof(args.Data));
			}
		}


		#region ConfirmData

		protected async Task WaitForConfirmDataReceivedAsync(CancellationToken cancellationToken)
		{
			var confirmDataPacket = await ConfirmDataTaskCompletionSource.Task;

			// Nonce was fixed when the senddata packet arrived; a confirmdata with any other nonce
			// ends the transfer with an exception, and a null nonce in the packet makes
			// SequenceEqual throw.
			if (!Nonce.SequenceEqual(confirmDataPacket.Nonce))
				throw new InvalidNonceException("The confirmdata packet contained an incorrect nonce");
		}

		#endregion

	}
}
