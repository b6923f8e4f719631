/*
 * Runs a two-way model synchronisation between a local unit of work and a sync server. For each
 * model it registers the model and an access role on the rights server, then encrypts and pushes
 * new local records to the model server. It also pulls server models back into the local store
 * through the base class. Entity types come from the sync config service, so the generic per-type
 * queries are reached through reflection, and a record counts as new when it was created after the
 * customer credentials' LastSyncedAt. PushModelsToServer moves that timestamp forward, which
 * decides what the next run treats as new.
 */
namespace SyncServer.Contracts.Services.Models
{
    using System;
using System.Reflection;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Transactions;
    using Common.Interfaces;
    using Dtos;
    using Entities;
    using Interfaces;
    using Microsoft.Extensions.Logging;

    public partial class ModelSynchronisationService : SynchronisationServiceBase, IModelSynchronisationService
    {
        /// <summary>
        /// Client used only to upload the encrypted model batch.
        /// </summary>
        private readonly IModelRestClient _modelRestClient;
        private readonly IMapperService _mapperService;
        /// <summary>
        /// Supplies the two type lists that drive every reflective loop: SyncTypes for service
        /// models and AppTypes for app models.
        /// </summary>
        private readonly IModelSyncConfigService _syncConfigService;

        public ModelSynchronisationService(ILogger<ModelSynchronisationService> logger,
            IModelSyncConfigService syncConfigService,
            IRightsRestClient rightsRestClient,
            IModelRestClient modelRestClient,
            ISerializationService serializationService,
            IAesEncryptionService aesEncryptionService,
            IRsaEncryptionService rsaEncryptionService,
            IMapperService mapperService)
            : base(logger, rightsRestClient, serializationService, aesEncryptionService, rsaEncryptionService)
        {
            this._syncConfigService = syncConfigService;
            this._modelRestClient = modelRestClient;
            this._mapperService = mapperService;
        }

        /// <summary>
        /// Returns the failure instead of throwing it, with null meaning success. It authenticates,
        /// pulls server models first, then pushes the app models created since the last sync, using
        /// the sync credentials' UserId as the customer.
        /// </summary>
        public async Task<Exception?> SynchronizeAppAsync(IUnitOfWork unitOfWork)
        {
            try
            {
                await this._rightsRestClient.TryAuthenticateAsync(unitOfWork);

                var customerId = this.GetSyncCredentials(unitOfWork).UserId;
                await this.GetModelsFromServer(unitOfWork, customerId);
                await this.TryPushAppModelsToServer(unitOfWork, customerId);
                this._logger?.LogInformation("App Synchronisierung abgeschloßen.");

                return null;
            }
            catch (Exception e)
            {
                this._logger?.LogError(e, "Fehler bei der Synchronisierung mit dem SyncServer.", e?.InnerException?.Message);

                return e;
            }
        }

        /// <summary>
        /// Thin wrapper over the list-based overload that reports only the first collected
        /// exception, or null when none was collected.
        /// </summary>
        [Obsolete("Wir in der nächste Version gelöscht")]
        public async Task<Tuple<Exception, List<Type>>> SynchronizeServiceAsync(IUnitOfWork unitOfWork, Guid customerId)
        {
            var exceptions = new List<Exception>();
            var result = await this.SynchronizeServiceAsync(unitOfWork, customerId, exceptions);

            return new Tuple<Exception, List<Type>>(exceptions.FirstOrDefault(), result);
        }

        /// <summary>
        /// The order is local creation from the server search, then registration on the sync
        /// server, then push, then pull, so a pull cannot bring in records before local ones are
        /// registered. Any exception stops the remaining steps, is added to the caller's list, and
        /// yields an empty type list.
        /// </summary>
        public async Task<List<Type>> SynchronizeServiceAsync(IUnitOfWork unitOfWork, Guid customerId, List<Exception> exceptions)
        {
            try
            {
                await this._rightsRestClient.TryAuthenticateAsync(unitOfWork);

                await this.TryCreateModelsLocal(unitOfWork, customerId);
                await this.TryCreateModelsInSyncServer(unitOfWork, customerId);
                var result = await this.TryPushModelToServer(unitOfWork, customerId);
                await this.GetModelsFromServer(unitOfWork, customerId);

                this._logger?.LogInformation("Service Synchronisierung abgeschloßen.");

                return result;
            }
            catch (Exception e)
            {
                this._logger?.LogError(e, "Fehler bei der Synchronisierung mit dem SyncServer.");

                exceptions.Add(e);

                return new List<Type>();
            }
        }

