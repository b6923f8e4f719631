/*
 * Result of ModelRestClient.GetUpdatesAsync: encrypted models together with encrypted AES keys.
 */
using System.Collections.Generic;

namespace SyncServer.Contracts.Dtos
{
    public class GetModelsResponse
    {
        public List<EncryptedModel> EncryptedModels { get; set; }
        public List<EncryptedAesKey> EncryptedAesKeys { get; set; }
    }
}
