/*
 * RSA key pair as strings, together with the id of its public key.
 */
using System;

namespace SyncServer.Contracts.Models {
    public class RsaKeys
    {
        public Guid PublicKeyId { get; set; }
        public string PublicRsaKey { get; set; }
        public string PrivateRsaKey { get; set; }
    }
}
