/*
 * Creates an RSA key pair with Java's KeyPairGenerator and returns both halves as RsaKey values
 * that share one modulus byte array. The modulus has its leading zero bytes beyond the requested
 * key length removed, while both exponents are kept exactly as Java's ToByteArray returns them.
 */
using System.Linq;
using MelveMex.Sync.Client.Data;
using Java.Security;
using Android.Runtime;
using MelveMex.Sync.Client.Services;
using Java.Security.Interfaces;

namespace CalmeTor.Droid.Services
{
	internal class CryptoService: MelveMex.Sync.Client.Services.CryptoService
	{
        /// <inheritdoc />
        public override void GenerateRsaKeys(int keyLength, out RsaKey privateKey,
            out RsaKey publicKey)
        {
            var generator = KeyPairGenerator.GetInstance("RSA");
            generator.Initialize(keyLength);
            var keyPair = generator.GenerateKeyPair();
            IRSAPrivateKey iPrivateKey = keyPair.Private.JavaCast<IRSAPrivateKey>();
            IRSAPublicKey iPublicKey = keyPair.Public.JavaCast<IRSAPublicKey>();

            var modulus = iPrivateKey.Modulus.ToByteArray();
            // Java's BigInteger gives big-endian two's-complement bytes, so a modulus with its top
            // bit set gets an extra zero sign byte; a 2048-bit key gives 257 bytes, an overhead of
            // 1.
            int overheadBytes = modulus.Length - keyLength / 8;
            if (overheadBytes > 0)
            {
                // Only zero bytes within the first overheadBytes positions are removed; the first
                // nonzero byte ends the trimming.
                modulus = modulus.SkipWhile((b, i) => i < overheadBytes && b == 0).ToArray();
            }

            privateKey = new RsaKey
            {
                Modulus = modulus,
                Exponent = iPrivateKey.PrivateExponent.ToByteArray()
            };

            publicKey = new RsaKey
            {
                Modulus = modulus,
                Exponent = iPublicKey.PublicExponent.ToByteArray()
            };
        }
    }
}
