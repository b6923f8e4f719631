/*
 * Turns the compressed sections read from an eHealth card into XML-bound objects. Each Decode
 * method reads big-endian 16-bit values from the start of the raw buffer to locate a gzip slice,
 * wraps that slice in a MemoryStream and hands it to the generic Decompress. That method gunzips
 * the slice as ISO-8859-15 text, rewrites namespace declarations and deserializes with
 * XmlSerializer. The non-generic Decompress returns the decompressed text without parsing it.
 * Buffers shorter than the header, or offsets past the array end, make the indexer or MemoryStream
 * throw.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using MelveMex.SmartCard.Core.Data;
using MelveMex.SmartCard.Core.Data.XmlFields;
using MelveMex.SmartCard.Core.Exceptions;

namespace MelveMex.SmartCard.Core.Helpers
{
    public class EhealthCardParser
    {
        public static PatientData DecodePatientData(byte[] rawData)
        {
            // The first two bytes give the length of the gzip data that follows them; 01 2C means
            // 300 bytes, read from rawData[2] through rawData[301].
            var length = (rawData[0] << 8) + rawData[1];
            return Decompress<PatientData>(new MemoryStream(rawData, 2, length));
        }
        public static PublicInsuranceData DecodePublicInsuranceData(byte[] rawData)
        {
            // The two header values act as the start and the inclusive end offset of the gzip
            // data; 00 08 and 01 07 give start 8 and a slice of 263 - 8 + 1 = 256 bytes.
            int length1 = (rawData[0] << 8) + rawData[1];
            int length2 = (rawData[2] << 8) + rawData[3];

            // Equal header values mean there is no section to decode, and null is returned.
            if (length2 != length1)
            {
                return Decompress<PublicInsuranceData>(new MemoryStream(rawData, length1, length2 - length1 + 1));
            }

            return null;
        }

        public static ProtectedInsuranceData DecodeProtectedInsuranceData(byte[] rawData)
        {
            // Uses the same start and end offset layout as the public insurance section.
            int length1 = (rawData[0] << 8) + rawData[1];
            int length2 = (rawData[2] << 8) + rawData[3];

            if (length2 != length1)
            {
                return Decompress<ProtectedInsuranceData>(new MemoryStream(rawData, length1, length2 - length1 + 1));
            }

            return null;
        }

        public static string Decompress(Stream dataStream)
        {
            var enc = Encoding.GetEncoding("ISO-8859-15");

            GZipStream decompressionStream = null;
            try
            {
                decompressionStream = new GZipStream(dataStream, CompressionMode.Decompress);
                // On success, the using block disposes the reader and with it the GZipStream. The
                // finally block covers failures that happen before the reader owns the stream,
                // such as its constructor throwing.
                using (var sr = new StreamReader(decompressionStream, enc))
                {
                    string x = sr.ReadToEnd();
                    decompressionStream = null; // stop disposal in case of success
                    return x;
                }
            }
            finally
            {
                decompressionStream?.Dispose();
            }
        }

        public static T Decompress<T>(Stream dataStream)
        {
            var enc = Encoding.GetEncoding("ISO-8859-15");

            GZipStream decompressionStream = null;
            try
            {
                decompressionStream = new GZipStream(dataStream, CompressionMode.Decompress);
                using (var sr = new StreamReader(decompressionStream, enc))
                {
                    // Matches any default or prefixed xmlns attribute whose URI contains
                    // ws.gematik.de/fa/vsd and keeps the prefix group. This way every schema
                    // variant carries the one fixed namespace URI before deserializing.
                    var reggie = new Regex(@"xmlns(:[^=]+)?=""[^""]+ws\.gematik\.de/fa/vsd[^""]+""");
                    var replaced = reggie.Replace(sr.ReadToEnd(),
                        @"xmlns$1=""http://ws.gematik.de/fa/vsdm/vsd/v5.2""");
                    var ser = new XmlSerializer(typeof(T));
                    // The rewritten text is encoded back with the same encoding so that the
                    // serializer reads the bytes that were decoded.
                    var ret = (T)ser.Deserialize(new MemoryStream(enc.GetBytes(replaced)));
                    decompressionStream = null; // stop disposal in case of success
                    return ret;
                }
            }
            finally
            {
                decompressionStream?.Dispose();
            }
        }
    }
}
