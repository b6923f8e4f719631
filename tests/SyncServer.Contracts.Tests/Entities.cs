/*
 * Two minimal entities for the contract tests: Note is pushed and pulled by
 * ItemSynchronisationService, and Birth is uploaded as a customer model by
 * ModelSynchronisationService.
 */
using System;
using Common.Interfaces;

namespace SyncServer.Contracts.Tests
{
    public class Note : ISyncItemBase
    {
        public Guid Id { get; set; }
        public bool IsDeleted { get; set; }
        public bool ShouldSync { get; set; }
        public int ServerIndex { get; set; }
        public string Text { get; set; }
    }

    public class Birth : ISyncModelBase
    {
        public Guid Id { get; set; }
        public Guid CustomerId { get; set; }
        public bool ShouldSync { get; set; }
        public string SynchronizedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid? ModelId { get; set; }
        public string ChildName { get; set; }
    }

}
