// Stand-in for a card reader (CT-API library and USB CCID device): holds a CardImage and answers
// CT-BCS terminal commands, the card's APDUs and CCID bulk messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelveMex.SmartCard.Core.Protocols.Ctapi;

namespace CardTerminal
{
    public class CardReader : ICtapiDevice
    {
        /// <summary>ATR of the card: direct convention, T=0 only, no historical bytes.</summary>
        public static readonly byte[] Atr = { 0x3B, 0x00 };

        private static readonly byte[] EgkAid = { 0xD2, 0x76, 0x00, 0x00, 0x01, 0x02 };
        private static readonly byte[] KvkAid = { 0xD2, 0x76, 0x00, 0x00, 0x01, 0x01 };

        private readonly HashSet<ushort> _openTerminals = new HashSet<ushort>();
        private readonly List<byte> _bulkIn = new List<byte>();
        private readonly List<byte> _bulkOut = new List<byte>();
        private bool _requested;

        /// <param name="card">The inserted card, or null.</param>
        /// <param name="mobile">A mobile terminal keeps read data in a store that can be erased.</param>
        /// <param name="port">The port the CT-API finds the reader at.</param>
        public CardReader(CardImage card, bool mobile = false, ushort port = 1)
        {
            Card = card;
            Mobile = mobile;
            Port = port;
        }

        public CardImage Card { get; set; }
        public bool Mobile { get; }
        public ushort Port { get; }

        public CtapiReturnValue CtInit(ushort terminalNumber, ushort port)
        {
            if (port != Port)
            {
                return CtapiReturnValue.TransportError;
            }

            return _openTerminals.Add(terminalNumber) ? CtapiReturnValue.Ok : CtapiReturnValue.InvalidInput;
        }

        public CtapiReturnValue CtData(ushort terminalNumber, ref byte destinationAddress, ref byte sourceAddress, ushort commandLength,
            ref byte[] command, ref ushort responseLength, out byte[] response)
        {
            response = new byte[0];
            if (!_openTerminals.Contains(terminalNumber) || destinationAddress > 1)
            {
                responseLength = 0;
                return CtapiReturnValue.InvalidInput;
            }

            var apdu = command.Take(commandLength).ToArray();
            var answer = destinationAddress == 1 ? Terminal(apdu) : Transmit(apdu);
            if (answer.Length > responseLength)
            {
                responseLength = 0;
                return CtapiReturnValue.MemoryAccessError;
            }

            (destinationAddress, sourceAddress) = (sourceAddress, destinationAddress);
            response = answer;
            responseLength = (ushort)answer.Length;
            return CtapiReturnValue.Ok;
        }

        public CtapiReturnValue CtClose(ushort terminalNumber)
            => _openTerminals.Remove(terminalNumber) ? CtapiReturnValue.Ok : CtapiReturnValue.InvalidInput;

        public void Dispose()
        {
            _openTerminals.Clear();
        }

        /// <summary>CT-BCS commands to the terminal (destination 1).</summary>
        public byte[] Terminal(byte[] apdu)
        {
            if (apdu.Length < 4 || apdu[0] != 0x20)
            {
                return Sw(0x6E00);
            }

            switch (apdu[1])
            {
                case 0x11: // RESET CT
                    _requested = false;
                    return Sw(Mobile ? 0x9500 : 0x9000);
                case 0x12: // REQUEST ICC
                    if (Card == null)
                    {
                        return Sw(0x6200);
                    }
                    _requested = true;
                    return Sw(Card.IsKvk ? 0x9000 : 0x9001);
                case 0x15: // EJECT ICC
                    _requested = false;
                    return Sw(0x9000);
                default:
                    return Sw(0x6D00);
            }
        }

