/*
 * Describes one change event in a stream, carrying its typed change, the user, device and session
 * ids, and its creation time.
 */
using System;

namespace SyncServer.Contracts.Interfaces
{
    public interface IUpdateEvent<TChange> where TChange : class
    {
        Guid Id { get; set; }

        Guid StreamId { get; set; }

        Guid SessionId { get; set; }

        DateTime CreatedAt { get; set; }

        DateTime? SynchronizedAt { get; set; }

        Guid UserId { get; set; }

        Guid DeviceId { get; set; }

        TChange Change { get; set; }

        /// <summary>
        /// ServerIndex is a long while ClientIndex is an int, and SynchronizedAt is the only
        /// nullable timestamp.
        /// </summary>
        long ServerIndex { get; set; }

        int ClientIndex { get; set; }
    }
}
