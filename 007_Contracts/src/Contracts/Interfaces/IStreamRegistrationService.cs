/*
 * Declares sync-server registration of users and devices, a check whether the device is
 * registered, and lookup of a user registration token from an identity token.
 */
using Common.Interfaces;
using SyncServer.Contracts.Entities;
using SyncServer.Contracts.Models;
using System;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Interfaces
{
    public interface IStreamRegistrationService
    {
        Task<bool> IsDeviceRegisteredBySyncServer(IUnitOfWork unitOfWork);

        Task<string> RegisterUserBySyncServerAsync(IUnitOfWork unitOfWork, Guid userId, string identityToken);

        /// <summary>
        /// Takes the same device, registration token and RsaKeys parameters as the customer device
        /// registration in IModelRegistrationService, and returns a Guid.
        /// </summary>
        Task<Guid> RegisterDeviceBySyncServerAsync(IUnitOfWork unitOfWork, Guid deviceId, string deviceName, string deviceType, string registrationToken, RsaKeys rsaKeys);

        Task<string> GetUserRegistrationTokenFromIdentityTokenAsync(string identityToken);
    }
}
