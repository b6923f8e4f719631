/*
 * Contract for rebuilding a model by replaying update events whose change has type TChange;
 * SortUpdateEvents returns an ordered sequence, so callers can add ThenBy keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace SyncServer.Contracts.Interfaces
{
    public interface IEventStoreBase<TModel, TChange> where TChange : class
    {
        void ReplayEvents(TModel model, IEnumerable<IUpdateEvent<TChange>> updateEvents);
        void ReplayEvent(TModel model, IUpdateEvent<TChange> updateEvent);

        IOrderedEnumerable<IUpdateEvent<TChange>> SortUpdateEvents(IEnumerable<IUpdateEvent<TChange>> updateEvents);
    }
}
