/*
 * Client for the Rights endpoints: each method sends one request to "Rights/" plus its own method
 * name with any "Async" removed, using RestClientBase's shared authentication and error handling.
 * GET calls put ids or tokens in the path, and POST calls send a request object or a single string
 * as the JSON body. TryAuthenticateAsync logs in from the locally stored sync credentials and runs
 * before calls that need a token.
 */
using Common.Interfaces;
using Microsoft.Extensions.Logging;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Entities;
using SyncServer.Contracts.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Rest
{
	public class RightsRestClient : RestClientBase, IRightsRestClient
    {
        #region P U B L I C

        public RightsRestClient(ILogger<RestClientBase> logger, IHttpClientFactory httpClientFactory) 
            : base(BaseUrl, logger, httpClientFactory)
        {
        }

        /// <summary>
        /// Example: GET base + "Rights/GetPublicKeysForStream/{userId}/{streamId}", with both Guids
        /// in their default string form.
        /// </summary>
        public async Task<IList<PublicKey>> GetPublicKeysForStreamAsync(Guid userId, Guid streamId)
        {
            return await GetAsync<IList<PublicKey>>($"Rights/{nameof(GetPublicKeysForStreamAsync).Replace("Async", "")}", userId.ToString(), streamId.ToString());
        }

        public async Task<IList<PublicKey>> GetPublicKeysForModelAsync(Guid userId, Guid modelId)
        {
            return await GetAsync<IList<PublicKey>>($"Rights/{nameof(GetPublicKeysForModelAsync).Replace("Async", "")}", userId.ToString(), modelId.ToString());
        }

        /// <summary>
        /// The response is returned as the raw body text.
        /// </summary>
        public async Task<string> RegisterUserAsync(RegisterUserRequest request)
        {
            return await PostAsync<RegisterUserRequest, string>($"Rights/{nameof(RegisterUserAsync).Replace("Async", "")}", request);
        }

        public async Task<bool> UpdateUserLicenceAsync(UpdateUserLicenceRequest request)
        {
            return await PostAsync<UpdateUserLicenceRequest, bool>($"Rights/{nameof(UpdateUserLicenceAsync).Replace("Async", "")}", request);
        }

        /// <summary>
        /// The response body is deserialized as a Guid.
        /// </summary>
        public async Task<Guid> RegisterDeviceAsync(RegisterDeviceRequest request)
        {
            return await PostAsync<RegisterDeviceRequest, Guid>($"Rights/{nameof(RegisterDeviceAsync).Replace("Async", "")}", request);
        }

        public async Task<bool> AddStreamRoleAsync(AddStreamRoleRequest request)
        {
            return await PostAsync<AddStreamRoleRequest, bool>($"Rights/{nameof(AddStreamRoleAsync).Replace("Async", "")}", request);
        }

        public async Task<bool> AddModelRoleAsync(AddModelRoleRequest request)
        {
            return await PostAsync<AddModelRoleRequest, bool>($"Rights/{nameof(AddModelRoleAsync).Replace("Async", "")}", request);
        }

        public async Task<bool> CreateStreamAsync(CreateStreamRequest request)
        {
            return await PostAsync<CreateStreamRequest, bool>($"Rights/{nameof(CreateStreamAsync).Replace("Async", "")}", request);
        }

        public async Task<bool> CreateModelAsync(CreateModelRequest request)
        {
            return await PostAsync<CreateModelRequest, bool>($"Rights/{nameof(CreateModelAsync).Replace("Async", "")}", request);
        }

        /// <summary>
        /// This name has no Async suffix, so Replace changes nothing and the route is
        /// "Rights/IsDeviceRegistered/{userId}"; the same holds for the key container methods.
        /// </summary>
        public async Task<bool> IsDeviceRegistered(Guid userId)
        {
            return await GetAsync<bool>($"Rights/{nameof(IsDeviceRegistered).Replace("Async", "")}", userId.ToString());
        }

        public async Task<bool> SaveKeyContainer(SaveKeyContainerRequest request)
        {
            return await PostAsync<SaveKeyContainerRequest, bool>($"Rights/{nameof(SaveKeyContainer).Replace("Async", "")}", request);
        }

        /// <summary>
        /// The registration token becomes a path segment, and the raw body text is returned.
        /// </summary>
        public async Task<string> GetKeyContainer(string registrationToken)
        {
            return await GetAsync<string>($"Rights/{nameof(GetKeyContainer).Replace("Async", "")}", registrationToken);
        }

        public async Task<string> GetKeyContainerSecured(string registrationToken, string identityToken)
        {
            return await PostAsync<GetKeyContainerSecuredRequest, string>($"Rights/{nameof(GetKeyContainerSecured).Replace("Async", "")}", new GetKeyContainerSecuredRequest() { RegistrationToken = registrationToken, IdentityToken = identityToken });
        }

        public async Task<IList<Device>> GetDevicesAsync(Guid userId)
        {
            return await GetAsync<IList<Device>>($"Rights/{nameof(GetDevicesAsync).Replace("Async", "")}", userId.ToString());
        }

        /// <summary>
        /// The id is sent as a JSON string body, not in the path.
        /// </summary>
        public async Task<bool> DeleteDeviceAsync(Guid deviceId)
        {
            return await PostAsync<string, bool>($"Rights/{nameof(DeleteDeviceAsync).Replace("Async", "")}", deviceId.ToString());
        }

        public async Task<bool> DeactivateUserAsync(string registrationToken) {
            return await PostAsync<string, bool>($"Rights/{nameof(DeactivateUserAsync).Replace("Async", "")}", registrationToken);
        }

        /// <summary>
        /// Posts the identity token as a JSON string and returns the raw body text.
        /// </summary>
        public async Task<string> GetUserRegistrationTokenFromIdentityTokenAsync(string identityToken) {
            return await PostAsync<string, string>($"Rights/{nameof(GetUserRegistrationTokenFromIdentityTokenAsync).Replace("Async", "")}", identityToken);
        }

        /// <summary>
        /// Sends an anonymous object with UserId and ModelTypes as the body.
        /// </summary>
        public async Task<IList<ModelEntity>> SearchModelsAsync(Guid userId, List<string> modelTypes)
        {
            return await PostAsync<object, IList<ModelEntity>>($"Rights/{nameof(SearchModelsAsync).Replace("Async", "")}", new { UserId = userId, ModelTypes = modelTypes });
        }

        /// <summary>
        /// Does nothing while the shared token is valid, or when the repository yields no sync
        /// credentials; otherwise it logs in with the stored user id and registration token.
        /// </summary>
        public async Task TryAuthenticateAsync(IUnitOfWork unitOfWork)
        {
            if (IsAuthenticated())
            {
                return;
            }

            var syncCredentials = await unitOfWork.Repository<SyncCredentialsEntity>().GetSingleOrDefaultAsync();
            if (syncCredentials == null)
            {
                return;
            }

            await LoginAsync(syncCredentials.UserId, syncCredentials.RegistrationToken);
        }

        #endregion P U B L I C
    }
}