        /// <summary>
        /// If no app model was created since the last sync, nothing is pushed and no key lookup is
        /// made.
        /// </summary>
        private async Task TryPushAppModelsToServer(IUnitOfWork unitOfWork, Guid customerId)
        {
            var appModelsToPush = await this.GetAppModelsToPush(unitOfWork, customerId);
            if (appModelsToPush.Any() is false) return;

            var publicKeys = await this.GetPublicKeysForModels(customerId, appModelsToPush);
            await this.PushModelsToServer(unitOfWork, customerId, appModelsToPush, publicKeys);
        }

        private async Task<IList<SyncServer.Contracts.Dtos.PublicKey>>
            GetPublicKeysForModels(Guid customerId, IEnumerable<ISyncModelBase> models)
        {
            // Takes the public keys of the first model only, and all models in the batch are
            // encrypted for those keys. An empty sequence would throw here, which is why the
            // caller returns early when nothing is found.
            return await this._rightsRestClient.GetPublicKeysForModelAsync(customerId, models.First().Id);
        }

        /// <summary>The generic one of the methods of that name (the reflection calls below make it for a type).</summary>
        private MethodInfo GenericMethod(string name) => typeof(ModelSynchronisationService)
            .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
            .Single(m => m.Name == name && m.IsGenericMethodDefinition);

        private async Task TryCreateModelsLocal(IUnitOfWork unitOfWork, Guid customerId)
        {
            foreach (var type in this._syncConfigService.SyncTypes)
            {
                // Static generic targets ignore the "this" instance passed to Invoke. A result
                // that is not a Task is skipped rather than awaited.
                if (GenericMethod(nameof(this.TryCreateModelsLocal))
                        .MakeGenericMethod(type).Invoke(this, new object[] { unitOfWork, customerId }) is not Task task)
                    continue;
                await task;
            }

            // Commits only when the per-type passes left pending changes. CreateModelIfNotExists
            // already commits after each insert.
            if (unitOfWork.HasChanges()) await unitOfWork.CommitAsync();
        }

        private async Task TryCreateModelsLocal<TEntityBase>(IUnitOfWork unitOfWork, Guid customerId)
            where TEntityBase : class, ISyncModelBase
        {
            // Asks the rights server for the model ids it holds for this type's assembly-qualified
            // name and creates an empty local entity with that Id for each one.
            foreach (var model in await this._rightsRestClient.SearchModelsAsync(customerId, new List<string>
                     {
                         typeof(TEntityBase).AssemblyQualifiedName!
                     }))
            {
                var entity = Activator.CreateInstance<TEntityBase>();
                entity.Id = model.ModelId;
                await CreateModelIfNotExists(unitOfWork, entity, customerId);
            }
        }

        private static async Task CreateModelIfNotExists<TEntityBase>(IUnitOfWork unitOfWork, TEntityBase model, Guid customerId)
            where TEntityBase : class, ISyncModelBase
        {
            // An existing entity with the same Id is left untouched, so running this again adds no
            // duplicate rows.
            if (await unitOfWork.Repository<TEntityBase>().GetAsync(model.Id) is not null) return;

            unitOfWork.Repository<TEntityBase>().Create(model);
            await unitOfWork.CommitAsync();
        }

        /// <summary>
        /// Service models are registered with CanWrite false and app models with CanWrite true.
        /// Both lists are gathered before any registration starts.
        /// </summary>
        public async Task TryCreateModelsInSyncServer(IUnitOfWork unitOfWork, Guid customerId)
        {
            var serviceModelsToCreate = await this.GetServiceModelsToCreate(unitOfWork, customerId);
            var appModelsToCreate = await this.GetAppModelsToCreate(unitOfWork, customerId);
            await this.TryCreateModelsInSyncServer(unitOfWork, customerId, serviceModelsToCreate, false);
            await this.TryCreateModelsInSyncServer(unitOfWork, customerId, appModelsToCreate, true);
        }

