/*
 * Collects the sync models to create and to push for one customer by looping over the configured
 * default app models and joining each model's results into one list.
 */
using SyncServer.Contracts.Interfaces;
using Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Services.Models
{
  public partial class ModelSynchronisationService : SynchronisationServiceBase, IModelSynchronisationService
  {
    #region INTERFACE METHODS
    public async Task<IEnumerable<ISyncModelBase>> GetModelsToCreate(IUnitOfWork unitOfWork, Guid customerId)
    {
      var models = new List<ISyncModelBase>();
      foreach (dynamic appModel in _syncConfigService.GetDefaultAppModels())
      {
        // Because appModel is dynamic, the overload called here is chosen at run time from the app
        // model's actual type.
        var model = await GetModelsToCreate(unitOfWork, appModel, customerId);
        // Skips null and empty results.
        if (model?.Count > 0)
          models.AddRange(model);
      }

      // Returns an empty list, not null, when no app model yields anything.
      return models;
    }

    public async Task<IEnumerable<ISyncModelBase>> GetModelsToPush(IUnitOfWork unitOfWork, Guid customerId)
    {
      var models = new List<ISyncModelBase>();
      foreach (dynamic appModel in _syncConfigService.GetDefaultAppModels())
      {
        var model = await GetModelsToPush(unitOfWork, appModel, customerId);
        if (model?.Count > 0)
          models.AddRange(model);
      }

      return models;
    }
    #endregion

  }
}
