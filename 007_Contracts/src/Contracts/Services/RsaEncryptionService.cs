/*
 * Wraps and unwraps small binary secrets with RSA and PKCS#1 v1.5 padding, and generates key pairs
 * stored as the JSON text of RSAParameters. Both directions take and return Base64, so an AES key
 * from AesEncryptionService goes into EncryptRsa and comes back out of DecryptRsa in the same
 * Base64 form.
 */
using System;
using System.Security.Cryptography;
using Newtonsoft.Json;
using SyncServer.Contracts.Interfaces;
using SyncServer.Contracts.Models;

namespace SyncServer.Contracts.Services
{
    public class RsaEncryptionService : IRsaEncryptionService
    {
        static readonly RSAEncryptionPadding _rsaEncryptionPadding = RSAEncryptionPadding.Pkcs1;

        /// <summary>
        /// Uses RSAContractResolver so that the private members of RSAParameters survive
        /// serialization.
        /// </summary>
        static readonly JsonSerializerSettings _rsaJsonSerializerSettings = new JsonSerializerSettings()
        {
            ContractResolver = new RSAContractResolver()
        };

        public string DecryptRsa(string encryptedData, string privateKey)
        {
            // The input is Base64 of raw bytes, not plain text, and the decrypted bytes are
            // returned as Base64 as well.
            byte[] dataBytes = Convert.FromBase64String(encryptedData);

            using (var rsa = RSA.Create())
            {
                var rsaParameters = DeserializeRsaParameters(privateKey);
                rsa.ImportParameters(rsaParameters);

                var decryptedDataBytes = rsa.Decrypt(dataBytes, _rsaEncryptionPadding);
                return Convert.ToBase64String(decryptedDataBytes);
            }
        }

        public string EncryptRsa(string data, string publicKey)
        {
            byte[] dataBytes = Convert.FromBase64String(data);

            using (var rsa = RSA.Create())
            {
                var rsaParameters = DeserializeRsaParameters(publicKey);
                rsa.ImportParameters(rsaParameters);

                // PKCS#1 v1.5 limits the input to the modulus length minus 11 bytes, for example
                // 245 bytes for a 2048-bit key, so a 32-byte AES key fits.
                var encryptedDataBytes = rsa.Encrypt(dataBytes, _rsaEncryptionPadding);
                return Convert.ToBase64String(encryptedDataBytes);
            }
        }

        public RsaKeys GenerateRsaKeys()
        {
            // ExportParameters(true) includes the private parts, so PrivateRsaKey holds the full
            // pair while PublicRsaKey holds only the modulus and exponent.
            using (var rsa = RSA.Create())
            {
                return new RsaKeys
                {
                    PublicKeyId = Guid.NewGuid(),
                    PrivateRsaKey = SerializeRsaParameters(rsa.ExportParameters(true)),
                    PublicRsaKey = SerializeRsaParameters(rsa.ExportParameters(false))
                };
            }
        }


        static string SerializeRsaParameters(RSAParameters rsaParameters)
        {
            return JsonConvert.SerializeObject(rsaParameters, _rsaJsonSerializerSettings);
        }

        static RSAParameters DeserializeRsaParameters(string jsonText)
        {
            return JsonConvert.DeserializeObject<RSAParameters>(jsonText, _rsaJsonSerializerSettings);
        }
    }
}
