using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveMex.SmartCard.Core.Data;
using MelveMex.SmartCard.Core.Exceptions;

namespace MelveMex.SmartCard.Core.Helpers
{
    /// <summary>
    /// Provides methods to decode the InsurantDataStatus (ServiceType/Dienstkennung 419).
    /// </summary>
    public class InsurantStatusParser
    {
        /// <summary>
        /// Indicates if the terminal's transactions are currently open.
        /// </summary>
        public bool TransactionsOpen
        {
            get
            {
                // The first byte of object 0xA0 is ASCII '0' or '1'. Any other value is rejected
                // as bad card data rather than read as false.
                switch (Objects[0xA0][0])
                {
                    case 0x30:
                        return false;
                    case 0x31:
                        return true;
                    default:
                        throw new InvalidDataException(
                            $"Die ausgelesenen Kartendaten sind ungültig: Transaktionsstatus ist {Objects[0xA0][0]}; sollte 0 oder 1 sein.",
                            StatusCode.BadData);
                }
            }
        }

        /// <summary>
        /// Gets the time and date when the card was last updated.
        /// </summary>
        public DateTime LastUpdateTime
        {
            get
            {
                // Bytes 1 to 14 of object 0xA0 hold the update time as 14 ASCII digits in
                // yyyyMMddHHmmss.
                var timeData = Objects[0xA0].Skip(1).Take(14).ToArray();
                var time = _latin9.GetString(timeData, 0, timeData.Length);
                try
                {
                    return DateTime.ParseExact(time, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (FormatException e)
                {
                    throw new InvalidDataException($"Die ausgelesenen Kartendaten sind ungültig: Aktualisierungsdatum ist {time}; sollte im Datumsformat yyyyMMddHHmmss sein.", e);
                }
            }
        }

        /// <summary>
        /// Gets the XML version as YYMMSS. May be zero to indicate unknown version.
        /// </summary>
        public int XmlVersion
        {
            get
            {
                int res = 0;
                // Bytes 15 to 19 are packed BCD with two decimal digits per byte, and each byte
                // moves the result two places left. For example, 01 02 03 04 05 gives 102030405. A
                // shorter object yields fewer digits, and an empty one yields zero.
                foreach (var sec in Objects[0xA0].Skip(15).Take(5))
                {
                    res *= 100;
                    res += 10 * (sec >> 4);
                    res += (sec & 0x0f);
                }

                return res;
            }
        }
        /// <summary>
        /// Gets the VSD version as YYMMSS. May be zero to indicate unknown version.
        /// </summary>
        public int VsdVersion
        {
            get
            {
                int res = 0;
                // Same BCD decoding as XmlVersion, over bytes 20 to 24.
                foreach (var sec in Objects[0xA0].Skip(20).Take(5))
            {
                    res *= 100;
                    res += 10 * (sec >> 4);
                    res += (sec & 0x0f);
                }

                return res;
            }
        }

        /// <summary>
        /// Gets the current terminal date.
        /// </summary>
        public DateTime ReadDate
        {
            get
            {
                // Object 0x91 is the terminal date as ddMMyyyy text. If it does not parse, the
                // current local time is returned instead of throwing.
                var dateStr = _latin9.GetString(Objects[0x91], 0, Objects[0x91].Length);
                if (!DateTime.TryParseExact(dateStr, "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeLocal, out var date))
                {
                    date = DateTime.Now;
                }

                return date;
            }
        }
        /// <summary>
        /// Gets the terminal's product ID
        /// </summary>
        public string TerminalProductId => _latin9.GetString(Objects[0x92], 0, Objects[0x92].Length);

        /// <summary>
        /// Provides all data objects decoded from the response.
        /// </summary>
        public Dictionary<byte, byte[]> Objects { get; set; }
        /// <summary>
        /// Depending on the runtime, this encoding name may only resolve once a code-pages encoding
        /// provider is registered.
        /// </summary>
        private readonly Encoding _latin9 = Encoding.GetEncoding("ISO-8859-15");

        /// <summary>
        /// Constructs an <c>InsurantStatusParser</c> from the raw data received from the card. Performs a checksum check.
        /// </summary>
        /// <param name="rawData"></param>
        /// <exception cref="InvalidDataException">If the check sum check fails.</exception>
        public InsurantStatusParser(byte[] rawData)
        {
            // Data that does not start with tag 0xA0 is wrapped into the full layout, so the same
            // parsing and checksum apply.
            if (rawData[0] != 0xA0)
            {
                // we need to fix this
                rawData = FixDataForOrga6041(rawData);
            }

            Objects = ParseObjects(rawData);

            // terminal info is mandatory, so they are in Objects.
            var cs = 0x91 ^ Objects[0x91].Length ^ Objects[0x91].Aggregate(0, (a, b) => (byte)(a ^ b)) ^ 0x92 ^
                     Objects[0x92].Length ^ Objects[0x92].Aggregate(0, (a, b) => (byte)(a ^ b)) ^ 0x93 ^ 0x01;
            // cs XORs the tags, lengths and value bytes of 0x91 and 0x92 with tag 0x93 and its
            // length 1. It must equal the single value byte of 0x93. Only a missing 0x93 is caught
            // here; a missing 0x91 or 0x92 has already thrown KeyNotFoundException above.
            try
            {
                if (cs != Objects[0x93][0])
                {
                    throw new InvalidDataException(
                        $"Die ausgelesenen Kartendaten sind ungültig: Prüfsumme ist {cs:X2}; Wert auf Karte ist {Objects[0x93][0]:X2}.",
                        StatusCode.BadData);
                }
            }
            catch (KeyNotFoundException) // there is no checksum somehow
            {
                throw new InvalidDataException("Die ausgelesenen Kartendaten sind ungültig: Kein Prüfsummenobjekt gefunden.",
                    StatusCode.BadData);
            }
        }

        /// <summary>
        /// Reads a flat list of tag, one-byte length (0 to 255) and value. A repeated tag keeps its
        /// last value. A value cut short by the end of the data is shortened silently.
        /// </summary>
        protected static Dictionary<byte, byte[]> ParseObjects(byte[] rawData)
        {
            int len = rawData.Length;
            int index = 0;
            var objects = new Dictionary<byte, byte[]>();

            while (index < len)
            {
                var tag = rawData[index];
                var innerLength = rawData[index + 1];
                objects[tag] = rawData.Skip(index + 2).Take(innerLength).ToArray();

                index += (2 + innerLength);
            }

            return objects;
        }

        /// <summary>
        /// Layout: A0 len raw, then 91 08 date, 92 00, 93 01 checksum, giving len + 17 bytes. The
        /// constant 0x99 is 91^08^92^00^93^01 precomputed, so only the date bytes remain to XOR.
        /// </summary>
        protected static byte[] FixDataForOrga6041(byte[] rawData)
        {
            // The wrapped length must fit in the single length byte.
            var len = (byte)rawData.Length;
            var data = new byte[len + 17];
            // Tag length value 145 is additional data object "terminal date" specific tag for the ORGA 6041 with length 8 bytes (ddMMyyyy)
            var termTime = DateTime.Today.ToString("ddMMyyyy").ToCharArray().Select(c => (byte)c).ToArray();

            data[0] = 0xa0;
            data[1] = len;
            data[len + 2] = 0x91;
            data[len + 3] = 8;
            data[len + 12] = 0x92;
            data[len + 13] = 0;
            data[len + 14] = 0x93;
            data[len + 15] = 1;
            data[len + 16] = (byte)(0x99 ^ termTime.Aggregate(0, (a, b) => (byte)(a ^ b)));
            Array.Copy(rawData, 0, data, 2, len);
            Array.Copy(termTime, 0, data, len + 4, 8);
            return data;

        }
    }
}
