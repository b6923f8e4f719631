/*
 * Wraps the platform's random, RSA and AES primitives behind ICryptoService, with string overloads
 * that convert through UTF-8. RSA keys are passed as RsaKey pairs of modulus and exponent. The
 * private key keeps the private exponent D in its Exponent field, so private decryption is done by
 * hand with BigInteger modular exponentiation and a PKCS#1 v1.5 padding check. AES uses CBC with
 * PKCS7 padding, and decryption failures are reported as DecryptFailedException.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using MelveMex.Sync.Client.Data;
using MelveMex.Sync.Client.Exceptions;
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Services
{
    public class CryptoService : ICryptoService
    {
        public virtual byte[] GenerateRandom(uint length)
        {
            using var rngCsp = RandomNumberGenerator.Create();
            var randomBytes = new byte[length];
            rngCsp.GetBytes(randomBytes);
            return randomBytes;
        }

        public virtual void GenerateRsaKeys(int keyLength, out RsaKey privateKey, out RsaKey publicKey)
        {
            using var rsa = RSA.Create();
            rsa.KeySize = keyLength;
            // Exports the full parameter set including D, but keeps only Modulus with either D or
            // the public exponent, so the CRT values are dropped.
            var rsaParams = rsa.ExportParameters(true);

            privateKey = new RsaKey {
                Modulus = rsaParams.Modulus,
                Exponent = rsaParams.D,
            };
            publicKey = new RsaKey {
                Modulus = rsaParams.Modulus,
                Exponent = rsaParams.Exponent,
            };
        }

        public virtual byte[] RsaPublicEncrypt(byte[] data, RsaKey key)
        {
            var rsaParams = new RSAParameters {
                Modulus = key.Modulus,
                Exponent = key.Exponent,
            };
            using var rsa = RSA.Create();
            rsa.ImportParameters(rsaParams);
            // Uses PKCS#1 v1.5 padding; with a 2048-bit key the output is 256 bytes.
            return rsa.Encrypt(data, RSAEncryptionPadding.Pkcs1);
        }

        public virtual byte[] RsaPublicEncrypt(string data, RsaKey key)
        {
            return RsaPublicEncrypt(Encoding.UTF8.GetBytes(data), key);
        }

        public virtual byte[] RsaPrivateDecrypt(byte[] data, RsaKey key)
        {
            // We do the decryption manually using the `BigInteger` class.
            // (see https://en.wikipedia.org/wiki/RSA_(cryptosystem)#Decryption)
            var ciphertext = GetBigInteger(data.Reverse().ToArray());
            // RsaKey and ciphertext bytes are big-endian while the BigInteger constructor reads
            // little-endian, hence the reversal before conversion.
            var exponent = GetBigInteger(key.Exponent.Reverse().ToArray());
            var modulus = GetBigInteger(key.Modulus.Reverse().ToArray());
            var plaintextBigNum = BigInteger.ModPow(ciphertext, exponent, modulus);
            // Leading zero bytes are dropped here, so a padded block that starts 0x00 0x02 comes
            // back at least one byte shorter than the ciphertext.
            var fullPlaintext = plaintextBigNum.ToByteArray(isUnsigned: true, isBigEndian: true);

            // Make sure the resulting plaintext is as long as the ciphertext
            var fullLength = data.Length;
            // Left-pads back to the ciphertext length. For a 256-byte ciphertext with a 255-byte
            // result, the result is copied at offset 1, restoring the leading 0x00.
            var fullPlaintextCorrectLength = new byte[fullLength];
            Array.Copy(
                fullPlaintext,
                0,
                fullPlaintextCorrectLength,
                fullLength - fullPlaintext.Length,
                fullPlaintext.Length);

            // Verify we have a properly formatted plaintext
            if (fullPlaintextCorrectLength[0] != 0x00 || fullPlaintextCorrectLength[1] > 0x02)
                throw new DecryptFailedException($"RSA Decryption failed: invalid padding format.");

            // The message starts just after the first zero byte found from index 2 onward, which
            // ends the padding. For example, a zero at index 200 makes the cleartext bytes
            // 201..255, which is 55 bytes of a 256-byte block.
            var separatorIndex = Array.FindIndex(fullPlaintextCorrectLength, 2, b => b == 0x00) + 1;
            var cleartext = new byte[data.Length - separatorIndex];

            Array.Copy(
                fullPlaintextCorrectLength,
                separatorIndex,
                cleartext,
                0,
                data.Length - separatorIndex);
            return cleartext;
        }

        private static BigInteger GetBigInteger(byte[] data)
        {
            // The extra trailing zero becomes the most significant byte, so the value is never
            // negative: {0x80} alone would read as -128, but {0x80, 0x00} reads as 128.
            var newdata = new byte[data.Length + 1];
            Buffer.BlockCopy(data, 0, newdata, 0, data.Length);
            return new BigInteger(newdata);
        }

        public virtual string RsaPrivateDecryptToString(byte[] data, RsaKey key)
        {
            var decryptedData = RsaPrivateDecrypt(data, key);
            return Encoding.UTF8.GetString(decryptedData);
        }

        public virtual byte[] AesEncrypt(byte[] plaintext, byte[] key, byte[] iv)
        {
            using (var aes = Aes.Create()) {
                if (aes == null)
                    throw new DecryptFailedException($"No AES implementation could be located");

                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // Key length selects the AES variant; the 32-byte keys built during pairing select
                // AES-256, and the IV must be 16 bytes.
                aes.Key = key;
                aes.IV = iv;

                using (var  encryptor = aes.CreateEncryptor(aes.Key, aes.IV)) {
                    var memoryStream = new MemoryStream();
                    using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write)) {
                        cryptoStream.Write(plaintext, 0, plaintext.Length);
                        // FlushFinalBlock writes the PKCS7 padding, so output is always a multiple
                        // of 16 and grows by a full block when the input already is one: 20 bytes
                        // give 32, and 16 bytes also give 32.
                        cryptoStream.FlushFinalBlock();

                        return memoryStream.ToArray();
                    }
                }
            }
        }

        public virtual byte[] AesEncrypt(string plaintext, byte[] key, byte[] iv)
        {
            return AesEncrypt(Encoding.UTF8.GetBytes(plaintext), key, iv);
        }

        public virtual byte[] AesDecrypt(byte[] ciphertext, byte[] key, byte[] iv)
        {
            try {
                using (var aes = Aes.Create()) {
                    if (aes == null)
                        throw new DecryptFailedException($"No AES implementation could be located");

                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = key;
                    aes.IV = iv;

                    using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV)) {
                        var memoryStream = new MemoryStream();
                        using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write)) {
                            cryptoStream.Write(ciphertext, 0, ciphertext.Length);
                            cryptoStream.FlushFinalBlock();

                            return memoryStream.ToArray();
                        }
                    }
                }
            } catch (CryptographicException e) {
                // A wrong key or IV usually ends in a padding error here, which callers see as
                // DecryptFailedException carrying the original message.
                throw new DecryptFailedException(e.Message);
            }
        }

        public virtual string AesDecryptToString(byte[] ciphertext, byte[] key, byte[] iv)
        {
            var byteBuffer = AesDecrypt(ciphertext, key, iv);
            return Encoding.UTF8.GetString(byteBuffer);
        }
    }
}
