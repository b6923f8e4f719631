/*
 * Stored entity with user and device ids, an RSA key pair and a registration token.
 * RightsRestClient.TryAuthenticateAsync logs in with its UserId and RegistrationToken, which must
 * be Guid-formatted.
 */
using Common.Interfaces;
using System;

namespace SyncServer.Contracts.Entities
{
    public class SyncCredentialsEntity : IEntityBase
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public Guid DeviceId { get; set; }
        public string PublicRsaKey { get; set; }
        public string PrivateRsaKey { get; set; }
        public Guid PublicKeyId { get; set; }
        public string RegistrationToken { get; set; }
        public DateTime? LastSyncedAt { get; set; }
    }
}
