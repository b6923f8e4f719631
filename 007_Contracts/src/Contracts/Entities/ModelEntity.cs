/*
 * A synced model record whose ModelId is never null; a null ModelId set through ISyncModelBase is
 * stored as Guid.Empty and is read back as Guid.Empty, not null.
 */
using Common.Interfaces;
using System;

namespace SyncServer.Contracts.Entities
{
    /// <summary>A model that the SyncServer holds for a user.</summary>
    public class ModelEntity : ISyncModelBase
    {
        public Guid Id { get; set; }
        public Guid ModelId { get; set; }
        public Guid CustomerId { get; set; }
        public bool ShouldSync { get; set; }
        public string SynchronizedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        Guid? ISyncModelBase.ModelId
        {
            get => ModelId;
            set => ModelId = value ?? Guid.Empty;
        }
    }
}
