/*
 * Model payload carried as a string, with model type, user and device ids, an Index and
 * timestamps, where SynchronizedAt may be null; exchanged through GetModelsResponse and
 * UpdateModelsRequest.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class EncryptedModel
    {
        public Guid Id { get; set; }
        public Guid ModelId { get; set; }
        public string ModelType { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? SynchronizedAt { get; set; }
        public Guid UserId { get; set; }
        public Guid DeviceId { get; set; }
        public string Model { get; set; }
        public long Index { get; set; }
    }
}
