/*
 * User id with a registration token and an encrypted key, all held as plain properties.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class KeyContainer
    {
        public Guid UserId { get; set; }
        public string RegistrationToken { get; set; }
        public string EncryptedKey { get; set; }
    }
}
