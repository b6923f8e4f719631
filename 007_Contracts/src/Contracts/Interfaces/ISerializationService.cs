/*
 * Declares conversion of change objects to and from strings, with a generic typed overload and a
 * runtime Type overload for deserialising.
 */
using System;

namespace SyncServer.Contracts.Interfaces
{
    public interface ISerializationService
    {
        string SerializeChanges(object changes);

        TChanges DeserializeChanges<TChanges>(string serializedChanges) where TChanges : class;

        object DeserializeChanges(string serializedChanges, Type type);
    }
}
