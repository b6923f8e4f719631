/*
 * Synchronises items of one sync type between a local unit of work and a sync server over REST. A
 * pull authenticates, builds a single filter carrying the highest locally stored server index,
 * fetches matching items and deserialises each by its assembly-qualified type name. It then marks
 * each item as not needing sync, stamps it with the server's index, and inserts, updates or
 * deletes it, saving after each one. A push authenticates, collects local items flagged for sync,
 * serialises their changes and sends them in one add/update request. The public overloads record
 * failures in a caller-supplied list instead of throwing, while the private helpers log and
 * rethrow.
 */
using Common.Interfaces;
using Microsoft.Extensions.Logging;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Services.Items
{
    public class ItemSynchronisationService : SynchronisationServiceBase, IItemSynchronisationService
    {
        private readonly IItemRestClient _itemRestClient;
        private readonly IMapperService _mapper;

        public ItemSynchronisationService(ILogger<ItemSynchronisationService> logger, 
            IRightsRestClient rightsRestClient, 
            IItemRestClient itemRestClient,
            ISerializationService serializationService,
            IMapperService mapper)
            : base(logger, rightsRestClient, serializationService, null, null)
        {
            _itemRestClient = itemRestClient;
            _mapper = mapper;
        }

        /// <summary>
        /// Delegates with a fresh exception list that is never returned, so any failure is logged
        /// and then lost to the caller.
        /// </summary>
        [Obsolete("Wir in der nächste Version gelöscht")]
        public async Task GetItemsFromServerAsync<TItem>(IUnitOfWork unitOfWork, Guid? filterId, Guid? itemId) where TItem : class, ISyncItemBase 
        {
            await GetItemsFromServerAsync<TItem>(unitOfWork, filterId, itemId, new List<Exception>());
        }

        /// <summary>
        /// Authentication, filter building, fetching and saving all fail into one catch, which logs
        /// the error and appends it to exceptions rather than rethrowing. A null list would make
        /// that Add throw.
        /// </summary>
        public async Task GetItemsFromServerAsync<TItem>(IUnitOfWork unitOfWork, Guid? filterId, Guid? itemId, List<Exception> exceptions) where TItem : class, ISyncItemBase
        {
            try
            {
                await _rightsRestClient.TryAuthenticateAsync(unitOfWork);

                var filter = await GetItemFilter<TItem>(unitOfWork, filterId, itemId);

                // The request accepts several filters, but a pull only ever sends this one.
                await TryGetItemsFromServerAsync(new List<ItemFilter> { filter }, unitOfWork);

                _logger?.LogDebug("App Items-Synchronisierung abgeschloßen.");
            }
            catch (Exception e)
            {
                _logger?.LogError(e, "Fehler bei App Items-Synchronisierung mit dem SyncServer.", e?.InnerException?.Message);
                exceptions.Add(e);
            }
        }

        [Obsolete("Wir in der nächste Version gelöscht")]
        public async Task PushItemsToServerAsync<TItem>(IUnitOfWork unitOfWork, Guid? filterId) where TItem : class, ISyncItemBase
        {
            // As with the pull overload, failures go into a discarded list.
            await PushItemsToServerAsync<TItem>(unitOfWork, filterId, new List<Exception>());
        }

        public async Task PushItemsToServerAsync<TItem>(IUnitOfWork unitOfWork, Guid? filterId, List<Exception> exceptions) where TItem : class, ISyncItemBase
        {
            try
            {
                await _rightsRestClient.TryAuthenticateAsync(unitOfWork);

                var itemsToPush = await GetItemsToPushAsync<TItem>(unitOfWork, filterId);

                await TryPushItemsToServerAsync(unitOfWork, itemsToPush);

                _logger?.LogInformation("Items zu SyncServer Hochladen.");
            }
            catch (Exception e)
            {
                
                _logger?.LogError(e, "Fehler bei Items zu SyncServer Hochladen.");
                exceptions.Add(e);
            }
        }

        /// <summary>
        /// An empty list returns early, so no request is sent when nothing is flagged. Errors are
        /// logged here and rethrown, so the caller logs them a second time and records them.
        /// </summary>
        private async Task TryPushItemsToServerAsync(IUnitOfWork unitOfWork, List<Item> items)
        {
            try
            {
                if (!items.Any())
                    return;

                // Each request gets a new Id, and user and device come from the stored sync
                // credentials.
                var request = new AddUpdateItemsRequest
                {
                    Id = Guid.NewGuid(), 
                    UserId = GetSyncCredentials(unitOfWork).UserId,
                    DeviceId = GetSyncCredentials(unitOfWork).DeviceId,
                    Items = items
                };

                await _itemRestClient.AddUpdateItemsAsync(request);
            }
            catch (Exception e)
            {
                _logger?.LogError(e, "Fehler beim Items zu SyncServer Hochladen.");
                throw;
            }
        }

        /// <summary>
        /// Example: if local TItem rows hold ServerIndex 3, 7 and 12, the filter sends
        /// MaxServerIndex 12 together with TItem's assembly-qualified name.
        /// </summary>
        private static async Task<ItemFilter> GetItemFilter<TItem>(IUnitOfWork unitOfWork, Guid? filterId, Guid? itemId) where TItem : class, ISyncItemBase
        {
            var index = await GetMaxIndexAsync<TItem>(unitOfWork);

            return new ItemFilter
            {
                ItemId = itemId,
                FilterId = filterId,
                ItemType = typeof(TItem).AssemblyQualifiedName,
                MaxServerIndex = index
            };
        }

        /// <summary>
        /// All pushed items share the same filterId.
        /// </summary>
        private async Task<List<Item>> GetItemsToPushAsync<TItem>(IUnitOfWork unitOfWork, Guid? filterId) where TItem : class, ISyncItemBase
        {
            var items = await GetItemsShouldSyncAsync<TItem>(unitOfWork);
            var itemsToPush = new List<Item>();

            foreach (var item in items)
            {
                // Uses the runtime type, not TItem, so a subclass is sent under its own name, and
                // GetType can later resolve it on download.
                var itemType = item.GetType();

                itemsToPush.Add(new Item
                {
                    Id = item.Id,
                    IsDeleted = item.IsDeleted,
                    ItemType = itemType.AssemblyQualifiedName,
                    Content = _serializationService.SerializeChanges(item),
                    FilterId = filterId
                });
            }

            return itemsToPush;
        }

        /// <summary>
        /// Only entities whose ShouldSync flag is set are pushed.
        /// </summary>
        private static async Task<IEnumerable<TItem>> GetItemsShouldSyncAsync<TItem>(IUnitOfWork unitOfWork) where TItem : class, ISyncItemBase
        {
            return await unitOfWork
                .Repository<TItem>()
                .GetAllAsync(x => x.ShouldSync);
        }

        /// <summary>
        /// The selector is widened to int? for the repository's max query over ServerIndex.
        /// </summary>
        private static async Task<int> GetMaxIndexAsync<TItem>(IUnitOfWork unitOfWork) where TItem : class, ISyncItemBase
        {
            return await unitOfWork
                .Repository<TItem>()
                .GetMaxAsync(x => (int?)x.ServerIndex);
        }

        private async Task TryGetItemsFromServerAsync(List<ItemFilter> filters, IUnitOfWork unitOfWork)
        {
            var request = new GetItemsRequest
            {
                Filters = filters
            };

            // The response items go straight to saving, with no paging or second request.
            var response = await _itemRestClient.GetItemsAsync(request);

            await SaveItemsFromServerAsync(response.Items, unitOfWork);
        }

        private async Task SaveItemsFromServerAsync(IEnumerable<Item> items, IUnitOfWork unitOfWork)
        {
            //HACK: In einer Liste um zu speichern mit dynamic sonst gibt exceptions und kann es nicht convertieren in ISyncItemBase..
            var changedItems = new List<dynamic>();

            // All items are deserialised before any is saved. An unknown type therefore throws
            // from GetType before the database is touched.
            foreach (var itemFromServer in items)
            {
                // Holding the result as dynamic makes the later SaveEntity call bind its generic
                // TItem to the item's runtime type.
                dynamic item = DeserializeItem(itemFromServer);

                // Null means a non-deleted item arrived with blank content, and it is skipped.
                if (item == null)
                    continue;

                ((ISyncItemBase)item).ShouldSync = false;
                ((ISyncItemBase)item).ServerIndex = itemFromServer.ServerIndex;

                changedItems.Add(item);
            }

            // Each save commits on its own, so a failure part-way leaves earlier items saved and
            // stops the rest.
            foreach (var item in changedItems)
            {
                await SaveEntity(unitOfWork, item);
                LogSaveEntity("Save Item from Server: ", item);
            }
        }

        private object DeserializeItem(Item itemFromServer)
        {
            var type = GetType(itemFromServer.ItemType);

            // A deletion needs no content, only an instance carrying Id and IsDeleted.
            // Activator.CreateInstance requires the type to have a public parameterless
            // constructor.
            if (itemFromServer.IsDeleted)
            {
                var item = (ISyncItemBase)Activator.CreateInstance(type);
                item.IsDeleted = true;
                item.Id = itemFromServer.Id;
                return item;
            }

            if (string.IsNullOrWhiteSpace(itemFromServer.Content))
                return null;

            // Content is ignored for deleted items and read only here.
            return _serializationService.DeserializeChanges(itemFromServer.Content, type);
        }

        private static Type GetType(string assemblyQualifiedName)
        {
            // Type.GetType returns null for a name it cannot load, and this check turns that into
            // an InvalidOperationException.
            var type = Type.GetType(assemblyQualifiedName);

            // Also rejects interfaces, abstract classes and classes not implementing
            // ISyncItemBase, so the casts and CreateInstance above can rely on the result.
            if (type == null || !type.IsClass || type.IsAbstract || !typeof(ISyncItemBase).IsAssignableFrom(type))
                throw new InvalidOperationException($"Unbekannter Item-Typ: {assemblyQualifiedName}");

            return type;
        }

        private async Task SaveEntity<TItem>(IUnitOfWork unitOfWork, TItem item) where TItem : class, ISyncItemBase
        {
            try
            {
                // The repository is picked from the entity's runtime type.
                var repository = unitOfWork.RepositoryFromEntity(item);

                var existingItem = await repository.GetAsync(item.Id);

                // Existing and deleted means delete, existing and live means update, and missing
                // means insert.
                if (existingItem != null)
                {
                    if (item.IsDeleted)
                    {
                        _logger.LogInformation("TryDelete {ItemId}", item.Id);
                        await repository.TryDeleteAsync(item.Id);
                    }
                    else
                    {
                        _logger.LogInformation("Update {ItemId}", item.Id);
                        // Copies incoming values onto the loaded instance instead of inserting a
                        // second row with the same Id.
                        _mapper.Map(item, existingItem);
                    }
                }
                else
                {
                    _logger.LogInformation("Insert {ItemId}", item.Id);
                    await repository.InsertAsync(item);
                }

                await unitOfWork.SaveChangesAsync();
            }
            catch (Exception e)
            {
                // Logged as critical and rethrown, so the save loop stops and the public method's
                // catch records the error.
                _logger.LogCritical(e, $"Fehler beim Speichern / Löschen von Item: {item.Id}");
                throw;
            }
        }
    }
}
