/*
 * Registers this service and its customers with the sync server through the rights REST client and
 * the base class helpers. The service registers itself once: a stored SyncCredentialsEntity counts
 * as already registered, and otherwise a user with a fresh id and a "Branch Device" device with
 * newly generated RSA keys are registered. Customer registration first makes sure the service is
 * registered and authenticated. It then registers the customer and AES-encrypts a new RSA key
 * pair, which it uploads as a key container. The registration token and AES key go into a QR code
 * encrypted with a 4-digit PIN. GetRsaKeysAsync reverses this: it decrypts the QR code with the
 * PIN, downloads the container and decrypts the RSA keys.
 */
using Common.Interfaces;
using Microsoft.Extensions.Logging;
using SyncServer.Contracts.Dtos;
using SyncServer.Contracts.Entities;
using SyncServer.Contracts.Interfaces;
using SyncServer.Contracts.Models;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Services.Models
{
    /// <summary>
    /// All constructor arguments go straight to RegistrationServiceBase, which supplies the shared
    /// clients and the user and device registration helpers used below.
    /// </summary>
    public class ModelRegistrationService : RegistrationServiceBase, IModelRegistrationService
    {
        /// <summary>
        /// The same IV is used to encrypt the RSA keys for the key container and to decrypt them in
        /// GetRsaKeysAsync, so changing it leaves containers stored earlier undecryptable.
        /// </summary>
        private const string _registrationIv = "9IPYGMLS+4m5eYLgZ1w77Q==";
        /// <summary>
        /// Used as both the device name and the device type when the service registers its own
        /// device.
        /// </summary>
        public const string BRANCH_DEVICE = "Branch Device";

        public ModelRegistrationService(ILogger<ModelRegistrationService> logger, 
                                        IRightsRestClient rightsRestClient,
                                        ISerializationService serializationService,
                                        IAesEncryptionService aesEncryptionService,
                                        ISimpleEncryptionService simpleEncryptionService,
                                        IRsaEncryptionService rsaEncryptionService) : 
                                        base(logger, rightsRestClient, serializationService, aesEncryptionService, simpleEncryptionService, rsaEncryptionService)
        {
        }

        /// <summary>
        /// Registriert den Service am SyncServer, falls noch nicht geschehen, und meldet ihn an.
        /// </summary>
        /// <param name="unitOfWork"></param>
        /// <param name="licenceId">Die Lizenz, unter der der Service registriert wird.</param>
        public async Task TryRegisterAndAuthenticateServiceBySyncServerAsync(IUnitOfWork unitOfWork, string licenceId)
        {
            // When the service is already registered this only logs, so repeated calls only
            // re-authenticate.
            await TryRegisterBySyncServerAsync(unitOfWork, licenceId);

            await _rightsRestClient.TryAuthenticateAsync(unitOfWork);
        }

        /// <summary>
        /// Aktualisiert die Licence des eingeloggten Users.
        /// </summary>
        public async Task UpdateUserLicenseAsync(IUnitOfWork unitOfWork, string licenceId)
        {
            // Authentication runs before the credentials check, so it happens even if the method
            // then returns early.
            await _rightsRestClient.TryAuthenticateAsync(unitOfWork);

            SyncCredentialsEntity syncCredentials = await unitOfWork.Repository<SyncCredentialsEntity>().GetSingleOrDefaultAsync();
            // Without stored credentials there is no registration token to send, so nothing is
            // sent to the server.
            if (syncCredentials == null)
            {
                _logger?.LogInformation("Service ist beim SyncServer noch nicht registriert.");
                return;
            }

            // Each call creates a new request id, and the token is the one stored locally at
            // registration.
            UpdateUserLicenceRequest request = new UpdateUserLicenceRequest
            {
                Id = Guid.NewGuid(),
                RegistrationToken = syncCredentials.RegistrationToken,
                LicenceId = licenceId
            };
            await _rightsRestClient.UpdateUserLicenceAsync(request);

            _logger?.LogInformation("RegistrationToken + Licence für den Service wurde beim SyncServer aktualisiert.");
        }

        protected async Task TryRegisterBySyncServerAsync(IUnitOfWork unitOfWork, string licenceId)
        {
            SyncCredentialsEntity syncCredentialsEntity = await unitOfWork.Repository<SyncCredentialsEntity>().GetSingleOrDefaultAsync();
            // The presence of any SyncCredentialsEntity is the only test for "already registered".
            if (syncCredentialsEntity != null)
            {
                _logger?.LogInformation("Service ist beim SyncServer schon registriert.");
                return;
            }

            // Kunden registrieren für den Service.
            Guid serviceCustomerId = Guid.NewGuid();
            // The service registers as a user under a freshly generated id, not under a customer
            // id.
            string registrationToken = await RegisterUserBySyncServerAsync(serviceCustomerId, licenceId, string.Empty);

            // RSA Keys für den Service einmalig generieren.
            RsaKeys rsaKeys = _rsaEncryptionService.GenerateRsaKeys();

            // The returned device id is not used here.
            await RegisterDeviceBySyncServerAsync(unitOfWork,
                                                  Guid.NewGuid(),
                                                  BRANCH_DEVICE,
                                                  BRANCH_DEVICE,
                                                  registrationToken,
                                                  rsaKeys);

            _logger?.LogInformation("Service wurde beim SyncServer registriert.");
        }

        /// <summary>
        /// Registriert einen Kunden am SyncServer.
        /// Generiert RSA-Keys für den Kunden, legt sie verschlüsselt am SyncServer ab
        /// und erzeugt einen mit einer PIN geschützten QR-Code für die Übergabe.
        /// </summary>
        public async Task<CustomerCredentialsEntity> RegisterCustomerBySyncServerAsync(IUnitOfWork unitOfWork, Guid customerId, string licenceId)
        {
            // Service um sicher zu gehen, dass der Benutzer am SyncServer angemeldet ist.
            await TryRegisterAndAuthenticateServiceBySyncServerAsync(unitOfWork, licenceId);

            // Kunden registrieren.
            string registrationToken = await RegisterUserBySyncServerAsync(customerId, licenceId, string.Empty);

            // RSA Keys für den Kunden generieren.
            RsaKeys rsaKeys = _rsaEncryptionService.GenerateRsaKeys();

            // Für den QR Code brauchen wir einen Key: mit dem die RSA-Keys verschlüsselt werden.
            AesEncryptionResult originalEncryptionResult = _aesEncryptionService.EncryptAes(rsaKeys, _registrationIv);

            // The QR payload holds only the token and the AES key; the encrypted RSA keys stay on
            // the server. Reading them back needs the QR code, its PIN and the server container.
            CustomerRegistration customerRegistration = new CustomerRegistration
            {
                RegistrationToken = registrationToken,
                Key = originalEncryptionResult.Key
            };
            // GetRandomNumber excludes its upper bound, so the PIN is 1 to 9998, zero-padded to
            // four digits: 42 becomes "0042". "0000" and "9999" never occur.
            string qrCodePin = GetRandomNumber(1, 9999).ToString("D4");  // Pin mit 4 Stellen
            // The PIN is the key of this encryption, and GetRsaKeysAsync must be given the same
            // PIN to decrypt it.
            string qrCode = _simpleEncryptionService.Encrypt(_serializationService.SerializeChanges(customerRegistration), qrCodePin);

            // The container is stored under the customer's registration token, and GetRsaKeysAsync
            // looks it up by that token.
            await _rightsRestClient.SaveKeyContainer(new SaveKeyContainerRequest
            {
                Id = Guid.NewGuid(),
                RegistrationToken = registrationToken,
                EncryptedKey = originalEncryptionResult.EncryptedData
            });

            // The local record holds the plaintext key pair together with the QR code and its PIN.
            CustomerCredentialsEntity customerCredentials = new CustomerCredentialsEntity
            {
                Id = Guid.NewGuid(),
                UserId = customerId,
                PublicKeyId = rsaKeys.PublicKeyId,
                PublicRsaKey = rsaKeys.PublicRsaKey,
                PrivateRsaKey = rsaKeys.PrivateRsaKey,
                QrCode = qrCode,
                QrCodePin = qrCodePin
            };
            await unitOfWork.Repository<CustomerCredentialsEntity>().InsertAsync(customerCredentials);

            _logger?.LogInformation("Kunde wurde beim SyncServer registriert.");

            return customerCredentials;
        }

        /// <summary>
        /// Liest die RSA-Keys von einem QR-Code.
        /// </summary>
        public async Task<(RsaKeys rsaKeys, string registrationToken)> GetRsaKeysAsync(string qrCode, string qrCodePin)
        {
            // Reverses the PIN encryption done in RegisterCustomerBySyncServerAsync.
            string json = _simpleEncryptionService.Decrypt(qrCode, qrCodePin);
            CustomerRegistration customerRegistration = _serializationService.DeserializeChanges<CustomerRegistration>(json);

            string encryptedRsaKeys = await _rightsRestClient.GetKeyContainer(customerRegistration.RegistrationToken);
            // Needs the AES key from the QR payload and the same IV constant used at encryption.
            RsaKeys rsaKeys = _aesEncryptionService.DecryptAes<RsaKeys>(encryptedRsaKeys, customerRegistration.Key, _registrationIv);

            return (rsaKeys, customerRegistration.RegistrationToken);
        }

        /// <summary>
        /// Registriert ein Device des Kunden mit seinen RSA-Keys am SyncServer.
        /// </summary>
        public async Task<Guid> RegisterCustomerDeviceBySyncServerAsync(IUnitOfWork unitOfWork, Guid deviceId, string deviceName, string deviceType, string registrationToken, RsaKeys rsaKeys)
        {
            // Service um die RSA-Keys und sein Device zu registrieren.
            return await RegisterDeviceBySyncServerAsync(unitOfWork,
                                                         deviceId,
                                                         deviceName,
                                                         deviceType,
                                                         registrationToken,
                                                         rsaKeys);
        }

        /// <summary>
        /// Returns a value from minValue up to maxValue - 1. Equal bounds make range zero, and the
        /// modulo then throws DivideByZeroException.
        /// </summary>
        private static int GetRandomNumber(int minValue, int maxValue)
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                uint range = (uint)(maxValue - minValue);
                // Rejection sampling: limit is the largest multiple of range within the uint span.
                // For range 9998, uint.MaxValue % 9998 is 6459, so limit is 4294960836. Rejecting
                // values at or above it keeps every residue equally likely.
                uint limit = uint.MaxValue - (uint.MaxValue % range);
                byte[] buffer = new byte[4];
                uint value;
                do
                {
                    rng.GetBytes(buffer);
                    value = BitConverter.ToUInt32(buffer, 0);
                }
                while (value >= limit);

                // A value of 4294960835 gives 1 + 4294960835 % 9998 = 1 + 9997 = 9998, the largest
                // possible result.
                return (int)(minValue + value % range);
            }
        }
    }
}
