/*
 * Pushes locally queued change updates to the server and pulls new ones back inside one local
 * transaction. SynchronizeAsync authenticates and begins the transaction. It creates server
 * streams that are missing locally and sends the push updates as one request with one encrypted
 * event per session. It then fetches server events after the local MaxServerIndex and expands each
 * decrypted change list into individual sync updates. Push updates are removed only after a
 * successful push; then changes are saved and committed. Any exception is logged and rolls the
 * transaction back without being rethrown. Each pushed change set is encrypted by the base class's
 * EncryptUpdate with the public keys of its stream, which are fetched once per stream into a
 * cache.
 */
using Common.Interfaces;
using Microsoft.Extensions.Logging;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Entities;
using SyncServer.Contracts.Interfaces;
using SyncServer.Contracts.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Services.Streams
{
    /// <summary>
    /// Verwaltet die Daten-Synchronisation mit dem Server.
    /// Generiert dafür, AesKeys mit denen die Updates verschlüsselt werden.
    /// Verschlüsselt die AesKeys mit an den zeitpunkt gültigen PublicRsaKeys für den rest der Benutzer zu der Lizenz.
    /// </summary>
    public class StreamSynchronizationService<TPushUpdate, TSyncUpdate, TChange> : SynchronisationServiceBase, IStreamSynchronizationService
        where TPushUpdate : IUpdateEvent<TChange>
        where TSyncUpdate : IUpdateEvent<TChange>, new()
        where TChange : class
    {
        /// <summary>
        /// Invoked once per SynchronizeAsync call, so each run gets a fresh unit of work that is
        /// disposed when the run ends.
        /// </summary>
        private readonly Func<IStreamSyncUnitOfWork<TPushUpdate, TSyncUpdate, TChange>> _streamUnitOfWorkFactory;
        private readonly IStreamRestClient _streamRestClient;

        public StreamSynchronizationService(Func<IStreamSyncUnitOfWork<TPushUpdate, TSyncUpdate, TChange>> streamUnitOfWorkFactory,
                                            ISerializationService serializationService,
                                            IAesEncryptionService aesEncryptionService,
                                            IRsaEncryptionService rsaEncryptionService,
                                            IStreamRestClient streamRestClient,
                                            IRightsRestClient rightsRestClient,
                                            ILogger<StreamSynchronizationService<TPushUpdate, TSyncUpdate, TChange>> logger = null) :
                                            base(logger, rightsRestClient, serializationService, aesEncryptionService, rsaEncryptionService)
        {
            _streamUnitOfWorkFactory = streamUnitOfWorkFactory;
            _streamRestClient = streamRestClient;
        }

        /// <summary>
        /// Synchronisiert Daten mit dem Server.
        /// </summary>
        public async Task SynchronizeAsync()
        {
            using (IStreamSyncUnitOfWork<TPushUpdate, TSyncUpdate, TChange> streamUnitOfWork = _streamUnitOfWorkFactory())
            {
                try
                {
                    await _rightsRestClient.TryAuthenticateAsync(streamUnitOfWork);

                    // Authentication happens before the transaction begins, so its effects are not
                    // covered by the rollback below.
                    await streamUnitOfWork.BeginTransactionAsync(_cancellationTokenSource.Token);

                    // Save Updates from PushUpdate.
                    IList<TPushUpdate> pushUpdates = streamUnitOfWork.PushUpdates;
                    // Distinct makes each stream be checked and created once: five push updates in
                    // two streams lead to at most two CreateStreamAsync calls.
                    IEnumerable<Guid> distinctStreamIds = pushUpdates.Select(x => x.StreamId).Distinct();
                    foreach (Guid streamId in distinctStreamIds)
                    {
                        if (!streamUnitOfWork.IsStreamIdExists(streamId))
                        {
                            bool success = await _rightsRestClient.CreateStreamAsync(new CreateStreamRequest
                            {
                                Id = Guid.NewGuid(),
                                DeviceId = GetSyncCredentials(streamUnitOfWork).DeviceId,
                                SessionId = Guid.NewGuid(),
                                StreamId = streamId,
                                UserId = GetSyncCredentials(streamUnitOfWork).UserId
                            });

                            // Throwing here skips the push and pull, and the catch below rolls
                            // back the transaction.
                            if (!success)
                            {
                                throw new Exception("Fehler beim Stream-Anlegen.");
                            }
                        }
                    }
                    // PushUpdatesToServer also returns true when there is nothing to push.
                    bool pushed = await PushUpdatesToServer(streamUnitOfWork, pushUpdates);


                    // The pull runs even when the push reported failure. The same unit of work
                    // serves as both parameters.
                    await GetUpdatesFromServer(streamUnitOfWork, streamUnitOfWork);

                    // On failure the push updates stay queued locally and are sent again in the
                    // next run.
                    if (pushed)
                    {
                        streamUnitOfWork.RemovePushUpdates(pushUpdates);
                    }

                    // Changes are saved before the commit, so removed push updates and added sync
                    // updates are committed together.
                    await streamUnitOfWork.SaveChangesAsync();

                    await streamUnitOfWork.CommitTransactionAsync();
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown, so callers of SynchronizeAsync get no failure
                    // signal besides the log entry.
                    _logger?.LogError(ex, "Fehler in Post SynchronizeAsync");
                    await streamUnitOfWork.RollbackTransactionAsync(_cancellationTokenSource.Token);
                }
            }
        }

        /// <summary>
        /// Fügt die Updates zu einer Stream zusammen und verschlüsselt sie.
        /// </summary>
        private async Task<bool> PushUpdatesToServer(
            IUnitOfWork unitOfWork,
            IEnumerable<TPushUpdate> pushUpdates)
        {
            // Starts as true so that an empty push list counts as success and leads to
            // RemovePushUpdates with nothing to remove.
            bool success = true;

            if (pushUpdates.Any())
            {
                AddUpdateEventsRequest addUpdateEventsRequest = await GetAddUpdateEventsRequest(unitOfWork, GetSyncCredentials(unitOfWork).UserId, pushUpdates);

                success = await _streamRestClient.SaveStreamUpdateAsync(addUpdateEventsRequest);
            }

            return success;
        }

        /// <summary>
        /// Ruft die Updates vom Server ab und fügt sie lokal hinzu.
        /// </summary>
        private async Task GetUpdatesFromServer(IUnitOfWork unitOfWork, IStreamSyncUnitOfWork<TPushUpdate, TSyncUpdate, TChange> streamUnitOfWork)
        {
            // The highest server index stored locally is sent as LastSynchronizedServerIndex.
            long maxServerIndex = streamUnitOfWork.MaxServerIndex;
            GetStreamUpdatesResponse streamUpdatesResponse = await _streamRestClient.GetUpdatesAsync(new GetStreamUpdatesRequest
            {
                UserId = GetSyncCredentials(unitOfWork).UserId,
                DeviceId = GetSyncCredentials(unitOfWork).DeviceId,
                LastSynchronizedServerIndex = maxServerIndex
            });

            SaveServerUpdatesLocal(unitOfWork, streamUnitOfWork, streamUpdatesResponse);
        }

        /// <summary>
        /// Entschlüsselt und speichert die Updates vom Server lokal.
        /// </summary>
        private void SaveServerUpdatesLocal(IUnitOfWork unitOfWork, IStreamSyncUnitOfWork<TPushUpdate, TSyncUpdate, TChange> streamUnitOfWork, GetStreamUpdatesResponse newUpdatesResponse)
        {
            foreach (EncryptedUpdateEvent updateEvent in newUpdatesResponse.EncryptedUpdateEvents)
            {
                // Events with an empty Change produce no local sync update at all.
                if (updateEvent.Change != string.Empty)
                {
                    // SingleOrDefault throws if more than one key references the event. A missing
                    // key throws below, which aborts and rolls back the whole synchronization.
                    EncryptedAesKey encryptedAesKey = newUpdatesResponse.EncryptedAesKeys.SingleOrDefault(x => x.EncryptedUpdateEventId == updateEvent.Id);
                    if (encryptedAesKey == null)
                    {
                        throw new Exception($"Kein AES Key für den Event: {updateEvent.Id}");
                    }

                    string changeString = Decrypt(unitOfWork, updateEvent.Change, encryptedAesKey);
                    IList<TChange> changes = _serializationService.DeserializeChanges<List<TChange>>(changeString);
                    // ClientIndex is rebuilt from list position: an event with three changes gives
                    // three updates with ClientIndex 0, 1 and 2, all sharing the event's
                    // ServerIndex and metadata.
                    for (int i = 0; i < changes.Count; i++)
                    {
                        TChange change = changes[i];
                        TSyncUpdate update = new TSyncUpdate
                        {
                            Id = Guid.NewGuid(),
                            Change = change,
                            ClientIndex = i,
                            CreatedAt = updateEvent.CreatedAt,
                            DeviceId = updateEvent.DeviceId,
                            SessionId = updateEvent.SessionId,
                            StreamId = updateEvent.StreamId,
                            SynchronizedAt = updateEvent.SynchronizedAt,
                            UserId = updateEvent.UserId,
                            ServerIndex = updateEvent.ServerIndex
                        };

                        streamUnitOfWork.AddUpdates(update);
                    }
                }
            }
        }

        private void InitializeAddUpdateEventsRequest(IUnitOfWork unitOfWork, Dictionary<Guid, IEnumerable<PublicKey>> publicKeys, List<EncryptedAesKey> aesKeys, AddUpdateEventsRequest addUpdateEventsRequest, IEnumerable<TPushUpdate> pushEvents)
        {
            // One encrypted event is produced per session: updates from sessions A (three changes)
            // and B (one change) become two events.
            foreach (var pushEvents2 in pushEvents.GroupBy(x => x.SessionId))
            {
                Guid sessionId = pushEvents2.Key;
                // The first element in input order, not the one with the lowest ClientIndex,
                // supplies StreamId, CreatedAt and ClientIndex for the whole session's event.
                var firstPushEvent = pushEvents2.First();
                // Sorting by ClientIndex fixes the list order that receivers turn back into
                // ClientIndex values.
                List<TChange> changeSet = pushEvents2.OrderBy(c => c.ClientIndex).Select(x => x.Change).ToList();   // Sortieren

                _serializationService.SerializeChanges(changeSet);
                // The event id is passed to EncryptUpdate as well, so AES keys can be matched to
                // the event by EncryptedUpdateEventId, as SaveServerUpdatesLocal does.
                Guid updateEventId = Guid.NewGuid();
                addUpdateEventsRequest.EncryptedUpdateEvents.Add(new EncryptedUpdateEvent
                {
                    Id = updateEventId,
                    UserId = GetSyncCredentials(unitOfWork).UserId,
                    DeviceId = GetSyncCredentials(unitOfWork).DeviceId,
                    SessionId = sessionId,
                    StreamId = firstPushEvent.StreamId,
                    Change = EncryptUpdate(_serializationService, _aesEncryptionService, _rsaEncryptionService, changeSet, updateEventId, publicKeys[firstPushEvent.StreamId], aesKeys),
                    CreatedAt = firstPushEvent.CreatedAt,
                    ClientIndex = firstPushEvent.ClientIndex,
                    SynchronizedAt = null,
                    ServerIndex = 0
                });
            }
        }

        private async Task<AddUpdateEventsRequest> GetAddUpdateEventsRequest(IUnitOfWork unitOfWork, Guid userId, IEnumerable<TPushUpdate> pushUpdates)
        {
            // This is the same list object as request.AesKeys, so anything EncryptUpdate adds to
            // it ends up in the request.
            var aesKeys = new List<EncryptedAesKey>();
            var request = new AddUpdateEventsRequest
            {
                Id = Guid.NewGuid(),
                UserId = userId,
                EncryptedUpdateEvents = new List<EncryptedUpdateEvent>(),
                AesKeys = aesKeys
            };

            var publicKeysCache = new Dictionary<Guid, IEnumerable<PublicKey>>();

            // Public keys are fetched sequentially, one GetPublicKeys call per distinct stream,
            // before any encryption starts.
            IEnumerable<Guid> distinctStreamIds = pushUpdates.Select(x => x.StreamId).Distinct();
            foreach (var streamId in distinctStreamIds)
            {
                await GetPublicKeys(unitOfWork, publicKeysCache, streamId);
            }

            InitializeAddUpdateEventsRequest(unitOfWork, publicKeysCache, aesKeys, request, pushUpdates);

            return request;
        }
    }
}
