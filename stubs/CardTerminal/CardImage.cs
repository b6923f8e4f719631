// Stand-in for a physical health card (eGK or KVK): the files such a card holds, built from input files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace CardTerminal
{
    /// <summary>
    /// The content of a card. A folder holds an eGK (PD.xml, VD.xml, optional GVD.xml and status.txt);
    /// a file holds a KVK (one field a line: hex tag, blank, text).
    /// </summary>
    public class CardImage
    {
        public const int KvkSize = 256;

        static CardImage()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public bool IsKvk { get; private set; }

        /// <summary>eGK files by short file identifier: 01 EF.PD, 02 EF.VD, 03 EF.GVD, 0C EF.StatusVD; KVK memory at 00.</summary>
        public Dictionary<byte, byte[]> Files { get; } = new Dictionary<byte, byte[]>();

        public static CardImage Load(string path)
        {
            if (File.Exists(path))
            {
                var fields = File.ReadAllLines(path)
                    .Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                    .Select(l => new KeyValuePair<byte, string>(Convert.ToByte(l.Substring(0, 2), 16), l.Length > 3 ? l.Substring(3) : ""));
                return Kvk(fields);
            }

            var status = File.ReadAllLines(Path.Combine(path, "status.txt"))
                .Where(l => l.Contains('='))
                .ToDictionary(l => l.Split('=')[0].Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());
            var gvdPath = Path.Combine(path, "GVD.xml");
            return Egk(File.ReadAllText(Path.Combine(path, "PD.xml")), File.ReadAllText(Path.Combine(path, "VD.xml")),
                File.Exists(gvdPath) ? File.ReadAllText(gvdPath) : null,
                status["TransactionsOpen"] == "1", status["LastUpdate"], status["XmlVersion"], status["VsdVersion"]);
        }

        /// <summary>Builds an eGK; versions are ten BCD digits, the update time yyyyMMddHHmmss.</summary>
        public static CardImage Egk(string patientXml, string insuranceXml, string protectedXml, bool transactionsOpen,
            string lastUpdate, string xmlVersion, string vsdVersion)
        {
            var card = new CardImage();
            var pd = Gzip(patientXml);
            card.Files[0x01] = new[] { (byte)(pd.Length >> 8), (byte)pd.Length }.Concat(pd).ToArray();

            var vd = Gzip(insuranceXml);
            var gvd = protectedXml == null ? new byte[0] : Gzip(protectedXml);
            int vdEnd = 8 + vd.Length - 1, gvdStart = protectedXml == null ? 0 : vdEnd + 1, gvdEnd = protectedXml == null ? 0 : vdEnd + gvd.Length;
            card.Files[0x02] = Words(8, vdEnd, gvdStart, gvdEnd).Concat(vd).Concat(gvd).ToArray();
            if (protectedXml != null)
            {
                card.Files[0x03] = Words(4, 4 + gvd.Length - 1).Concat(gvd).ToArray();
            }

            var status = Encoding.ASCII.GetBytes((transactionsOpen ? "1" : "0") + lastUpdate)
                .Concat(Bcd(xmlVersion)).Concat(Bcd(vsdVersion)).ToArray();
            card.Files[0x0C] = status;
            return card;
        }

        /// <summary>Builds a KVK: the 0x60 template of the fields in the given order, its checksum object 8E, then filler.</summary>
        public static CardImage Kvk(IEnumerable<KeyValuePair<byte, string>> fields)
        {
            var din66003 = Encoding.GetEncoding("x-IA5-German");
            var content = new List<byte>();
            foreach (var field in fields)
            {
                var value = din66003.GetBytes(field.Value);
                content.Add(field.Key);
                content.Add((byte)value.Length);
                content.AddRange(value);
            }

            content.AddRange(new byte[] { 0x8E, 0x01 });
            var template = new List<byte> { 0x60 };
            template.AddRange(content.Count + 1 > 0x7F ? new byte[] { 0x81, (byte)(content.Count + 1) } : new[] { (byte)(content.Count + 1) });
            template.AddRange(content);
            template.Add(template.Aggregate((a, b) => (byte)(a ^ b)));
            var memory = Enumerable.Repeat((byte)0xFF, Math.Max(KvkSize, template.Count)).ToArray();
            template.CopyTo(memory);

            var card = new CardImage { IsKvk = true };
            card.Files[0x00] = memory;
            return card;
        }

        private static byte[] Gzip(string xml)
        {
            var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            {
                var bytes = Encoding.GetEncoding("ISO-8859-15").GetBytes(xml);
                gzip.Write(bytes, 0, bytes.Length);
            }

            return output.ToArray();
        }

        private static IEnumerable<byte> Words(params int[] values)
            => values.SelectMany(v => new[] { (byte)(v >> 8), (byte)v });

        private static IEnumerable<byte> Bcd(string digits)
            => Enumerable.Range(0, 5).Select(i => (byte)((digits[2 * i] - '0') << 4 | (digits[2 * i + 1] - '0')));
    }
}