        private async Task<IEnumerable<ISyncModelBase>> GetServiceModelsToCreate(IUnitOfWork unitOfWork, Guid customerId)
        {
            var models = new List<ISyncModelBase>();

            foreach (var type in this._syncConfigService.SyncTypes)
            {
                var task = (Task)GenericMethod(nameof(this.GetModelsToCreate))
                    .MakeGenericMethod(type)
                        .Invoke(this, new object[] { unitOfWork, null!, customerId})!;
                await task;
                var result = ((System.Collections.IEnumerable)task.GetType().GetProperty("Result")!.GetValue(task)!).Cast<ISyncModelBase>();
                models.AddRange(result);
            }

            return models;
        }

        private async Task<IEnumerable<ISyncModelBase>> GetAppModelsToCreate(IUnitOfWork unitOfWork, Guid customerId)
        {
            var search = await this._rightsRestClient.SearchModelsAsync(customerId, this._syncConfigService.AppTypes
                .Select(t => t.AssemblyQualifiedName).ToList());
            // Returns distinct search results that the local ModelEntity set does not already
            // contain, compared by the element type's own equality.
            var models = search.Distinct().Except(unitOfWork.Repository<ModelEntity>().GetAll()).ToList();

            return models;
        }

        private async Task<IEnumerable<ISyncModelBase>> GetServiceModelsToPush(IUnitOfWork unitOfWork, Guid customerId)
        {
            var models = new List<ISyncModelBase>();
            foreach (var type in this._syncConfigService.SyncTypes)
            {
                try
                {
                    var task = (Task)GenericMethod(nameof(this.GetModelsToPush))
                        .MakeGenericMethod(type)
                        .Invoke(this, new object[] {unitOfWork, null!, customerId,})!;
                    await task;
                    var result = ((System.Collections.IEnumerable)task.GetType().GetProperty("Result")!.GetValue(task)!).Cast<ISyncModelBase>();
                    models.AddRange(result);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }
            }

            return models;
        }

        private async Task<IEnumerable<ISyncModelBase>> GetAppModelsToPush(IUnitOfWork unitOfWork, Guid customerId)
        {
            var models = new List<ISyncModelBase>();
            foreach (var type in this._syncConfigService.AppTypes)
            {
                var task = (Task)GenericMethod(nameof(this.GetModelsToPush))
                    .MakeGenericMethod(type)
                    .Invoke(this, new object[] { unitOfWork, null!, customerId })!;
                await task;
                var result = ((System.Collections.IEnumerable)task.GetType().GetProperty("Result")!.GetValue(task)!).Cast<ISyncModelBase>();
                models.AddRange(result);
            }

            return models;
        }

        /// <summary>
        /// Picks entities created after the customer's LastSyncedAt that have no ModelId yet.
        /// Example: with LastSyncedAt 10:00, a record created at 10:05 with ModelId null is pushed,
        /// a record from 09:59 is not, and a record from 10:05 with a ModelId is not. The query is
        /// lazy, so the credentials lookup runs once per entity when the caller enumerates it, and
        /// Single throws unless exactly one credentials row matches the customer.
        /// </summary>
        private static async Task<IEnumerable<TEntityBase>> GetModelsToPush<TEntityBase>(IUnitOfWork unitOfWork, TEntityBase template, Guid customerId)
            where TEntityBase : class, ISyncModelBase
        {
            return (await unitOfWork.Repository<TEntityBase>()
                .GetAllAsync())
                .Where(e => e.CreatedAt > unitOfWork.Repository<CustomerCredentialsEntity>()
                        .Single(c => c.UserId == customerId).LastSyncedAt)
                .Where(e => e.ModelId is null);
        }

        private static async Task<IEnumerable<TEntityBase>> GetModels<TEntityBase>(IUnitOfWork unitOfWork, TEntityBase template, Guid customerId)
            where TEntityBase : class, ISyncModelBase
        {
            var models = (await unitOfWork.Repository<TEntityBase>()
                    .GetAllAsync())
                .Where(e => e.CreatedAt > unitOfWork.Repository<CustomerCredentialsEntity>()
                    .Single(c => c.UserId == customerId).LastSyncedAt)
                .Where(e => e.ModelId is null)
                .ToList();

            return models;
        }

