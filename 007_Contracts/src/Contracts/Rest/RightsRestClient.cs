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

        public async Task<IList<PublicKey>> GetPublicKeysForStreamAsync(Guid userId, Guid streamId)
        {
            var responseBody = await GetAsync<IList<PublicKey>>($"Rights/{nameof(GetPublicKeysForStreamAsync).Replace("Async", "")}", userId.ToString(), streamId.ToString());
            return responseBody;
        }

        public async Task<IList<PublicKey>> GetPublicKeysForModelAsync(Guid userId, Guid modelId)
        {
            var responseBody = await GetAsync<IList<PublicKey>>($"Rights/{nameof(GetPublicKeysForModelAsync).Replace("Async", "")}", userId.ToString(), modelId.ToString());
            return responseBody;
        }

        public async Task<string> RegisterUserAsync(RegisterUserRequest request)
        {
            var responseBody = await PostAsync<RegisterUserRequest, string>($"Rights/{nameof(RegisterUserAsync).Replace("Async", "")}", request);
            return responseBody;
        }

        public async Task<bool> UpdateUserLicenceAsync(UpdateUserLicenceRequest request)
        {
            var responseBody = await PostAsync<UpdateUserLicenceRequest, bool>($"Rights/{nameof(UpdateUserLicenceAsync).Replace("Async", "")}", request);
            return responseBody;
        }

        public async Task<Guid> RegisterDeviceAsync(RegisterDeviceRequest request)
        {
            var responseBody = await PostAsync<RegisterDeviceRequest, Guid>($"Rights/{nameof(RegisterDeviceAsync).Replace("Async", "")}", request);
            return responseBody;
        }

        public async Task<bool> AddStreamRoleAsync(AddStreamRoleRequest request)
        {
            var responseBody = await PostAsync<AddStreamRoleRequest, bool>($"Rights/{nameof(AddStreamRoleAsync).Replace("Async", "")}", request);
            return responseBody;
        }

        public async Task<bool> AddModelRoleAsync(AddModelRoleRequest request)
        {
            var responseBody = await PostAsync<AddModelRoleRequest, bool>($"Rights/{nameof(AddModelRoleAsync).Replace("Async", "")}", request);
            return responseBody;
        }

        public async Task<bool> CreateStreamAsync(CreateStreamRequest request)
        {
            var responseBody = await PostAsync<CreateStreamRequest, bool>($"Rights/{nameof(CreateStreamAsync).Replace("Async", "")}", request);
            return responseBody;
        }

        public async Task<bool> CreateModelAsync(CreateModelRequest request)
        {
            var responseBody = await PostAsync<CreateModelRequest, bool>($"Rights/{nameof(CreateModelAsync).Replace("Async", "")}", request);
            return responseBody;
        }

        public async Task<bool> IsDeviceRegistered(Guid userId)
        {
            var responseBody = await GetAsync<bool>($"Rights/{nameof(IsDeviceRegistered).Replace("Async", "")}", userId.ToString());
            return responseBody;
        }

        public async Task<bool> SaveKeyContainer(SaveKeyContainerRequest request)
        {
            var responseBody = await PostAsync<SaveKeyContainerRequest, bool>($"Rights/{nameof(SaveKeyContainer).Replace("Async", "")}", request);
            return responseBody;
        }

        public async Task<string> GetKeyContainer(string registrationToken)
        {
            var responseBody = await GetAsync<string>($"Rights/{nameof(GetKeyContainer).Replace("Async", "")}", registrationToken);
            return responseBody;
        }

        public async Task<string> GetKeyContainerSecured(string registrationToken, string identityToken)
        {
            var responseBody = await PostAsync<GetKeyContainerSecuredRequest, string>($"Rights/{nameof(GetKeyContainerSecured).Replace("Async", "")}", new GetKeyContainerSecuredRequest() { RegistrationToken = registrationToken, IdentityToken = identityToken });
            return responseBody;
        }

        public async Task<IList<Device>> GetDevicesAsync(Guid userId)
        {
            var responseBody = await GetAsync<IList<Device>>($"Rights/{nameof(GetDevicesAsync).Replace("Async", "")}", userId.ToString());
            return responseBody;
        }

        public async Task<bool> DeleteDeviceAsync(Guid deviceId)
        {
            var responseBody = await PostAsync<string, bool>($"Rights/{nameof(DeleteDeviceAsync).Replace("Async", "")}", deviceId.ToString());
            return responseBody;
        }

        public async Task<bool> DeactivateUserAsync(string registrationToken) {
            var responseBody = await PostAsync<string, bool>($"Rights/{nameof(DeactivateUserAsync).Replace("Async", "")}", registrationToken);
            return responseBody;
        }

        public async Task<string> GetUserRegistrationTokenFromIdentityTokenAsync(string identityToken) {
            var responseBody = await PostAsync<string, string>($"Rights/{nameof(GetUserRegistrationTokenFromIdentityTokenAsync).Replace("Async", "")}", identityToken);
            return responseBody;
        }

        public async Task<IList<ModelEntity>> SearchModelsAsync(Guid userId, List<string> modelTypes)
        {
            var responseBody = await PostAsync<object, IList<ModelEntity>>($"Rights/{nameof(SearchModelsAsync).Replace("Async", "")}", new { UserId = userId, ModelTypes = modelTypes });
            return responseBody;
        }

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
