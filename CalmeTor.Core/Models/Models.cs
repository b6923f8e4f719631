/*
 * Plain models and settings keys of the app. The models cover locations, licence types, the PC
 * pairing and release notes. OptionIdentifier<T> pairs a key name with a typed default value, and
 * OptionIdentifiers holds one static key for each stored setting. GarleLixLicenseTypeHelper maps
 * each licence type to a lowercase text value and a German description, and maps a text value back
 * to its licence type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalmeTor.Core.Models
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    /// <summary>
    /// The kind of operation handed to the licence check; QrCode is its only member.
    /// </summary>
    public enum GarleLixOperationType
    {
        QrCode,
    }

    public enum GarleLixLicenseType
    {
        /// <summary>
        /// As the first member, Undefined is the enum's default value (0), and GetEnumValue falls
        /// back to it when no text matches.
        /// </summary>
        Undefined,
        Demo,
        Licensed,
        Subscribed,
        Team,
        Retired,
        Quit,
    }

    public class LicenseInfoRequestFields
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string LicenseCode { get; set; }
    }

    public class ReleaseNote
    {
        public ReleaseNote(string versionString, string changes)
        {
            VersionString = versionString;
            Changes = changes;
        }

        public string VersionString { get; }
        public string Changes { get; }
    }

    /// <summary>What the app keeps of its pairing with MelveMex PC: where and with which keys it transfers.</summary>
    public class PcPairing
    {
        public string CustomerId { get; set; }
        public string TransferConnectionId { get; set; }
        public MelveMex.Sync.Client.Data.RsaKey PcPublicKey { get; set; }
        public MelveMex.Sync.Client.Data.RsaKey AppPrivateKey { get; set; }
        public string PcName { get; set; }
    }

    /// <summary>The key of an option of the type <typeparamref name="T"/>.</summary>
    public sealed class OptionIdentifier<T>
    {
        /// <summary>
        /// Without a second argument the default is default(T): 0 for int, null for string and
        /// PcPairing, false for bool, DateTime.MinValue for DateTime.
        /// </summary>
        public OptionIdentifier(string name, T defaultValue = default)
        {
            Name = name;
            DefaultValue = defaultValue;
        }

        public string Name { get; }
        public T DefaultValue { get; }
    }

    public static class OptionIdentifiers
    {
        /// <summary>
        /// Each key takes its name from nameof of its own field, so renaming a field renames its
        /// key as well.
        /// </summary>
        public static readonly OptionIdentifier<GarleLixLicenseType> GarleLixLicenseStatus = new OptionIdentifier<GarleLixLicenseType>(nameof(GarleLixLicenseStatus));
        public static readonly OptionIdentifier<string> FirstName = new OptionIdentifier<string>(nameof(FirstName));
        public static readonly OptionIdentifier<string> LastName = new OptionIdentifier<string>(nameof(LastName));
        public static readonly OptionIdentifier<string> SubjectId = new OptionIdentifier<string>(nameof(SubjectId));
        public static readonly OptionIdentifier<string> EmailAddress = new OptionIdentifier<string>(nameof(EmailAddress));
        public static readonly OptionIdentifier<string> GarleLixLicenseCode = new OptionIdentifier<string>(nameof(GarleLixLicenseCode));
        /// <summary>
        /// The counter and its two dates carry no explicit default, so they read as 0 and
        /// DateTime.MinValue until values are set.
        /// </summary>
        public static readonly OptionIdentifier<int> LicenseCounter = new OptionIdentifier<int>(nameof(LicenseCounter));
        public static readonly OptionIdentifier<DateTime> LicenseCounterValidToDate = new OptionIdentifier<DateTime>(nameof(LicenseCounterValidToDate));
        public static readonly OptionIdentifier<DateTime> LicenseCounterLastUpdateDate = new OptionIdentifier<DateTime>(nameof(LicenseCounterLastUpdateDate));
        public static readonly OptionIdentifier<string> AccessToken = new OptionIdentifier<string>(nameof(AccessToken));
        public static readonly OptionIdentifier<string> IdentityToken = new OptionIdentifier<string>(nameof(IdentityToken));
        public static readonly OptionIdentifier<string> RefreshToken = new OptionIdentifier<string>(nameof(RefreshToken));
        /// <summary>
        /// With no default given, an expiration that was never stored is DateTime.MinValue, which
        /// is earlier than any real time.
        /// </summary>
        public static readonly OptionIdentifier<DateTime> AccessTokenExpiration = new OptionIdentifier<DateTime>(nameof(AccessTokenExpiration));
        public static readonly OptionIdentifier<string> UrlList = new OptionIdentifier<string>(nameof(UrlList));
        /// <summary>The radius in km within which the contacts list finds patients nearby.</summary>
        public static readonly OptionIdentifier<int> GpsRadius = new OptionIdentifier<int>(nameof(GpsRadius), 10);
        /// <summary>The pairing with MelveMex PC, kept for the transfers.</summary>
        public static readonly OptionIdentifier<PcPairing> PcPairing = new OptionIdentifier<PcPairing>(nameof(PcPairing));
        /// <summary>The number of the last transfer to the PC.</summary>
        public static readonly OptionIdentifier<int> SyncId = new OptionIdentifier<int>(nameof(SyncId));
        /// <summary>The data version of the PC's last transfer.</summary>
        public static readonly OptionIdentifier<int> PcDataVersion = new OptionIdentifier<int>(nameof(PcDataVersion));
        /// <summary>Whether an e-mail to a patient is preceded by the hint on the duty of confidentiality.</summary>
        public static readonly OptionIdentifier<bool> ShowEmailConfidentialityHint = new OptionIdentifier<bool>(nameof(ShowEmailConfidentialityHint), true);
        /// <summary>The SyncServer's address (ending in /).</summary>
        public static readonly OptionIdentifier<string> SyncServerBaseUrl = new OptionIdentifier<string>(nameof(SyncServerBaseUrl), "https://syncserver.melvemex.example/");
        /// <summary>Where error reports go, when another address than the built-in one is set.</summary>
        public static readonly OptionIdentifier<string> SentryDsn = new OptionIdentifier<string>(nameof(SentryDsn));
        /// <summary>The sign-in service (OpenID Connect) of the GarleLix full version.</summary>
        public static readonly OptionIdentifier<string> SsoAuthority = new OptionIdentifier<string>(nameof(SsoAuthority), "https://accounts.portal.example/");
        /// <summary>The licence service's address (ending in /).</summary>
        public static readonly OptionIdentifier<string> LicenseServiceBaseUri = new OptionIdentifier<string>(nameof(LicenseServiceBaseUri), "https://verification.license-service.example/api/Licence/");
    }
}

namespace CalmeTor.Core.Util
{
    using CalmeTor.Core.Models;

    public static class GarleLixLicenseTypeHelper
    {
        /// <summary>
        /// Every member of GarleLixLicenseType needs an entry here, because GetDescription indexes
        /// this table directly and GetEnumValue searches only its entries.
        /// </summary>
        private static readonly Dictionary<GarleLixLicenseType, (string Value, string Description)> Names = new Dictionary<GarleLixLicenseType, (string, string)>
        {
            { GarleLixLicenseType.Undefined, ("undefined", "Nicht angemeldet") },
            { GarleLixLicenseType.Demo, ("demo", "Demoversion") },
            { GarleLixLicenseType.Licensed, ("licensed", "Lizenziert") },
            { GarleLixLicenseType.Subscribed, ("subscribed", "Vollversion (Abonnement)") },
            { GarleLixLicenseType.Team, ("team", "Team-Lizenz") },
            { GarleLixLicenseType.Retired, ("retired", "Ruhend") },
            { GarleLixLicenseType.Quit, ("quit", "Gekündigt") },
        };

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a value missing from the table,
        /// for example an integer cast to the enum.
        /// </summary>
        public static string GetDescription(GarleLixLicenseType type) => Names[type].Description;

        /// <summary>
        /// Only the text value is compared, ignoring case, never the description. "LICENSED" gives
        /// Licensed. "gold" or null matches no entry, so FirstOrDefault returns a default
        /// KeyValuePair whose Key is Undefined.
        /// </summary>
        public static GarleLixLicenseType GetEnumValue(string value)
            => Names.FirstOrDefault(n => string.Equals(n.Value.Value, value, StringComparison.OrdinalIgnoreCase)).Key;
    }
}
