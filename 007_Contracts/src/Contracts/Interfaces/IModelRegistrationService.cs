/*
 * Declares registration steps against the sync server for a customer, a service and a customer
 * device, plus a user licence update.
 */
using Common.Interfaces;
using SyncServer.Contracts.Entities;
using SyncServer.Contracts.Models;
using System;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Interfaces
{
    public interface IModelRegistrationService
    {
        Task<CustomerCredentialsEntity> RegisterCustomerBySyncServerAsync(IUnitOfWork unitOfWork, Guid customerId, string licenceId);

        Task TryRegisterAndAuthenticateServiceBySyncServerAsync(IUnitOfWork unitOfWork, string licenceId);

        Task UpdateUserLicenseAsync(IUnitOfWork unitOfWork, string licenceId);

        /// <summary>
        /// Turns a QR code and PIN into RSA keys and a registration token, the same two values
        /// RegisterCustomerDeviceBySyncServerAsync takes, so this call can supply them.
        /// </summary>
        Task<(RsaKeys rsaKeys, string registrationToken)> GetRsaKeysAsync(string qrCode, string qrCodePin);

        Task<Guid> RegisterCustomerDeviceBySyncServerAsync(IUnitOfWork unitOfWork, Guid deviceId, string deviceName, string deviceType, string registrationToken, RsaKeys rsaKeys);
    }
}
