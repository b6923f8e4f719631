/*
 * Reads and writes per-customer synchronisation models through a unit of work. FillLastSyncTime
 * loads the customer's stored rows for the default app and service models via GetModels and
 * records each row's SynchronizedAt under its Id. The two SaveModel overloads either seed a
 * customer's row once or insert-or-update a row by its Id.
 */
using Common.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Services.Models
{
    public partial class ModelSynchronisationService : SynchronisationServiceBase, IModelSynchronisationService
    {
        private async Task FillLastSyncTime(IUnitOfWork unitOfWork, Dictionary<Guid, string> lastSyncTime, Guid customerId)
        {
            foreach (dynamic model in _syncConfigService.GetDefaultAppModels().Concat(_syncConfigService.GetDefaultServiceModels()))
            {
                dynamic result = await GetModels(unitOfWork, model, customerId);

                foreach (var item in result)
               lastSyncTime.Add(item.Id, item.SynchronizedAt);
            }
        }

        private async Task SaveModel<TEntityBase>(IUnitOfWork unitOfWork, Guid customerId, TEntityBase model)
               where TEntityBase : class, ISyncModelBase
        {
            var repository = unitOfWork.Repository<TEntityBase>();
            // A row is inserted only when none of this entity type exists yet for the customer;
            // otherwise the passed model is dropped, so repeat calls never add a second row.
            var result = await repository.AnyAsync(x => x.CustomerId == customerId);

            if (!result)
            {
                model.Id = Guid.NewGuid();
                model.CustomerId = customerId;
                await repository.InsertAsync(model);
            }
        }

        private async Task SaveModel<TModel>(IUnitOfWork unitOfWork, TModel model)
            where TModel : class, ISyncModelBase
        {
            try
            {
                var repository = unitOfWork.RepositoryFromEntity(model);

                var result = await repository.GetAsync(model.Id);

                if (result == null)
                {
                    _logger.LogInformation("Insert Model {ModelId}", model.Id);
                    await repository.InsertAsync(model);
                }
                else
                {
                    _logger.LogInformation("Update Model {ModelId}", model.Id);
                    // An existing row is updated by copying the incoming model's values onto the
                    // loaded entity rather than inserting a second instance with the same Id.
                    _mapperService.Map<TModel, TModel>(model, result);
                }
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Fehler beim Speichern von Model.", model);
                // Rethrowing after logging keeps the original exception and stack trace for the
                // caller.
                throw;
            }
        }

        private static Type? GetType(string assemblyQualifiedName)
        {
            // Type.GetType returns null when the name cannot be resolved, which is why the result
            // is nullable.
            return Type.GetType(assemblyQualifiedName);
        }
    }
}
