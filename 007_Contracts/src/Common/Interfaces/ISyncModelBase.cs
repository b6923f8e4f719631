/*
 * A synchronized record: its customer, sync flag, sync time as text, creation time and optional
 * model.
 */
using System;

namespace Common.Interfaces
{
    public interface ISyncModelBase : IEntityBase
    {
        Guid CustomerId { get; set; }
        bool ShouldSync { get; set; }
        string SynchronizedAt { get; set; }
        DateTime CreatedAt { get; set; }
        Guid? ModelId { get; set; }
    }
}
