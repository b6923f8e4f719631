/*
 * Batch of encrypted update events and their encrypted AES keys, posted by
 * StreamRestClient.SaveStreamUpdateAsync to "Stream/PostList".
 */
using System;
using System.Collections.Generic;

namespace SyncServer.Contracts.Dtos
{
    public class AddUpdateEventsRequest
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }

        public IList<EncryptedUpdateEvent> EncryptedUpdateEvents { get; set; }

        public IList<EncryptedAesKey> AesKeys { get; set; } // AES key encrypted with public RSA key
    }
}
