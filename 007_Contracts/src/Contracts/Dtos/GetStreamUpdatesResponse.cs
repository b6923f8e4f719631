/*
 * Result of StreamRestClient.GetUpdatesAsync: encrypted update events together with encrypted AES
 * keys.
 */
using System.Collections.Generic;

namespace SyncServer.Contracts.Dtos
{
    public class GetStreamUpdatesResponse
    {
        public List<EncryptedUpdateEvent> EncryptedUpdateEvents { get; set; }
        public List<EncryptedAesKey> EncryptedAesKeys { get; set; }
    }
}
