/*
 * Body posted to "Model/PostList"; ModelRestClient.PushModelsToServerAsync fills only Id and
 * EncryptedModels, leaving UserId, CustomerId and AesKeys at their defaults.
 */
using System;
using System.Collections.Generic;

namespace SyncServer.Contracts.Dtos
{
    public class UpdateModelsRequest
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public Guid CustomerId { get; set; }
        public IList<EncryptedModel> EncryptedModels { get; set; }
        public IList<EncryptedAesKey> AesKeys { get; set; }
    }
}