        /// <summary>
        /// Applies the same CreatedAt filter as GetModelsToPush but ignores ModelId, so models that
        /// already have a ModelId are still registered again.
        /// </summary>
        private static async Task<IEnumerable<TEntityBase>> GetModelsToCreate<TEntityBase>(IUnitOfWork unitOfWork, TEntityBase template, Guid customerId)
            where TEntityBase : class, ISyncModelBase
        {
            var models = (await unitOfWork.Repository<TEntityBase>().GetAllAsync());

            return models.Where(e => e.CreatedAt > unitOfWork.Repository<CustomerCredentialsEntity>()
                .Single(c => c.UserId == customerId).LastSyncedAt);
        }

        private async Task TryCreateModelsInSyncServer(IUnitOfWork unitOfWork, Guid customerId, IEnumerable<ISyncModelBase> models,
            bool customerIsAllowedToWrite)
        {
            // Captured once so every registration in this batch carries the same creation time.
            var now = DateTime.Now;
            foreach (var model in models)
            {
                var createModelResult = await this._rightsRestClient.CreateModelAsync(new CreateModelRequest
                {
                    Id = Guid.NewGuid(),
                    UserId = this.GetSyncCredentials(unitOfWork).UserId,
                    DeviceId = this.GetSyncCredentials(unitOfWork).DeviceId,
                    ModelId = model.Id,
                    CreatedAt = now,
                });

                // A false result aborts the remaining models. Models registered before it stay
                // registered on the server.
                if (createModelResult is false) throw new Exception("Fehler beim Model in SyncServer Anlegen.");

                // The role is given to the customer. The model's Id is the stream, and add or
                // remove user rights are always withheld.
                var addModelRoleResult = await this._rightsRestClient.AddModelRoleAsync(new AddModelRoleRequest
                {
                    Id = Guid.NewGuid(),
                    UserId = this.GetSyncCredentials(unitOfWork).UserId,
                    Role = new Role
                    {
                        Id = Guid.NewGuid(),
                        UserId = customerId,
                        StreamId = model.Id,
                        CanAddUser = false,
                        CanRemoveUser = false,
                        CanWrite = customerIsAllowedToWrite
                    }
                });

                if (addModelRoleResult is false) throw new Exception("Fehler beim Model-Berechtigungen in SyncServer Anlegen.");

                this._logger?.LogInformation("Model hochgeladen: {Model}", $"Model {model.Id} of Type {model.GetType().Name} für Kunde {customerId} beim SyncServer hochgeladen.");
            }
        }

        /// <summary>
        /// Service and app models are pushed together in one batch, encrypted for both the device
        /// key and the customer key from GetPublicKeys. The return value is the list of pushed
        /// runtime types, or an empty list when nothing is new.
        /// </summary>
        public async Task<List<Type>> TryPushModelToServer(IUnitOfWork unitOfWork, Guid customerId)
        {
            var serviceModelsToPush = await this.GetServiceModelsToPush(unitOfWork, customerId);
            var appModelsToPush = await this.GetAppModelsToPush(unitOfWork, customerId);
            // Concat is lazy, so the Any check and later passes each read the already materialised
            // lists again rather than querying the store again.
            var modelsToPush = serviceModelsToPush.Concat(appModelsToPush);
            if (modelsToPush.Any() is false) return new List<Type>();
            var publicKeys = await this.GetPublicKeys(unitOfWork, customerId);

            return await this.PushModelsToServer(unitOfWork, customerId, modelsToPush, publicKeys);
        }

