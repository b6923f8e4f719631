/*
 * Declares generic pull and push operations for ISyncItemBase item types, run on a caller's unit
 * of work and narrowed by an optional filter id.
 */
using Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Interfaces
{
    public interface IItemSynchronisationService
    {
        /// <summary>
        /// Pulls may also target a single item id; both current overloads take a caller-owned
        /// exceptions list, which the obsolete overloads below lack.
        /// </summary>
        Task GetItemsFromServerAsync<TItem>(IUnitOfWork unitOfWork, Guid? filterId, Guid? itemId, List<Exception> exceptions) where TItem : class, ISyncItemBase;

        Task PushItemsToServerAsync<TItem>(IUnitOfWork unitOfWork, Guid? filterId, List<Exception> exceptions) where TItem : class, ISyncItemBase;

        [Obsolete("Wir in der nächste Version gelöscht")]
        Task GetItemsFromServerAsync<TItem>(IUnitOfWork unitOfWork, Guid? filterId, Guid? itemId) where TItem : class, ISyncItemBase;

        [Obsolete("Wir in der nächste Version gelöscht")]
        Task PushItemsToServerAsync<TItem>(IUnitOfWork unitOfWork, Guid? filterId) where TItem : class, ISyncItemBase;
    }
}