        /// <summary>An APDU to the card (destination 0): SELECT, READ BINARY and, on a mobile terminal, ERASE BINARY of its store.</summary>
        public byte[] Transmit(byte[] apdu)
        {
            if (Card == null || !_requested)
            {
                return Sw(0x6900);
            }
            if (apdu.Length < 4 || apdu[0] != 0x00)
            {
                return Sw(0x6E00);
            }

            switch (apdu[1])
            {
                case 0xA4: // SELECT
                    if (apdu[2] != 0x04 || apdu.Length < 5 || apdu.Length < 5 + apdu[4])
                    {
                        return Sw(0x6A00);
                    }
                    var aid = apdu.Skip(5).Take(apdu[4]).ToArray();
                    return Sw(aid.SequenceEqual(Card.IsKvk ? KvkAid : EgkAid) ? 0x9000 : 0x6A82);
                case 0xB0: // READ BINARY
                    int expected;
                    if (apdu.Length == 5)
                    {
                        expected = apdu[4] == 0 ? 256 : apdu[4];
                    }
                    else if (apdu.Length == 7 && apdu[4] == 0 && !Card.IsKvk) // a KVK knows short lengths only
                    {
                        expected = (apdu[5] << 8 | apdu[6]) == 0 ? 65536 : apdu[5] << 8 | apdu[6];
                    }
                    else
                    {
                        return Sw(0x6700);
                    }
                    var sfi = (apdu[2] & 0x80) != 0 ? (byte)(apdu[2] & 0x1F) : (byte)0;
                    var offset = (apdu[2] & 0x80) != 0 ? apdu[3] : apdu[2] << 8 | apdu[3];
                    if (!Card.Files.TryGetValue(sfi, out var file))
                    {
                        return Sw(0x6A82);
                    }
                    if (offset > file.Length)
                    {
                        return Sw(0x6B00);
                    }
                    return file.Skip(offset).Take(expected).Concat(Sw(0x9000)).ToArray();
                case 0x0E: // ERASE BINARY
                    if (!Mobile)
                    {
                        return Sw(0x6982);
                    }
                    Card = null;
                    _requested = false;
                    return Sw(0x9000);
                default:
                    return Sw(0x6D00);
            }
        }

        /// <summary>USB bulk OUT: takes CCID messages, possibly in pieces.</summary>
        public void WriteBulk(byte[] data)
        {
            lock (_bulkIn)
            {
                _bulkOut.AddRange(data);
                while (_bulkOut.Count >= 10)
                {
                    var length = _bulkOut[1] | _bulkOut[2] << 8 | _bulkOut[3] << 16 | _bulkOut[4] << 24;
                    if (_bulkOut.Count < 10 + length)
                    {
                        break;
                    }
                    var message = _bulkOut.Take(10 + length).ToArray();
                    _bulkOut.RemoveRange(0, 10 + length);
                    _bulkIn.AddRange(Ccid(message));
                }
                Monitor.PulseAll(_bulkIn);
            }
        }

        /// <summary>USB bulk IN: up to <paramref name="maxLength"/> bytes, or none after the timeout.</summary>
        public byte[] ReadBulk(int maxLength, int timeoutMilliseconds)
        {
            lock (_bulkIn)
            {
                if (_bulkIn.Count == 0)
                {
                    Monitor.Wait(_bulkIn, timeoutMilliseconds);
                }
                var chunk = _bulkIn.Take(maxLength).ToArray();
                _bulkIn.RemoveRange(0, chunk.Length);
                return chunk;
            }
        }

        private byte[] Ccid(byte[] message)
        {
            byte type = 0x80, status = 0x00, error = 0x00;
            var data = new byte[0];
            switch (message[0])
            {
                case 0x62: // PC_to_RDR_IccPowerOn
                    if (Card == null)
                    {
                        status = 0x42; // failed, no card present
                        error = 0xFE;  // ICC mute
                    }
                    else
                    {
                        // Power-on here ignores the voltage selection byte at offset 7 of the
                        // message, which a CCID reader uses to choose the card's supply voltage,
                        // and always answers with the fixed ATR.
                        _requested = true;
                        data = Atr;
                    }
                    break;
                case 0x63: // PC_to_RDR_IccPowerOff
                    type = 0x81;
                    _requested = false;
                    status = (byte)(Card == null ? 0x02 : 0x01);
                    break;
                case 0x65: // PC_to_RDR_GetSlotStatus
                    type = 0x81;
                    status = (byte)(Card == null ? 0x02 : _requested ? 0x00 : 0x01);
                    break;
                case 0x6B: // PC_to_RDR_Escape: vendor commands are taken without effect
                    type = 0x83;
                    break;
                case 0x6F: // PC_to_RDR_XfrBlock
                    if (!_requested)
                    {
                        status = (byte)(Card == null ? 0x42 : 0x41);
                        error = 0xFE;
                    }
                    else
                    {
                        // The block-waiting and level parameters in bytes 7 to 9 of the message
                        // are ignored, and everything after the 10-byte header is passed to the
                        // card as one APDU.
                        data = Transmit(message.Skip(10).ToArray());
                    }
                    break;
                default:
                    status = 0x40; // command not supported
                    break;
            }

            var answer = new byte[10 + data.Length];
            answer[0] = type;
            BitConverter.GetBytes(data.Length).CopyTo(answer, 1);
            answer[5] = message[5];
            answer[6] = message[6];
            answer[7] = status;
            answer[8] = error;
            data.CopyTo(answer, 10);
            return answer;
        }

        private static byte[] Sw(int statusWord) => new[] { (byte)(statusWord >> 8), (byte)statusWord };
    }
}
