/*
 * Declares model synchronisation for an app and for a customer-scoped service, both run on a
 * caller's unit of work.
 */
using Common.Interfaces;
using SyncServer.Contracts.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Interfaces
{
    public interface IModelSynchronisationService
    {
        Task<Exception> SynchronizeAppAsync(IUnitOfWork unitOfWork);

        /// <summary>
        /// Returns a list of types and takes the caller's exceptions list, whereas the obsolete
        /// overload returns an Exception and the type list together in a Tuple.
        /// </summary>
        Task<List<Type>> SynchronizeServiceAsync(IUnitOfWork unitOfWork, Guid customerId, List<Exception> exceptions);

        [Obsolete("Wir in der nächste Version gelöscht")]
        Task<Tuple<Exception, List<Type>>> SynchronizeServiceAsync(IUnitOfWork unitOfWork, Guid customerId);
    }
}