        public async Task<List<Type>> PushModelsToServer(IUnitOfWork unitOfWork, Guid customerId,
            IEnumerable<object> models, IEnumerable<Contracts.Dtos.PublicKey> publicKeys)
        {
            // Pending changes are committed first so the encryption and push work on saved state.
            if (unitOfWork.HasChanges())
                await unitOfWork.CommitAsync();

            var encryptedAesKeys = new List<EncryptedAesKey>();
            // GetEncryptedModels is an iterator, so models are encrypted and keys added to
            // encryptedAesKeys only while the sequence is enumerated, not on this line.
            var encryptedModels = this.GetEncryptedModels(unitOfWork, customerId, models, publicKeys,encryptedAesKeys);

            // Taken before the push, so records created while the push runs are newer than this
            // mark and get picked up next time.
            var syncedAt = DateTime.Now;
            await this._modelRestClient.PushModelsToServerAsync(encryptedModels);
            this._logger?.LogDebug("Pushing models to Server");


            var pushedModelTypes = new List<Type>();
            foreach (var model in models)
            {
                pushedModelTypes.Add(model.GetType());
            }

            this._logger?.LogDebug("Saving encrypted AesKeys to database.");
            // The keys gathered during encryption are saved only after the push call returns. A
            // failed push therefore leaves no key rows behind.
            foreach (var encryptedAesKey in encryptedAesKeys) unitOfWork.Repository<EncryptedAesKey>().Create(encryptedAesKey);
            await unitOfWork.CommitAsync();
            this._logger?.LogDebug("Saving synced at for Service to database.");

            // Both the customer row and the device's sync credentials move to the same syncedAt.
            // The customer row's value is what the next GetModelsToPush and GetModelsToCreate
            // filter against.
            var customer = unitOfWork.Repository<CustomerCredentialsEntity>().Single(c => c.UserId == customerId);
            customer.LastSyncedAt = syncedAt;

            var credentials = this.GetSyncCredentials(unitOfWork);
            credentials.LastSyncedAt = syncedAt;

            unitOfWork.Repository<CustomerCredentialsEntity>().Update(customer);
            unitOfWork.Repository<SyncCredentialsEntity>().Update(credentials);
            await unitOfWork.CommitAsync();

            this._logger?.LogInformation("Synchronization finished.");

            return pushedModelTypes;
        }

        /// <summary>
        /// Returns exactly two keys, the device's own sync credentials key first and then the
        /// customer's key. Single throws unless one credentials row matches the customer.
        /// </summary>
        private async Task<IList<SyncServer.Contracts.Dtos.PublicKey>> GetPublicKeys(IUnitOfWork unitOfWork, Guid customerId)
        {
            var customerCredentials = (await unitOfWork.Repository<CustomerCredentialsEntity>()
                .GetAllAsync(x => x.UserId == customerId)).Single();

            return new List<SyncServer.Contracts.Dtos.PublicKey>
            {
                new()
                {
                    Id = this.GetSyncCredentials(unitOfWork).PublicKeyId,
                    Key = this.GetSyncCredentials(unitOfWork).PublicRsaKey,
                },
                new()
                {
                    Id = customerCredentials.PublicKeyId,
                    Key = customerCredentials.PublicRsaKey,
                },
            };
        }

        /// <summary>
        /// The models are dynamic, so model.Id and the EncryptUpdate overload are bound at run time
        /// from each model's concrete type. Each yielded record gets a new Id, the current time and
        /// a null SynchronizedAt. EncryptUpdate receives the shared key list that
        /// PushModelsToServer later saves.
        /// </summary>
        private IEnumerable<EncryptedModel> GetEncryptedModels(IUnitOfWork unitOfWork, Guid customerId, IEnumerable<dynamic> models,
            IEnumerable<SyncServer.Contracts.Dtos.PublicKey> publicKeys, List<EncryptedAesKey> encryptedAesKeys)
        {
            foreach (var model in models)
                yield return new EncryptedModel
                {
                    Id = Guid.NewGuid(),
                    UserId = customerId,
                    DeviceId = this.GetSyncCredentials(unitOfWork).DeviceId,
                    ModelId = model.Id,
                    Model = EncryptUpdate(this._serializationService, this._aesEncryptionService, this._rsaEncryptionService,
                        model, model.Id, publicKeys, encryptedAesKeys),
                    ModelType = model.GetType().AssemblyQualifiedName,
                    CreatedAt = DateTime.Now,
                    SynchronizedAt = null,
                };
        }

        /// <summary>
        /// Only delegates to the base class's SyncModelsAsync for the pull direction.
        /// </summary>
        private async Task GetModelsFromServer(IUnitOfWork unitOfWork, Guid customerId)
        {
            await this.SyncModelsAsync(unitOfWork, customerId);
        }
    }
}
