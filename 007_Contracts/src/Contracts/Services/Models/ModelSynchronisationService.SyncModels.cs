/*
 * Downloads encrypted model updates for one customer from the sync server, decrypts and
 * deserializes them, and stores them through the unit of work. It also provides queries for local
 * entities that still need syncing or uploading. SyncModelsAsync fills the per-model last-sync
 * times before sending the request, marks each received entity as synchronized, and commits
 * everything with a single SaveChangesAsync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Common.Interfaces;
using Microsoft.Extensions.Logging;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Interfaces;

namespace SyncServer.Contracts.Services.Models
{
    public partial class ModelSynchronisationService : SynchronisationServiceBase, IModelSynchronisationService
    {
        public async Task SyncModelsAsync(IUnitOfWork unitOfWork, Guid customerId)
        {
            var request = new GetModelsRequest
                              {
                                 UserId = GetSyncCredentials(unitOfWork).UserId,
                                 CustomerId = customerId,
                                 DeviceId = GetSyncCredentials(unitOfWork).DeviceId,
                                 LastSyncTime = new Dictionary<Guid, string>()
                              };

            // The dictionary is filled in place, so this must finish before the request is sent.
            await FillLastSyncTime(unitOfWork, request.LastSyncTime, customerId);

            var getModelsResponse = await _modelRestClient.GetUpdatesAsync(request);

            var entities = new List<dynamic>();

            foreach (var encryptedModel in getModelsResponse.EncryptedModels)
            {
                if (string.IsNullOrWhiteSpace(encryptedModel.Model)) continue;
                // Models that belong to a different user than customerId are skipped.
                if (encryptedModel.UserId != customerId) continue;

               // This yields null when no key matches and throws when more than one key has this
               // event id.
               var encryptedAesKey = getModelsResponse.EncryptedAesKeys.SingleOrDefault(x => x.EncryptedUpdateEventId == encryptedModel.Id);
               var decryptedModel = Decrypt(unitOfWork, encryptedModel.Model, encryptedAesKey);
               var type = GetType(encryptedModel.ModelType);
               dynamic entity = _serializationService.DeserializeChanges(decryptedModel, type);

               ((ISyncModelBase)entity).ShouldSync = false;
               ((ISyncModelBase)entity).SynchronizedAt = encryptedModel.SynchronizedAt.Value.ToString("s", CultureInfo.InvariantCulture);

               // With ShouldSync false and SynchronizedAt set, the entity matches neither of the
               // query methods below. The "s" format gives a sortable yyyy-MM-ddTHH:mm:ss string,
               // and .Value throws if SynchronizedAt is null.
               entities.Add(entity);
            }

            // When nothing arrives, no save is attempted.
            if (!entities.Any()) return;

            try
            {
                foreach (dynamic entity in entities)
                {
                    // Because the entity is dynamic, this call is bound at run time against its
                    // actual type.
                    await SaveModel(unitOfWork, entity);
                    LogSaveEntity("Get from Server: ", entity);
                }

                await unitOfWork.SaveChangesAsync(_cancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                // Save errors are logged and not rethrown. Decryption or deserialization errors
                // above happen outside the try and still propagate.
                _logger?.LogError(e, "Fehler bei GetModel From SyncServer.");
            }
        }

        public async Task<IEnumerable<TEntityBase>> GetModelsForSyncAsync<TEntityBase>(
           IUnitOfWork unitOfWork,
           Guid customerId)
           where TEntityBase : class, ISyncModelBase
        {
            // Selects this customer's entities that are still flagged ShouldSync.
            return await unitOfWork.Repository<TEntityBase>().GetAllAsync(
                                    x => (x.CustomerId == customerId) &&
                                         x.ShouldSync);
        }

        public async Task<IEnumerable<TEntityBase>> GetModelsForUploadAsync<TEntityBase>(IUnitOfWork unitOfWork, Guid customerId)
            where TEntityBase : class, ISyncModelBase
        {
            // Selects entities never synchronized, meaning their SynchronizedAt is null or empty.
            return await unitOfWork.Repository<TEntityBase>().GetAllAsync(
                                     x => (x.CustomerId == customerId) &&
                                          string.IsNullOrEmpty(x.SynchronizedAt));
        }
    }
}
