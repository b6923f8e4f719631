/*
 * Provides the shared replay loop for event-sourced models. Events are first put in order, and
 * then each one is handed to the subclass's ReplayEvent, which applies it to the given model.
 */
using System.Collections.Generic;
using System.Linq;
using SyncServer.Contracts.Interfaces;

namespace SyncServer.Contracts.Services
{
    public abstract class EventStoreBase<TModel, TChange> : IEventStoreBase<TModel, TChange>
        where TModel : class
        where TChange : class
    {
        public abstract void ReplayEvent(TModel model, IUpdateEvent<TChange> updateEvent);

        public void ReplayEvents(TModel model, IEnumerable<IUpdateEvent<TChange>> events)
        {
            foreach (var e in SortUpdateEvents(events))
            {
                ReplayEvent(model, e);
            }
        }

        public virtual IOrderedEnumerable<IUpdateEvent<TChange>> SortUpdateEvents(
            IEnumerable<IUpdateEvent<TChange>> updateEvents)
        {
            // ServerIndex decides the order and ClientIndex only breaks ties, so (1,5) comes
            // before (2,0). OrderBy is stable, so events whose two indexes are both equal keep
            // their input order.
            return updateEvents.OrderBy(x => x.ServerIndex).ThenBy(y => y.ClientIndex);
        }
    }
}
