/*
 * Passes each default app model and then each default service model to CreateModelIfNotExists for
 * the given customer, awaiting each call in turn, and saves the unit of work once after both
 * loops.
 */
using System;
using System.Threading.Tasks;
using Common.Interfaces;
using Newtonsoft.Json;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Interfaces;

namespace SyncServer.Contracts.Services.Models
{
    public partial class ModelSynchronisationService : SynchronisationServiceBase, IModelSynchronisationService
    {
        public async Task ConfigureCustomerAsync(IUnitOfWork unitOfWork, Guid customerId)
        {
            // Declared dynamic, so the CreateModelIfNotExists overload is chosen at runtime from
            // each model's actual type.
            foreach (dynamic modelType in _syncConfigService.GetDefaultAppModels())
            {
                await CreateModelIfNotExists(unitOfWork, modelType, customerId);
            }

            foreach (dynamic modelType in _syncConfigService.GetDefaultServiceModels())
            {
                await CreateModelIfNotExists(unitOfWork, modelType, customerId);
            }
            
            await unitOfWork.SaveChangesAsync();
        }
    }
}
