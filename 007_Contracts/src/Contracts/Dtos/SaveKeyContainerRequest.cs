/*
 * Body for RightsRestClient.SaveKeyContainer, pairing a registration token with an encrypted key.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class SaveKeyContainerRequest
    {
        public Guid Id { get; set; }
        public string RegistrationToken { get; set; }
        public string EncryptedKey { get; set; }
    }
}
