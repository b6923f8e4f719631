using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Interfaces;

namespace SyncServer.Contracts.Services.Models
{
    public partial class ModelSynchronisationService : SynchronisationServiceBase, IModelSynchronisationService
    {
        public async Task<IEnumerable<ISyncModelBase>> GetModelsToCreate(IUnitOfWork unitOfWork, Guid customerId)
        {
            var result = new List<ISyncModelBase>();

            foreach (var service in _syncConfigService.GetDefaultServiceModels())
            {
                var models = await GetModelsToCreate(unitOfWork, service, customerId);
                if (models?.Count > 0)
                    result.AddRange(models);
            }

            return result;
        }

        public async Task<IEnumerable<ISyncModelBase>> GetModelsToPush(IUnitOfWork unitOfWork, Guid customerId)
        {
            var result = new List<ISyncModelBase>();

            foreach (var service in _syncConfigService.GetDefaultServiceModels())
            {
                var models = await GetModelsToPush(unitOfWork, service, customerId);
                if (models?.Count > 0)
                    result.AddRange(models);
            }

            return result;
        }

        public async Task<List<Type>> ApplyPublicKeysToModels(IUnitOfWork unitOfWork, Guid customerId, IEnumerable<dynamic> models, IEnumerable<PublicKey> publicKeys)
        {
            var changedTypes = new List<Type>();
            SyncServerConfig syncServerConfig = null;
            switch (unitOfWork.ConnectionType)
            {
                case eConnectionType.Sqlite:
                    syncServerConfig = new SyncServerConfig{SyncThroughJson = true};
                    break;
                default:
                    syncServerConfig = new SyncServerConfig{SyncThroughJson = false};
                    unitOfWork.BeginTransaction();
                    break;
            }
      
            foreach (var item in models)
            {
                var model = item;
                if (syncServerConfig.SyncThroughJson)
                {
                    var tempModel = JsonConvert.SerializeObject(model);
                    model = JsonConvert.DeserializeObject((string) tempModel, model.GetType());
                }
                var keys = publicKeys.Where(x=>x.TableName.Equals(model.GetType().Name) && x.EntityIdFieldName.Equals(model.GetIdFieldName()));
                foreach (var publicKey in keys)
                {
                    model.CustomerId = customerId;
                    var response = await unitOfWork.UpdateModel(model, publicKey.KeyField, publicKey.KeyValue, customerId);
                    if (response.Success)
                    {
                        if (syncServerConfig.SyncThroughJson && !changedTypes.Contains(model.GetType()))
                            changedTypes.Add(model.GetType());
                        _log.LogInformation($"Model Syncronisation applied for: {model.GetType().Name}");
                    }
                    else
                        _log.LogInformation($"Model Syncronisation ERROR applying for: {model.GetType().Name}");
                }
            }

            if (!syncServerConfig.SyncThroughJson)
                unitOfWork.EndTransaction();
            return changedTypes;
        }

    }
}
