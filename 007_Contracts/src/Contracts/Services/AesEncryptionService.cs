/*
 * Encrypts text or serialized objects with AES under a freshly generated key, and decrypts them
 * again given the key and IV. Object input is first turned into JSON by the injected serialization
 * service and then handed to the private string overload. Decryption reverses this and can
 * optionally deserialize the recovered JSON into a requested type. Keys, IVs and ciphertext cross
 * the public surface only as Base64 strings, so what EncryptAes returns can be stored or sent and
 * later passed straight back to DecryptAes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using SyncServer.Contracts.Interfaces;
using SyncServer.Contracts.Models;

namespace SyncServer.Contracts.Services
{
    public class AesEncryptionService : IAesEncryptionService
    {
        private readonly ISerializationService _serializationService;

        public AesEncryptionService(ISerializationService serializationService)
        {
            _serializationService = serializationService;
        }

        /// <summary>
        /// An IV given here replaces the randomly generated one, but the key is always new, so
        /// callers must keep the returned Key in order to decrypt.
        /// </summary>
        public AesEncryptionResult EncryptAes(object data, string initializationVector = null)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var jsonString = _serializationService.SerializeChanges(data);
            return EncryptAes(jsonString, initializationVector);
        }

        public AesEncryptionResult EncryptAes(string data)
        {
            return EncryptAes(data, null);
        }

        /// <summary>
        /// Both public overloads end here, because with a string argument overload resolution
        /// prefers this (string, string) signature over (object, string). An empty string is
        /// rejected just like null.
        /// </summary>
        private static AesEncryptionResult EncryptAes(string data, string initializationVector = null)
        {
            if (data == null || data.Length <= 0)
            {
                throw new ArgumentNullException(nameof(data));
            }

            using (var aesAlg = Aes.Create())
            {
                if (initializationVector != null)
                {
                    // The decoded bytes must match the AES block size of 16 bytes, or the IV
                    // setter throws.
                    aesAlg.IV = Convert.FromBase64String(initializationVector);
                }

                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(data);
                        }

                        // The result is built only after the StreamWriter has been disposed. That
                        // disposal also closes the CryptoStream, which writes the final padded
                        // block into msEncrypt, so reading msEncrypt any earlier would miss the
                        // last block.
                        return new AesEncryptionResult
                        {
                            Key = Convert.ToBase64String(aesAlg.Key),
                            IV = Convert.ToBase64String(aesAlg.IV),
                            EncryptedData = Convert.ToBase64String(msEncrypt.ToArray())
                        };
                    }
                }
            }
        }

        public TChanges DecryptAes<TChanges>(string encryptedData, string key, string IV) where TChanges : class
        {
            var jsonString = DecryptAes(encryptedData, key, IV);
            return _serializationService.DeserializeChanges<TChanges>(jsonString);
        }

        public string DecryptAes(string encryptedData, string key, string IV)
        {
            if (string.IsNullOrEmpty(encryptedData))
            {
                throw new ArgumentNullException(nameof(encryptedData));
            }
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (string.IsNullOrEmpty(IV))
            {
                throw new ArgumentNullException(nameof(IV));
            }

            // Create an Aes object
            // with the specified key and IV.
            using (var aesAlg = Aes.Create())
            {
                // Key and IV must be the Base64 strings produced by EncryptAes; text that is not
                // valid Base64 throws a FormatException here.
                aesAlg.Key = Convert.FromBase64String(key);
                aesAlg.IV = Convert.FromBase64String(IV);

                // Create a decryptor to perform the stream transform.
                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (var msDecrypt = new MemoryStream(Convert.FromBase64String(encryptedData)))
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (var srDecrypt = new StreamReader(csDecrypt))

                    // Read the decrypted bytes from the decrypting stream
                    // and place them in a string.
                    return srDecrypt.ReadToEnd();
            }
        }
    }
}
