/*
 * Drives a CCID reader whose subclasses supply only the byte transport through SendAsync and
 * ReceiveAsync. RequestCardAsync powers the card on, parses its answer into Atr and starts
 * ReceiveLoop in the background. From then on every outgoing message gets a sequence number and a
 * TaskCompletionSource in a 256-slot table, and ReceiveLoop completes the slot named by each
 * reply's sequence byte. SendMessageAsync picks plain framing or T=1 block chaining from the
 * protocol in the Atr. EjectCardAsync clears the connected flag, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveMex.SmartCard.Core.Commands;
using MelveMex.SmartCard.Core.Data;
using MelveMex.SmartCard.Core.Exceptions;

namespace MelveMex.SmartCard.Core.Protocols.RawCcid
{
    public abstract class AbstractCcidDevice
    {
        protected AbstractCcidDevice()
        { }

        public abstract Task ConnectAsync();

        public abstract Task DisconnectAsync();

        protected abstract Task SendAsync(byte[] data);

        protected abstract Task<byte[]> ReceiveAsync();

        public virtual async Task RequestCardAsync()
        {
            if (IsCardConnected)
            {
                return;
            }
            // Calls ReceiveAsync until it yields an empty array, which discards any input left
            // over before the loop starts.
            do
            {
                var data = await ReceiveAsync();
                if (data.Length == 0)
                {
                    break;
                }
            } while (true);
            // The flag must be set before the loop starts, because ReceiveLoop runs only while
            // IsCardConnected holds.
            IsCardConnected = true;
            _receiveLoopTask = Task.Run(ReceiveLoop);
            try
            {
                var atr = await SendT0MessageAsync(CcidMessageType.PcToReaderIccPowerOn, null);
                Atr = new Atr(atr);
            }
            catch (Exception)
            {
                // On failure the flag is reset and the loop is awaited, so the loop has stopped
                // before the exception reaches the caller. The loop only sees the flag once its
                // current ReceiveAsync returns.
                IsCardConnected = false;
                await _receiveLoopTask;
                throw;
            }
        }

        public virtual async Task EjectCardAsync()
        {
            if (IsCardConnected)
            {
                // The power-off message is a bare ten-byte header with zero length, written
                // straight through SendAsync, so no slot in the table waits for its reply.
                await SendAsync(new byte[] {(byte)CcidMessageType.PcToReaderIccPowerOff, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00});
            }
            IsCardConnected = false;
            Atr = null;
            if (_receiveLoopTask != null)
            {
                await _receiveLoopTask;
            }
        }

        public Task<byte[]> SendMessageAsync(CcidMessageType type, byte[] data = null)
        {
            // Non-transfer messages, cards without a parsed ATR and protocol T=0 all use plain
            // framing; only transfer blocks to a T=1 card go through block chaining.
            if (Atr == null || Atr.ProtocolType == 0 || type != CcidMessageType.PcToReaderXfrBlock)
            {
                return SendT0MessageAsync(type, data);
            }

            if (Atr.ProtocolType == 1)
            {
                return SendT1MessageAsync(type, data);
            }

            throw new SmartCardException($"SmartCard verlangt unbekanntes Protokoll {Atr.ProtocolType}.", StatusCode.Ok, null);
        }

        public async Task<byte[]> SendT0MessageAsync(CcidMessageType type, byte[] data = null)
        {
            if (data == null)
            {
                data = new byte[0];
            }

            // A ten-byte header comes before the payload. Byte 0 is the type, bytes 1 to 4 are the
            // payload length with the low byte first, byte 6 is the sequence number, and the other
            // header bytes stay zero. A 5-byte payload gives a 15-byte message with bytes 1 to 4
            // equal to 05 00 00 00.
            var message = new byte[data.Length + 10];
            message[0] = (byte) type;
            message[1] = (byte) (data.Length      & 0xff);
            message[2] = (byte) (data.Length >> 8 & 0xff);
            message[3] = (byte) (data.Length >> 16 & 0xff);
            message[4] = (byte) (data.Length >> 24 & 0xff);

            message[6] = _nextApduSequenceNumber;

            Array.Copy(data, 0, message, 10, data.Length);

            // wait until response for previous message with same sequence number was received
            var earlierTaskCompletionSource = _receiveTaskCompletionSources[_nextApduSequenceNumber];
            // The sequence number is a byte and wraps after 256 messages. Waiting here keeps a new
            // request from replacing a slot whose reply is still outstanding.
            if (earlierTaskCompletionSource != null)
            {
                await earlierTaskCompletionSource.Task;
            }

            var taskCompletionSource = new TaskCompletionSource<byte[]>();
            _receiveTaskCompletionSources[_nextApduSequenceNumber] = taskCompletionSource;

            _nextApduSequenceNumber++;

            await SendAsync(message);

            return await taskCompletionSource.Task;
        }

        /// <summary>
        /// Splits the payload into T=1 information blocks of at most 32 bytes, sends each as one
        /// transfer message and joins the payloads of all replies into the result. For 70 bytes the
        /// blocks carry 32, 32 and 6 bytes, and only the first two have the more-data bit.
        /// </summary>
        public async Task<byte[]> SendT1MessageAsync(CcidMessageType type, byte[] data = null)
        {
            if (data == null)
            {
                data = new byte[0];
            }

            int    offset            = 0;
            var    receivedDataBlocks = new List<byte[]>();
            int    receivedDataLength = 0;

            while (offset < data.Length)
            {
                var blockLength = Math.Min(32, data.Length - offset);
                var block = new byte[blockLength + 4];
                var last = offset + blockLength >= data.Length;

                block[0] = 0; // NAD
                block[1] = (byte) (_nextT1SequenceBit << 6);
                block[2] = (byte) blockLength;
                if (!last)
                {
                    // More Data requested
                    block[1] |= 32;
                }
                Array.Copy(data, offset, block, 3, blockLength);
                // The EDC is the XOR of every byte before it; for 00 40 02 AA BB it is 0x53.
                block[3 + blockLength] = (byte)block.Take(3 + blockLength).Aggregate(0, (x, b) => x ^ b); // EDC
                _nextT1SequenceBit = (byte)(1 ^ _nextT1SequenceBit);

                offset += blockLength;

                // send block
                while (true)
                {
                    var receivedBlock = await SendT0MessageAsync(type, block);
                    // A reply shorter than three bytes is dropped and the same block is sent
                    // again.
                    if (receivedBlock.Length >= 3)
                    {
                        var blockSize       = receivedBlock[2];
                        var receivedDataBlock = new byte[blockSize];
                        Array.Copy(receivedBlock, 3, receivedDataBlock, 0, blockSize);

                        receivedDataBlocks.Add(receivedDataBlock);
                        receivedDataLength += blockSize;

                        var pcb           = receivedBlock[1];
                        int ns;
                        // With bit 7 set the reply is an R- or S-block and its sequence bit is
                        // read from bit 4; otherwise it is an I-block and the bit comes from bit
                        // 6.
                        if ((pcb & 128) == 128)
                        {
                            ns= (pcb >> 4) & 1;
                        }
                        else
                        {
                            ns = (pcb >> 6) & 1;
                        }

                        // Masking with 160 keeps bits 7 and 5, so only an I-block with its
                        // more-data bit set asks for more.
                        var requestMore = (pcb & 160) == 32; // Daten angefordert
                        if (requestMore)
                        {
                            // The acknowledging R-block carries the opposite of the received bit
                            // in bit 4, so ns 0 gives PCB 0x90 and ns 1 gives 0x80. With length 0
                            // its EDC equals the PCB.
                            pcb = (byte)(128 | ((1 ^ ns) << 4));

                            block = new byte[4];
                            block[0] = 0x00;
                            block[1] = pcb;
                            block[2] = 0x00;
                            block[3] = (byte)block.Take(3).Aggregate(0, (x, b) => x ^ b); // EDC
                            continue;
                        }
                        break;
                    }
                }
            }
            var responseData = new byte[receivedDataLength];
            offset = 0;
            foreach (var b in receivedDataBlocks)
            {
                Array.Copy(b, 0, responseData, offset, b.Length);
                offset += b.Length;
            }
            return responseData;
        }

        /// <summary>
        /// Rebuilds CCID replies from chunks of any size. The header, the data buffer and both
        /// write offsets persist across iterations, so a reply split over several ReceiveAsync
        /// results is joined. A fourteen-byte chunk holding a header with length 4 completes a
        /// reply at once, while a six-byte chunk only partly fills the header.
        /// </summary>
        private async Task ReceiveLoop()
        {
            byte[] header = new byte[10];
            byte[] data = null;
            int headerWriteOffset = 0;
            int dataWriteOffset = 0;

            while (IsCardConnected)
            {
                int readOffset = 0;
                byte[] buffer;
                try
                {
                    buffer = await ReceiveAsync();
                }
                catch (Exception ex)
                {
                    foreach (var taskCompletionSource in _receiveTaskCompletionSources)
                    {
                        taskCompletionSource?.SetException(ex);
                    }
                    Array.Clear(_receiveTaskCompletionSources, 0, _receiveTaskCompletionSources.Length);
                    break;
                }
                while (readOffset < buffer.Length)
                {
                    if (headerWriteOffset < header.Length)
                    {
                        var toWrite = Math.Min(header.Length - headerWriteOffset, buffer.Length - readOffset);
                        Array.Copy(buffer, readOffset, header, headerWriteOffset, toWrite);
                        headerWriteOffset += toWrite;
                        readOffset        += toWrite;

                        // Unvollständiger Header, auf nächste Daten warten
                        if (headerWriteOffset < header.Length)
                        {
                            break;
                        }
                        // A nonzero status byte faults the waiter, putting header byte 8 in the
                        // message, and clears its slot, so the data completion below finds no
                        // waiter for this reply.
                        if (header[7] != 0)
                        {
                            var sequenceNumber = header[6];
                            var taskCompletionSource = _receiveTaskCompletionSources[sequenceNumber];
                            _receiveTaskCompletionSources[sequenceNumber] = null;
                            taskCompletionSource?.SetException(new TransmissionErrorException($"APDU Fehlercode {header[8]}", StatusCode.TransmissionError, null));
                        }
                        data = new byte[header[1] | header[2] << 8 | header[3] << 16 | header[4] << 24];
                    }

                    // A zero-length reply copies nothing and completes its waiter at once.
                    if (dataWriteOffset <= data.Length)
                    {
                        var toWrite = Math.Min(data.Length - dataWriteOffset, buffer.Length - readOffset);
                        Array.Copy(buffer, readOffset, data, dataWriteOffset, toWrite);
                        dataWriteOffset += toWrite;
                        readOffset      += toWrite;

                        // Unvollständiges Datenpaket
                        if (dataWriteOffset < data.Length)
                        {
                            break;
                        }
                        var sequenceNumber = header[6];
                        var taskCompletionSource = _receiveTaskCompletionSources[sequenceNumber];
                        _receiveTaskCompletionSources[sequenceNumber] = null;
                        taskCompletionSource?.SetResult(data);

                        headerWriteOffset = 0;
                        dataWriteOffset = 0;
                        data = null;
                    }
                }
            }
        }

        public bool IsCardConnected { get; private set; }
        public Atr Atr { get; private set; }

        /// <summary>
        /// One slot for each byte value, so every sequence number from 0 to 255 has its own entry.
        /// </summary>
        private readonly TaskCompletionSource<byte[]>[] _receiveTaskCompletionSources = new TaskCompletionSource<byte[]>[256];
        private Task _receiveLoopTask;

        private byte _nextApduSequenceNumber;
        private byte _nextT1SequenceBit;
    }
}
