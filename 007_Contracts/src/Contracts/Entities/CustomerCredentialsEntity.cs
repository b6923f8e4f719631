/*
 * Stored entity (IEntityBase) holding an RSA key pair as strings with its public key id, a QR code
 * with a PIN, and a nullable LastSyncedAt time.
 */
using Common.Interfaces;
using System;

namespace SyncServer.Contracts.Entities
{
    public class CustomerCredentialsEntity : IEntityBase

    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public Guid PublicKeyId { get; set; }
        public string PublicRsaKey { get; set; }
        public string PrivateRsaKey { get; set; }
        public string QrCode { get; set; }
        public string QrCodePin { get; set; }
        public DateTime? LastSyncedAt { get; set; }
    }
}
