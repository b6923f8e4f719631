/*
 * Declares the REST client for rights and identity: registering users and devices, creating
 * streams and models and adding roles to them, fetching public keys, storing and reading key
 * containers by registration token, and logging in. Most calls return a bool, an id, a token
 * string or a list.
 */
using Common.Interfaces;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Interfaces
{
    public interface IRightsRestClient
    {
        Task<IList<PublicKey>> GetPublicKeysForStreamAsync(Guid userId, Guid streamId);

        Task<IList<PublicKey>> GetPublicKeysForModelAsync(Guid userId, Guid modelId);

        Task<string> RegisterUserAsync(RegisterUserRequest request);

        Task<bool> UpdateUserLicenceAsync(UpdateUserLicenceRequest request);

        Task<Guid> RegisterDeviceAsync(RegisterDeviceRequest request);

        Task<bool> CreateStreamAsync(CreateStreamRequest request);

        Task<bool> CreateModelAsync(CreateModelRequest request);

        Task<bool> AddStreamRoleAsync(AddStreamRoleRequest request);

        Task<bool> AddModelRoleAsync(AddModelRoleRequest request);

        Task<bool> IsDeviceRegistered(Guid userId);

        Task<bool> SaveKeyContainer(SaveKeyContainerRequest request);

        Task<string> GetKeyContainer(string registrationToken);

        /// <summary>
        /// Unlike GetKeyContainer, this call needs an identity token alongside the registration
        /// token.
        /// </summary>
        Task<string> GetKeyContainerSecured(string registrationToken, string identityToken);

        Task<bool> DeleteDeviceAsync(Guid deviceId);

        Task<IList<Device>> GetDevicesAsync(Guid userId);

        Task<bool> DeactivateUserAsync(string registrationToken);

        Task LoginAsync(Guid userId, string registrationToken);

        /// <summary>
        /// This is the only synchronous member; TryAuthenticateAsync takes a unit of work, while
        /// LoginAsync takes a user id and a registration token.
        /// </summary>
        bool IsAuthenticated();

        Task TryAuthenticateAsync(IUnitOfWork unitOfWork);

        Task<string> GetUserRegistrationTokenFromIdentityTokenAsync(string identityToken);

        Task<IList<ModelEntity>> SearchModelsAsync(Guid userId, List<string> modelTypes);
    }
}
