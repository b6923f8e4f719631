/*
 * Extends the unit of work with stream sync state: a list of push updates that can be removed,
 * received updates that can be added, the highest server index, and a stream-id existence check.
 */
using Common.Interfaces;
using System;
using System.Collections.Generic;

namespace SyncServer.Contracts.Interfaces
{
    public interface IStreamSyncUnitOfWork<TPushUpdate, TUpdate, TChange> : IUnitOfWork where TPushUpdate : IUpdateEvent<TChange> where TUpdate : IUpdateEvent<TChange> where TChange : class
    {
        IList<TPushUpdate> PushUpdates { get; }

        long MaxServerIndex { get; }

        void RemovePushUpdates(IEnumerable<TPushUpdate> pushUpdates);

        void AddUpdates(TUpdate newUpdateEvent);

        bool IsStreamIdExists(Guid streamId);
    }
}
