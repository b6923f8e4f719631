/*
 * Stores typed options in the device's preferences as JSON strings, keyed by each identifier's
 * name. Both methods share an in-memory cache of those raw strings and take the same lock around
 * it.
 */
using System;
using System.Collections.Generic;
using CalmeTor.Core.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace CalmeTor.Core.Services
{
    public interface IOptionsService
    {
        T GetOption<T>(OptionIdentifier<T> identifier, bool cached = true);
        void SetOption<T>(OptionIdentifier<T> identifier, T value);
    }

    /// <summary>The app's options, kept as JSON in the device's preferences; a cached read may skip the storage.</summary>
    public class OptionsService : IOptionsService
    {
        /// <summary>
        /// Holds the raw JSON for each option name. A null entry records that storage had no value,
        /// so later cached reads of an unset option return the default without reading preferences
        /// again.
        /// </summary>
        private readonly Dictionary<string, string> _cache = new Dictionary<string, string>();

        public T GetOption<T>(OptionIdentifier<T> identifier, bool cached = true)
        {
            string json;
            lock (_cache)
            {
                // With cached set to false, storage is always read again and the entry refreshed.
                // Otherwise storage is read only on a cache miss.
                if (!cached || !_cache.TryGetValue(identifier.Name, out json))
                {
                    _cache[identifier.Name] = json = Preferences.Get(identifier.Name, null);
                }
            }
            // Deserialization happens outside the lock, and each call builds a new object from the
            // JSON. A caller changing a returned object therefore doesn't change what later reads
            // return.
            return json == null ? identifier.DefaultValue : JsonConvert.DeserializeObject<T>(json);
        }

        public void SetOption<T>(OptionIdentifier<T> identifier, T value)
        {
            var json = JsonConvert.SerializeObject(value);
            lock (_cache)
            {
                // The cache and storage are written under the same lock that guards uncached
                // reads, so a concurrent read can't put the old value back into the cache.
                _cache[identifier.Name] = json;
                Preferences.Set(identifier.Name, json);
            }
        }
    }
}
