/*
 * Shared base for registration flows that call the rights service and keep the result in local
 * storage. A user is registered with a single remote call. A device registration sends the
 * device's identity and its RSA public key, then stores the returned user id together with the
 * full key pair as a SyncCredentialsEntity. IsDeviceRegisteredBySyncServer checks for that stored
 * row, and SynchronisationServiceBase later loads it as its credentials.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Interfaces;
using Microsoft.Extensions.Logging;
using SyncServer.Contracts.Entities;
using SyncServer.Contracts.Interfaces;

namespace SyncServer.Contracts.Services
{
    public abstract class RegistrationServiceBase
    {
        protected readonly CancellationTokenSource _cancellationTokenSource;
        protected readonly IAesEncryptionService _aesEncryptionService;
        protected readonly ILogger _logger;
        protected readonly IRightsRestClient _rightsRestClient;
        protected readonly ISerializationService _serializationService;
        protected readonly ISimpleEncryptionService _simpleEncryptionService;
        protected readonly IRsaEncryptionService _rsaEncryptionService;

        public RegistrationServiceBase(ILogger logger, IRightsRestClient rightsRestClient, ISerializationService serializationService, IAesEncryptionService aesEncryptionService, ISimpleEncryptionService simpleEncryptionService, IRsaEncryptionService rsaEncryptionService)
        {
            _logger = logger;
            _rightsRestClient = rightsRestClient;
            _serializationService = serializationService;
            _aesEncryptionService = aesEncryptionService;
            _simpleEncryptionService = simpleEncryptionService;
            _rsaEncryptionService = rsaEncryptionService;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public async Task<bool> IsDeviceRegisteredBySyncServer(IUnitOfWork unitOfWork)
        {
            // A device counts as registered as soon as at least one credentials row exists,
            // whatever that row contains.
            return await unitOfWork.Repository<SyncCredentialsEntity>().AnyAsync(x => true);
        }

        public async Task<string> RegisterUserBySyncServerAsync(Guid userId, string licenceId, string identityToken)
        {
            // Each call sends a fresh request Id, and the string returned by the rights client is
            // passed back unchanged.
            return await _rightsRestClient.RegisterUserAsync(new Dtos.RegisterUserRequest
            {
                Id = Guid.NewGuid(),
                UserId = userId,
                LicenceId = licenceId,
                IdentityToken = identityToken
            });
        }

        public async Task<Guid> RegisterDeviceBySyncServerAsync(IUnitOfWork unitOfWork, Guid deviceId,
            string deviceName, string deviceType, string registrationToken, SyncServer.Contracts.Models.RsaKeys rsaKeys)
        {
            // The remote call runs first, so if it throws nothing is inserted and local
            // credentials exist only for devices the server accepted.
            var userId = await _rightsRestClient.RegisterDeviceAsync(new Dtos.RegisterDeviceRequest
            {
                Device = new Dtos.Device
                {
                    Id = deviceId,
                    DeviceName = deviceName,
                    DeviceType = deviceType
                },
                Id = Guid.NewGuid(),
                PublicKey = new Dtos.PublicKey
                {
                    CreatedAt = DateTime.Now,
                    EncryptionScheme = "RSA",
                    Id = rsaKeys.PublicKeyId,
                    Key = rsaKeys.PublicRsaKey
                },
                RegistrationToken = registrationToken
            });

            // The private key is kept only in this local row, and SynchronisationServiceBase reads
            // it back to unwrap AES keys. Registering twice into the same store leaves two rows,
            // which makes the later Single() load throw.
            await unitOfWork.Repository<SyncCredentialsEntity>().InsertAsync(new SyncCredentialsEntity
            {
                Id = Guid.NewGuid(),
                DeviceId = deviceId,
                UserId = userId,
                PublicKeyId = rsaKeys.PublicKeyId,
                PrivateRsaKey = rsaKeys.PrivateRsaKey,
                PublicRsaKey = rsaKeys.PublicRsaKey,
                RegistrationToken = registrationToken
            });
            return userId;
        }
    }
}
