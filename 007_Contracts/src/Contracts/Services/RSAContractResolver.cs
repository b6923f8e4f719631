/*
 * Json.NET contract resolver that lets RSAParameters be written and read as JSON;
 * RsaEncryptionService uses it to store RSA keys as strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SyncServer.Contracts.Services
{
    public class RSAContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(
           System.Type type,
           MemberSerialization memberSerialization)
        {
            IList<JsonProperty> properties = base.CreateProperties(type, memberSerialization);

            // Only RSAParameters is changed. For it, every member the base resolver produced is
            // un-ignored so the private key parts are serialized too, while all other types keep
            // the default behaviour.
            if (type == typeof(System.Security.Cryptography.RSAParameters))
            {
                // Include all  fields.
                foreach (var property in properties)
                {
                    property.Ignored = false;
                }
            }

            return properties;
        }
    }
}
