using System;

namespace SyncServer.Contracts.Dtos
{
    /// <summary>
    /// Ties one encrypted AES key to a public key and an update event.
    /// </summary>
    public class EncryptedAesKey
    {
        public Guid Id { get; set; }
        public Guid PublicKeyId { get; set; }
        public Guid EncryptedUpdateEventId { get; set; }
        public string EncryptedKey { get; set; }
        public string IV { get; set; } // Initialization Vector (IV) does not need to be kept secret
    }
}
