/*
 * Uploads locally changed models to the sync server and then marks them as synchronised. One
 * request carries the encrypted models and their encrypted AES keys. The server's returned indexes
 * are written back onto each model, and all changes are committed in a single save.
 */
using Common.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Services.Models
{
    public partial class ModelSynchronisationService : SynchronisationServiceBase, IModelSynchronisationService
    {
        public async Task<List<Type>> UploadModelsAsync(IUnitOfWork unitOfWork, Guid customerId, IEnumerable<object> models, IEnumerable<PublicKey> publicKeys)
        {
            var savedModels = new List<Type>();

            try
            {
                // GetEncryptedModels adds keys to this list as it is enumerated, and the ToList
                // call forces that, so AesKeys is filled before the request is sent.
                var encryptedAesKeys = new List<EncryptedAesKey>();
                var updateRequest = new UpdateModelsRequest
                {
                    Id = Guid.NewGuid(),
                    UserId = GetSyncCredentials(unitOfWork).UserId,
                    CustomerId = customerId,
                    EncryptedModels = GetEncryptedModels(unitOfWork, customerId, models, publicKeys, encryptedAesKeys).ToList(),
                    AesKeys = encryptedAesKeys
                };

                var updateResponse = await _modelRestClient.UpdateModelsAsync(updateRequest);

                // Models are dynamic, so ShouldSync, Id and SynchronizedAt are resolved only at
                // runtime.
                foreach (dynamic model in models)
                {
                    model.ShouldSync = false;

                    // Hole die Synchronizierungszeit für das Model
                    var lastIndex = updateResponse.LastIndexes.SingleOrDefault(x => x.Key == model.Id);

                    // Synchronisiere den Server Timestamp
                    model.SynchronizedAt = lastIndex.Value;

                    await SaveModel(unitOfWork, model);

                    savedModels.Add(model.GetType());

                    LogSaveEntity("Pushed to Server: ", model);
                }

                // One commit covers every model saved in the loop.
                await unitOfWork.SaveChangesAsync(_cancellationTokenSource.Token);

                return savedModels;
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown unchanged, so callers still see the
                // failure.
                _logger?.LogError(ex, $"Fehler beim Daten zu SyncServer Hochladen.");

                throw;
            }
        }
    }
}
