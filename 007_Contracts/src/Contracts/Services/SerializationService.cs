/*
 * Thin wrapper over Json.NET with default settings, used for update payloads, entity logs and AES
 * plaintext. Unlike the RSA key JSON, no custom contract resolver applies here.
 */
using System;
using Newtonsoft.Json;
using SyncServer.Contracts.Interfaces;

namespace SyncServer.Contracts.Services
{
    public class SerializationService : ISerializationService
    {
        public string SerializeChanges(object changes)
        {
            return JsonConvert.SerializeObject(changes);
        }

        public TChanges DeserializeChanges<TChanges>(string serializedChanges)
            where TChanges : class
        {
            return JsonConvert.DeserializeObject<TChanges>(serializedChanges);
        }

        public object DeserializeChanges(string serializedChanges, Type type)
        {
            return JsonConvert.DeserializeObject(serializedChanges, type);
        }
    }
}
