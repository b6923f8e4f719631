using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveMex.SmartCard.Core.Data;
using MelveMex.SmartCard.Core.Exceptions;

namespace MelveMex.SmartCard.Core.Helpers
{
    /// <summary>
    /// Provides methods to decode old Krankenversichertenkarten.
    /// </summary>
    public class HealthInsuranceCardParser
    {
        /// <summary>
        /// Provides the inusurance's name, e.g. "AOK PLUS" (Tag 80).
        /// </summary>
        public string InsuranceName => GetObjectAsString(0x80);

        /// <summary>
        /// Provides the inusurance's facility code as string (Tag 81).
        /// </summary>
        /// <remarks>
        /// On older cards this is an eight-digit facility code. Virtually all cards being
        /// used in Germany today have a nine-digit institution code instead.
        /// To convert the eight digit code to nine digits, use '10' + code.
        /// These nine digits are also known as "VKNR", although VKNR is the twelve digit number
        /// read out from Tag 8F.
        /// </remarks>
        public string InsuranceInstitutionCode => GetObjectAsString(0x81);

        /// <summary>
        /// Provides the twelve digit insurance number (VKNR) (Tag 8F). May return null, if this tag isn't available on the card.
        /// </summary>
        public string VknrWop => !Objects.ContainsKey(0x8F) ? null : GetObjectAsString(0x8F);

        /// <summary>
        /// Provides the insurant number as string (Tag 82).
        /// </summary>
        public string InsurantNumber => GetObjectAsString(0x82);

        /// <summary>
        /// Provides the insurant status as number (Tag 83).
        /// </summary>
        public string InsurantStatus => GetObjectAsString(0x83);

        /// <summary>
        /// Provides the insurant status addendum (Tag 90). May return null, if this tag isn't available on the card.
        /// </summary>
        public string InsurantStatusAddendum => !Objects.ContainsKey(0x90) ? null : GetObjectAsString(0x90);

        /// <summary>
        /// Provides the insurant's title (Tag 84). May return null, if this tag isn't available on the card.
        /// </summary>
        public string Title => !Objects.ContainsKey(0x84) ? null : GetObjectAsString(0x84);

        /// <summary>
        /// Provides the insurant's first name (Tag 85). May return null, if this tag isn't available on the card.
        /// </summary>
        public string FirstName => !Objects.ContainsKey(0x85) ? null : GetObjectAsString(0x85);

        /// <summary>
        /// Provides the name affix as string (Tag 86). May return null, if this tag isn't available on the card.
        /// </summary>
        public string Affix => !Objects.ContainsKey(0x86) ? null : GetObjectAsString(0x86);

        /// <summary>
        /// Provides the insurant's last name as string (Tag 87).
        /// </summary>
        public string LastName => GetObjectAsString(0x87);

