/*
 * Public key with owner, creation time and scheme name, sent in RegisterDeviceRequest and returned
 * by the Rights public key lookups.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class PublicKey
    {
        public Guid Id { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid UserId { get; set; }
        public string Key { get; set; }
        public string EncryptionScheme { get; set; }
    }
}
