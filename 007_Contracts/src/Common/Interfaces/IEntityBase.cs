/*
 * A stored entity identified by a Guid key.
 */
using System;

namespace Common.Interfaces
{
    public interface IEntityBase
    {
        Guid Id { get; set; }
    }
}
