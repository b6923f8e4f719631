/*
 * Parses a card's answer to reset. Byte 1 gives the count of historical bytes and which interface
 * bytes follow: TA1 sets Di, Fi and FMax by table lookup, TD1 sets the protocol type, and later
 * interface bytes are only skipped. It ends by copying the historical bytes and, when a byte
 * remains, checking that byte as an XOR checksum.
 */
using MelveMex.SmartCard.Core.Data;
using MelveMex.SmartCard.Core.Exceptions;
using System;
using System.Linq;
// ReSharper disable InconsistentNaming

namespace MelveMex.SmartCard.Core.Protocols.RawCcid
{
    public sealed class Atr
    {
        /// <summary>
        /// Each table is indexed by a four-bit nibble; reserved positions hold -1 or NaN, and these
        /// values are stored unchanged.
        /// </summary>
        private static readonly int[]   DiMap     = {-1, 1, 2, 4, 8, 16, 32, 64, 12, 20, -1, -1, -1, -1, -1, -1};
        private static readonly int[]   FiMap     = {372, 372, 558, 744, 1116, 1488, 1860, -1, -1,  512,  768, 1024, 1536, 2048, -1,   -1};
        private static readonly float[] FMaxMap   = { 4f,    5f, 6f, 8f, 12f, 16f,   20f, float.NaN, float.NaN, 5f, 7.5f, 10f, 15f, 20f, float.NaN, float.NaN };

        public Atr(byte[] data)
        {
            // Byte 0 is not read. An array shorter than the presence flags claim ends in an
            // IndexOutOfRangeException.
            var ty            = data[1];
            var lengthOfTk    = ty & 0x0f;
            var hasTA1        = (ty & 0x10) == 0x10;
            var hasTB1        = (ty & 0x20) == 0x20;
            var hasTC1        = (ty & 0x40) == 0x40;
            var hasTD1        = (ty & 0x80) == 0x80;
            var i             = 2;
            byte   td;
            if (hasTA1)
            {
                td = data[i];
                // For TA1 = 0x13, the low nibble gives Di = DiMap[3] = 4 and the high nibble gives
                // Fi = 372 and FMax = 5.
                Di = DiMap[td   & 0x0f];
                Fi = FiMap[td >> 4];
                FMax = FMaxMap[td >> 4];
                i++;
            }
            else
            {
                Di = 1;
                Fi = 372;
                FMax = 5;
            }
            if (hasTB1)
            {
                i++;
            }
            if (hasTC1)
            {
                i++;
            }
            // Without TD1, ProtocolType stays 0, and SendMessageAsync then uses plain framing.
            if (hasTD1)
            {
                td = data[i];
                hasTA1 = (td & 0x10) == 0x10;
                hasTB1 = (td & 0x20) == 0x20;
                hasTC1 = (td & 0x40) == 0x40;
                hasTD1 = (td & 0x80) == 0x80;
                ProtocolType = td & 0x0f;
                if (ProtocolType == 0x0f)
                {
                    throw new SmartCard.Core.Exceptions.InvalidDataException("Protokoll T = 15 ist in TD1 nicht erlaubt.", StatusCode.BadData, null);
                }
                i++;
                if (hasTA1)
                {
                    td = data[i];
                    if ((td & 0x0f) != ProtocolType)
                    {
                        throw new SmartCard.Core.Exceptions.InvalidDataException("Protokoll in TA2 stimmt nicht mit Protokoll in TD1 überein.", StatusCode.BadData, null);
                    }
                    i++;
                }
                if (hasTB1)
                {
                    i++;
                }
                if (hasTC1)
                {
                    i++;
                }
                // Further TD bytes are read only to step past their interface bytes; their
                // protocol values are not kept.
                while (hasTD1)
                {
                    td = data[i];
                    hasTA1 = (td & 0x10) == 0x10;
                    hasTB1 = (td & 0x20) == 0x20;
                    hasTC1 = (td & 0x40) == 0x40;
                    hasTD1 = (td & 0x80) == 0x80;
                    i++;
                    if (hasTA1)
                    {
                        i++;
                    }
                    if (hasTB1)
                    {
                        i++;
                    }
                    if (hasTC1)
                    {
                        i++;
                    }
                }
            }
            HistoricalBytes = new byte[lengthOfTk];
            Array.Copy(data, i, HistoricalBytes, 0, lengthOfTk);
            i += lengthOfTk;
            // With no byte left after the historical bytes, the checksum counts as absent and is
            // not checked.
            if (i >= data.Length)
            {
                return;
            }
            var expectedChecksum = data[i];
            // XOR of every byte from index 1 up to the one before the checksum byte.
            var checksum = data.Skip(1).Take(i - 1).Aggregate(0, (x, b) => x ^ b);
            if (checksum != expectedChecksum)
            {
                throw new SmartCard.Core.Exceptions.InvalidDataException($"Prüfsumme ist {checksum:X2} (erwartet: {expectedChecksum:X2})", StatusCode.BadData, null);
            }
        }

        public int Di { get; }
        public int Fi { get; }
        public float FMax { get; }
        public int ProtocolType { get; }

        public byte[] HistoricalBytes { get; }
    }
}
