// Stand-in for the Java side of Mono.Android: Java objects, reflection for the app's menu-key tweak,
// RSA key generation (done with .NET's RSA), big integers, UUIDs and I/O exceptions.
using System;
using System.Security.Cryptography;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
    }

    public interface IJavaObject
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) => Exception = exception;
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        public static void RaiseThrowable(Exception exception) => UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class => instance as TResult;
    }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public Class Class => new Class(GetType());
        /// <summary>
        /// Releases nothing here, while Mono.Android's Dispose frees the object's Java reference.
        /// </summary>
        public void Dispose() { }
    }

    public class Class
    {
        private readonly Type _type;

        public Class(Type type) => _type = type;

        /// <summary>
        /// Finds only non-public fields, so a public field name throws NoSuchFieldException here,
        /// while Java's getDeclaredField finds any field the class declares.
        /// </summary>
        public Reflect.Field GetDeclaredField(string name)
            => _type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic) is { } field
                ? new Reflect.Field(field) : throw new NoSuchFieldException(name);
    }

    public class Exception : System.Exception
    {
        public Exception(string message = null) : base(message) { }
    }

    public class SecurityException : Exception
    {
    }

    public class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string name) : base(name) { }
    }
}

namespace Java.Lang.Reflect
{
    public class Field
    {
        private readonly System.Reflection.FieldInfo _field;

        public Field(System.Reflection.FieldInfo field) => _field = field;

        public bool Accessible { get; set; }

        /// <summary>
        /// Writes even while Accessible is false, unlike Java, which refuses to set a private field
        /// until setAccessible(true).
        /// </summary>
        public void SetBoolean(object target, bool value) => _field.SetValue(target, value);
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message = null) : base(message) { }
    }
}

namespace Java.Util
{
    public class UUID : Java.Lang.Object
    {
        private UUID(Guid value) => Value = value;

        public Guid Value { get; }

        public static UUID FromString(string uuid) => new UUID(Guid.Parse(uuid));

        public override string ToString() => Value.ToString();
    }
}

namespace Java.Math
{
    using System.Linq;

    public class BigInteger : Java.Lang.Object
    {
        private readonly byte[] _bigEndian;

        public BigInteger(byte[] unsignedBigEndian) => _bigEndian = unsignedBigEndian;

        /// <summary>Two's complement, big-endian, with a leading zero byte when the top bit is set (as Java does).</summary>
        public byte[] ToByteArray()
            => _bigEndian.Length > 0 && _bigEndian[0] >= 0x80 ? new byte[] { 0 }.Concat(_bigEndian).ToArray() : (byte[])_bigEndian.Clone();
    }
}

namespace Java.Security
{
    public interface IKey : Android.Runtime.IJavaObject
    {
    }

    public class KeyPair : Java.Lang.Object
    {
        public KeyPair(IKey publicKey, IKey privateKey)
        {
            Public = publicKey;
            Private = privateKey;
        }

        public IKey Public { get; }
        public IKey Private { get; }
    }

    public class KeyPairGenerator : Java.Lang.Object
    {
        private int _keySize = 2048;

        private KeyPairGenerator() { }

        public static KeyPairGenerator GetInstance(string algorithm)
            => algorithm == "RSA" ? new KeyPairGenerator() : throw new NotSupportedException(algorithm);

        public void Initialize(int keySize) => _keySize = keySize;

        public KeyPair GenerateKeyPair()
        {
            using var rsa = RSA.Create(_keySize);
            var parameters = rsa.ExportParameters(true);
            return new KeyPair(new Interfaces.RsaKey(parameters, false), new Interfaces.RsaKey(parameters, true));
        }
    }
}

namespace Java.Security.Interfaces
{
    public interface IRSAPublicKey : IKey
    {
        Java.Math.BigInteger Modulus { get; }
        Java.Math.BigInteger PublicExponent { get; }
    }

    public interface IRSAPrivateKey : IKey
    {
        Java.Math.BigInteger Modulus { get; }
        Java.Math.BigInteger PrivateExponent { get; }
    }

    internal sealed class RsaKey : Java.Lang.Object, IRSAPublicKey, IRSAPrivateKey
    {
        private readonly RSAParameters _parameters;

        public RsaKey(RSAParameters parameters, bool isPrivate)
        {
            _parameters = parameters;
            IsPrivate = isPrivate;
        }

        public bool IsPrivate { get; }
        public Java.Math.BigInteger Modulus => new Java.Math.BigInteger(_parameters.Modulus);
        public Java.Math.BigInteger PublicExponent => new Java.Math.BigInteger(_parameters.Exponent);
        public Java.Math.BigInteger PrivateExponent => IsPrivate ? new Java.Math.BigInteger(_parameters.D) : throw new InvalidOperationException();
    }
}