        /// <summary>
        /// Provides the birthday (Tag 88).
        /// </summary>
        public DateTime BirthDate => DateTime.ParseExact(GetObjectAsString(0x88), "ddMMyyyy",
            System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Provides the insurant's street (Tag 89). May return null, if this tag isn't available on the card.
        /// </summary>
        public string Street => !Objects.ContainsKey(0x89) ? null : GetObjectAsString(0x89);

        /// <summary>
        /// Provides the insurant's country code (Tag 8A). May return null, if this tag isn't available on the card.
        /// </summary>
        public string CountryCode => !Objects.ContainsKey(0x8A) ? null : GetObjectAsString(0x8A);

        /// <summary>
        /// Provides the insurant's postal code (Tag 8B).
        /// </summary>
        public string PostalCode => GetObjectAsString(0x8B);

        /// <summary>
        /// Provides the insurant's city (Tag 8C).
        /// </summary>
        public string City => GetObjectAsString(0x8C);

        /// <summary>
        /// Provides the card's expiration date (Tag 8D). May return null, if this tag isn't available on the card.
        /// </summary>
        public DateTime? ValidUntil =>
            Objects.ContainsKey(0x8D)
                ? DateTime.ParseExact(GetObjectAsString(0x8D), "MMyy", System.Globalization.CultureInfo.InvariantCulture)
                : null;

        /// <summary>
        /// Gets a date when the card's data have been read from the server, if such an information is present on the card. Returns null otherwise. (Tag 91)
        /// </summary>
        public DateTime? ReadDate => Objects.ContainsKey(0x91)
            ? DateTime.ParseExact(GetObjectAsString(0x91), "ddMMyyyy",
                System.Globalization.CultureInfo.InvariantCulture)
            : null;

        /// <summary>
        /// Keyed by tag byte. Getters without a ContainsKey check throw KeyNotFoundException when
        /// their tag is absent. The date getters throw FormatException on text that does not fit
        /// the pattern, e.g. ValidUntil "0325" gives 1 March 2025.
        /// </summary>
        public Dictionary<byte, byte[]> Objects { get; set; }
        /// <summary>
        /// Card text is decoded as DIN 66003, not plain ASCII. This needs the provider registered
        /// at module load.
        /// </summary>
        private readonly Encoding _din66003 = Encoding.GetEncoding("x-IA5-German");

        /// <summary>
        /// Constructs a <c>HealthInsuranceCardParser</c> from the raw data received from the card. Performs a checksum check.
        /// </summary>
        /// <param name="rawData"></param>
        /// <exception cref="InvalidDataException">If the check sum check fails.</exception>
        public HealthInsuranceCardParser(byte[] rawData)
        {
            // Any constructed instance has passed the checksum check, because ParseObjects throws
            // otherwise.
            Objects = ParseObjects(rawData);
        }

        /// <summary>
        /// Reads a flat run of tag-length-value objects. A length byte up to 0x7F is the length
        /// itself. 0x81 or 0x82 means one or two big-endian length bytes follow, e.g. 82 01 05
        /// gives 261. A repeated tag overwrites the earlier value. Empty input ends in the
        /// missing-checksum exception.
        /// </summary>
        protected static Dictionary<byte, byte[]> ParseObjects(byte[] rawData)
        {
            int len = rawData.Length;
            int index = 0;
            var objects = new Dictionary<byte, byte[]>();

            byte xorAggregator = 0;

            while (index < len)
            {
                var tag = rawData[index];
                // Assumes a length byte follows every tag; a tag as the very last byte throws
                // IndexOutOfRangeException.
                var innerLength = (int)rawData[index + 1];
                int lengthOfLength = 1;

                if (innerLength > 0x7f) // this is a long form of the length - don't ask me why...
                {
                    lengthOfLength = (innerLength & 0x7f) + 1;
                    innerLength = 0;
                    for (int i = 1; i < lengthOfLength; i++)
                    {
                        innerLength *= 0x100;
                        innerLength += (rawData[index + 1 + i]);
                    }
                }

                // Skip/Take clamp at the array end, so a value running past the data comes back
                // shorter rather than throwing.
                objects[tag] = rawData.Skip(index + 1 + lengthOfLength).Take(innerLength).ToArray();

                if (tag == 0x60) // this is the application template - has to be xor of all data
                {
                    // XOR runs from the template's tag byte over the header and all content except
                    // the last byte. The check below expects that byte to be the one-byte value of
                    // tag 0x8E.
                    xorAggregator = rawData.Skip(index).Take(innerLength + lengthOfLength).Aggregate(
                        (a, b) => (byte)(a ^ b));
                    // Bytes after the template are ignored.
                    len = index + 1 + lengthOfLength + innerLength;
                    // Zeroing the length steps only past the template header, so its content is
                    // parsed as the following objects.
                    innerLength = 0;
                }

                index += 1 + lengthOfLength + innerLength;
            }

            try
            {
                // Only the first byte of tag 0x8E is compared.
                if (xorAggregator != objects[0x8e][0])
                {
                    throw new InvalidDataException(
                        $"Die ausgelesenen Kartendaten sind ungültig: Prüfsumme ist {xorAggregator:X2}; Wert auf Karte ist {objects[0x8e][0]:X2}.",
                        StatusCode.BadData);
                }
            }
            catch (KeyNotFoundException) // there is no checksum somehow
            {
                throw new InvalidDataException(
                    $"Die ausgelesenen Kartendaten sind ungültig: Kein Prüfsummenobjekt gefunden.");
            }

            return objects;
        }

        /// <summary>
        /// Decodes the current tag as ASCII.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        protected string GetObjectAsString(byte tag)
        {
            // Decodes the whole stored value; nothing is trimmed.
            return _din66003.GetString(Objects[tag], 0, Objects[tag].Length);
        }
    }
}
