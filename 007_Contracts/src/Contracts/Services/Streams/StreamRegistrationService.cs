/*
 * Stream registration service that adds user registration without a licence and a lookup of the
 * user registration token, both passed on to the rights client through the base class.
 */
using System;
using System.Threading.Tasks;
using Common.Interfaces;
using Microsoft.Extensions.Logging;
using SyncServer.Contracts.Interfaces;

namespace SyncServer.Contracts.Services.Streams
{
    public class StreamRegistrationService : RegistrationServiceBase, IStreamRegistrationService
    {
        public StreamRegistrationService(ILogger<StreamRegistrationService> logger,
            IRightsRestClient rightsRestClient, ISerializationService serializationService,
            IAesEncryptionService aesEncryptionService, ISimpleEncryptionService simpleEncryptionService,
            IRsaEncryptionService rsaEncryptionService) : base(logger, rightsRestClient, serializationService,
            aesEncryptionService, simpleEncryptionService, rsaEncryptionService)
        {
        }

        public async Task<string> RegisterUserBySyncServerAsync(IUnitOfWork unitOfWork, Guid userId, string identityToken)
        {
            // Passes an empty string as the licence id to the base registration call.
            return await RegisterUserBySyncServerAsync(userId, "", identityToken);
        }

        public async Task<string> GetUserRegistrationTokenFromIdentityTokenAsync(string identityToken)
        {
            // Passes the identity token on unchanged and returns the client's result.
            return await _rightsRestClient.GetUserRegistrationTokenFromIdentityTokenAsync(identityToken);
        }
    }
}
