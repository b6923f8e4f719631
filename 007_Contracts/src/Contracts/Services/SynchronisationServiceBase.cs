/*
 * Base for synchronisation services that exchange end-to-end encrypted updates. An outgoing update
 * is serialized and AES-encrypted once, and its AES key is then RSA-wrapped for every recipient
 * public key of a stream. Incoming data is decrypted by unwrapping the AES key with this device's
 * private key. The device credentials are read once from the unit of work and cached for the
 * lifetime of the instance, while per-stream public keys are cached in a dictionary that the
 * caller owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Interfaces;
using Microsoft.Extensions.Logging;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Entities;
using SyncServer.Contracts.Interfaces;
using SyncServer.Contracts.Models;
using SyncServer.Contracts.Utils;

namespace SyncServer.Contracts.Services
{
    public abstract class SynchronisationServiceBase
    {
        protected readonly CancellationTokenSource _cancellationTokenSource;
        protected readonly IAesEncryptionService _aesEncryptionService;
        protected readonly ILogger _logger;
        protected readonly IRightsRestClient _rightsRestClient;
        protected readonly ISerializationService _serializationService;
        protected readonly IRsaEncryptionService _rsaEncryptionService;

        /// <summary>
        /// Filled on first use by GetSyncCredentials and never refreshed afterwards.
        /// </summary>
        protected SyncCredentialsEntity _syncCredentialsCache;

        protected SyncCredentialsEntity GetSyncCredentials(IUnitOfWork unitOfWork)
        {
            if (_syncCredentialsCache == null)
            {
                // Blocks on the async repository call through AsyncUtil. Single() throws unless
                // exactly one credentials row exists, so the device must be registered first;
                // later calls ignore unitOfWork and return the cached row.
                var syncCredentialsList = AsyncUtil.RunSync(() => unitOfWork.Repository<SyncCredentialsEntity>().GetAllAsync());
                _syncCredentialsCache = syncCredentialsList.Single();
            }
            return _syncCredentialsCache;
        }

        public SynchronisationServiceBase(ILogger logger, IRightsRestClient rightsRestClient, ISerializationService serializationService, IAesEncryptionService aesEncryptionService, IRsaEncryptionService rsaEncryptionService)
        {
            _logger = logger;
            _rightsRestClient = rightsRestClient;
            _serializationService = serializationService;
            _aesEncryptionService = aesEncryptionService;
            _rsaEncryptionService = rsaEncryptionService;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        protected string Decrypt(IUnitOfWork unitOfWork, string encryptedModel, EncryptedAesKey encryptedAesKey)
        {
            // The RSA step returns the AES key as Base64, which is exactly the form DecryptAes
            // expects.
            var aesKey =
                _rsaEncryptionService.DecryptRsa(encryptedAesKey.EncryptedKey, GetSyncCredentials(unitOfWork).PrivateRsaKey);

            return _aesEncryptionService.DecryptAes(encryptedModel, aesKey, encryptedAesKey.IV);
        }

        protected async Task GetPublicKeys(IUnitOfWork unitOfWork, Dictionary<Guid, IEnumerable<PublicKey>> publicKeysCache, Guid streamId)
        {
            // Only a missing entry triggers the remote lookup, and its result is stored in the
            // caller's dictionary even when it is null.
            if (!publicKeysCache.TryGetValue(streamId, out var result))
            {
                result = publicKeysCache[streamId] =
                    await _rightsRestClient.GetPublicKeysForStreamAsync(GetSyncCredentials(unitOfWork).UserId, streamId);
            }



            // A null key list, whether fresh or cached, is replaced by a single entry holding this
            // device's own public key, so the stream's updates remain readable at least by this
            // device. Nothing is returned; callers read publicKeysCache[streamId].
            if (result == null)
            {
                result = publicKeysCache[streamId] = new List<PublicKey>
                {
                    new PublicKey
                    {
                        UserId = GetSyncCredentials(unitOfWork).UserId,
                        Key = GetSyncCredentials(unitOfWork).PublicRsaKey,
                        Id = GetSyncCredentials(unitOfWork).PublicKeyId
                    }
                };
            }
        }

        public static string EncryptUpdate<TUpdate>(ISerializationService serializationService, IAesEncryptionService aesEncryptionService, IRsaEncryptionService rsaEncryptionService, TUpdate update, Guid updateId, IEnumerable<PublicKey> publicKeys,
            List<EncryptedAesKey> encryptedAesKeys)
            where TUpdate : class
        {
            var json = serializationService.SerializeChanges(update);
            // Each update gets its own AES key and IV, and the same ciphertext serves every
            // recipient.
            var aesEncryptionResult = aesEncryptionService.EncryptAes(json);
            foreach (var publicKey in publicKeys)
            {
                // Adds one wrapped key per public key to the caller's list, all sharing this
                // update's IV and id. An empty publicKeys adds no wrapped key at all.
                encryptedAesKeys.Add(new EncryptedAesKey
                {
                    Id = Guid.NewGuid(),
                    EncryptedUpdateEventId = updateId,
                    PublicKeyId = publicKey.Id,

                    EncryptedKey =
                        rsaEncryptionService.EncryptRsa(aesEncryptionResult.Key, publicKey.Key),
                    IV = aesEncryptionResult.IV
                });
            }
            return aesEncryptionResult.EncryptedData;
        }

        protected void LogSaveEntity<TEntity>(string message, TEntity entity) where TEntity : class, IEntityBase
        {
            // The message is a prefix of the structured template: the Information entry logs only
            // the id, and the Trace entry logs the whole entity as JSON.
            _logger.LogInformation(message + "{EntityId}", entity.Id);
            _logger.LogTrace(message + "{Entity}", _serializationService.SerializeChanges(entity));
        }
    }

}
