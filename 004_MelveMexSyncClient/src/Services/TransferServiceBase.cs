/*
 * Shared parts of a transfer: a status property that raises an event, the keys and nonce for one
 * transfer, a queue of incoming senddata packets, and the crypto steps. Receiving reads the queue
 * until the nonce matches, RSA-decrypts the AES key, then AES-decrypts and gunzips the payload
 * into ReceivedData. Sending gzips, encrypts with a new AES key and RSA-encrypts that key for the
 * peer. Subclasses fill the queue, set the keys and call these steps in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.Client.Connection;
using MelveMex.Sync.Client.Data;
using MelveMex.Sync.Client.Data.DataPackets;
using MelveMex.Sync.Client.Util;
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Services
{
	public abstract class TransferServiceBase
	{
		#region Status

		public event EventHandler<EventArgs> StatusChanged;
		private TransferStatus _status;


		public TransferStatus Status {
			get { return _status; }
			protected set {
				_status = value;
				// Raised on every assignment, even when the value is unchanged.
				StatusChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		#endregion

		/// <summary>
		/// Must match the version that every packet class passes to its base constructor, or the
		/// receive handlers reject the packets.
		/// </summary>
		public const int    ProtocolVersion = 2;	// Version of this sync protocol, not this library

		protected TransferServiceBase(ICryptoService cryptoService, IConnectionsService connectionsService, string peerRole)
		{
			CryptoService = cryptoService;
			ConnectionsService = connectionsService;
			PeerRole = peerRole;
		}


		protected IConnection Connection { get; set; }
		protected ICryptoService CryptoService { get; }
		protected IConnectionsService ConnectionsService { get; }
		protected string PeerRole { get; }
		
		protected RsaKey    OwnPrivateKey       { get; set; }
		protected RsaKey    PeerPublicKey       { get; set; }
		protected byte[]    ReceivedData        { get; set; }
		/// <summary>
		/// Starts as null; the first accepted senddata packet or EncryptAndSendDataAsync sets it,
		/// and it then stays fixed for the instance.
		/// </summary>
		protected byte[]    Nonce               { get; set; }

		protected AsyncQueue<SendDataDataPacket>            SendDataQueue               { get; } = new AsyncQueue<SendDataDataPacket>();


		#region SendData

		protected async Task WaitForSendDataReceivedAsync(CancellationToken cancellationToken)
		{
			// Wait for correct send data or keep listening
			SendDataDataPacket sendDataPacket;
			while (true) {
				sendDataPacket = await SendDataQueue.DequeueAsync(cancellationToken);

				// With no nonce yet, the first packet is accepted and fixes it; after that only
				// packets with an equal nonce leave the loop, and all others are discarded.
				if (Nonce == null) {
					Nonce = sendDataPacket.Nonce;
					break;
				}
				if (Nonce.SequenceEqual(sendDataPacket.Nonce))
					break;

				cancellationToken.ThrowIfCancellationRequested();
			}

			// Decrypt key and iv
			var aesKeyJson = CryptoService.RsaPrivateDecryptToString(sendDataPacket.Data.Key, OwnPrivateKey);
			var aesKey = JsonConvert.DeserializeObject<AesKey>(aesKeyJson);
			cancellationToken.ThrowIfCancellationRequested();

			// Decrypt data
			Status = TransferStatus.Decrypting;
			var compressedData = CryptoService.AesDecrypt(sendDataPacket.Data.Data, aesKey.Key, aesKey.Iv);
			cancellationToken.ThrowIfCancellationRequested();

			// Unpack data
			Status = TransferStatus.Decompressing;
			var compressedStream = new MemoryStream(compressedData);
			// leaveOpen is true, so disposing the GZipStream leaves compressedStream open.
			using (var zip = new GZipStream(compressedStream, CompressionMode.Decompress, true)) {
				using (var resultStream = new MemoryStream()) {
					zip.CopyTo(resultStream);
					ReceivedData = resultStream.ToArray();
				}
			}
		}

		protected byte[] CompressData(byte[] data)
		{
			var compressedStream = new MemoryStream();
			// The GZipStream has to be disposed before ToArray so its last block and footer are
			// written; leaveOpen keeps the MemoryStream readable afterwards.
			using (var zip = new GZipStream(compressedStream, CompressionMode.Compress, true)) {
				zip.Write(data, 0, data.Length);
			}

			return compressedStream.ToArray();
		}

		protected async Task EncryptAndSendDataAsync(byte[] compressedData)
		{
			// Generate key and iv
			if (Nonce == null)
				Nonce = CryptoService.GenerateRandom(16);
			// Each send gets a new 32-byte key and a new 16-byte IV.
			var aesKey = new AesKey { Key = CryptoService.GenerateRandom(32), Iv = CryptoService.GenerateRandom(16) };

			var sendDataPacket = new SendDataDataPacket {
				Nonce = Nonce,
				Data = new SendDataDataPacket.EncryptedData()
			};

			// Encrypt data and aes key
			var aesKeyJson = JsonConvert.SerializeObject(aesKey);
			sendDataPacket.Data.Data = CryptoService.AesEncrypt(compressedData, aesKey.Key, aesKey.Iv);
			// Only the short key JSON is RSA-encrypted with the peer's public key; the payload
			// itself is encrypted with AES.
			sendDataPacket.Data.Key = CryptoService.RsaPublicEncrypt(aesKeyJson, PeerPublicKey);

			// Send
			await Connection.SendDataAsync(PeerRole, sendDataPacket);

			Status = TransferStatus.WaitingForData;
		}

		#endregion

	}
}
