/*
 * Card terminal over a paired Bluetooth device using the CTorgaos library. GetFirstAvailable picks
 * the device. ConnectAsync opens an RFCOMM socket and initialises the library on it, and it must
 * run before any command because _ctOrgaOs is only set there. Every command goes through
 * RunCommandAsync, which addresses either the terminal or the card and copies back the response.
 * The public command methods then replace LastResponse with the status code and check it via
 * HandleStatus. ResetAsync also sets the mobile flag that CanSelectArbitraryCard reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using MvvmCross.Base;
using MelveMex.SmartCard.Core;
using MelveMex.SmartCard.Core.Commands;
using MelveMex.SmartCard.Core.Data;
using MelveMex.SmartCard.Core.Exceptions;
using DE.Ingenico_hc.Ctorgaoslib;
// ReSharper disable InconsistentNaming

namespace CalmeTor.Droid.SmartCard
{
    public class CtOrgaOsCardTerminal : AbstractCardTerminal
    {
        private readonly BluetoothDevice _device;
        private BluetoothSocket _socket;
        private CTorgaos _ctOrgaOs;
        /// <summary>
        /// Set only by ResetAsync; false until the first reset.
        /// </summary>
        private bool _isMobile;

        private CtOrgaOsCardTerminal(BluetoothDevice device, IDictionary<string, object> options) : base(options)
        {
            _device = device;
        }

        public static CtOrgaOsCardTerminal GetFirstAvailable(IDictionary<string, object> options)
        {
            // Yields null when there is no default adapter or no bonded devices; only already
            // paired devices whose name contains the text (case-sensitive) qualify.
            var device = BluetoothAdapter.DefaultAdapter
                ?.BondedDevices
                ?.FirstOrDefault(d => d.Name?.Contains("ORGA 930 care") ?? false);

            if (device is null)
                return null;

            return new CtOrgaOsCardTerminal(device, options);
        }

        public override bool CanSelectArbitraryCard()
        {
            return IsMobile();
        }

        public override async Task EraseBinaryAsync()
        {
            var result = await RunCommandAsync(new EraseBinaryCommand());
            // Overwrites the raw bytes RunCommandAsync stored, so afterwards LastResponse holds
            // the 4-byte status code in machine byte order.
            LastResponse = BitConverter.GetBytes((int)result.StatusCode);

            HandleStatus(result.StatusCode);
        }

        public override async Task<CardType> RequestCardAsync()
        {
            var result = await RunCommandAsync(new RequestIccCommand());
            LastResponse = BitConverter.GetBytes((int)result.StatusCode);

            HandleStatus(result.StatusCode);

            // Checked after HandleStatus: a first content byte of 0 means Kvk, 1 means Egk, any
            // other value throws.
            return result.Content[0] switch
            {
                0 => CardType.Kvk,
                1 => CardType.Egk,
                _ => throw new SmartCardException($"Unbekannter Kartentyp: {result.Content[0]}")
            };
        }

        public override async Task ResetAsync()
        {
            var result = await RunCommandAsync(new ResetTerminalCommand());

            // A first raw status byte of 149 marks the terminal as mobile; any other value clears
            // the flag.
            _isMobile = result.RawStatusCode[0] == 149;
            LastResponse = BitConverter.GetBytes((int)result.StatusCode);

            HandleStatus(result.StatusCode);
        }

        protected override async Task<Response> RunCommandAsync(SmartcardCommand command)
        {
            // Commands for the terminal go to its DsaCardterminal address, all others to DsaIcc1;
            // the host address is always the source.
            var destinationAddress = new[] { command.Destination == Destination.Terminal ? _ctOrgaOs.DsaCardterminal : _ctOrgaOs.DsaIcc1 };
            var sourceAddress = new[] { _ctOrgaOs.SdaHost };
            var response = new byte[4096];
            // One-element array passes the buffer capacity (4096) into the library call; element 0
            // is read back afterwards as the number of bytes written.
            var responseLengthPointer = new[] { response.Length };

            // The blocking library call runs on a pool thread so the caller isn't held up.
            var returnCode = await Task.Run(() =>
                _ctOrgaOs.CTDEORGT1_data(destinationAddress, sourceAddress, command.Sequence.Length,
                    command.Sequence, responseLengthPointer, response));

            var responseLength = responseLengthPointer[0];
            var rawResponseBytes = new byte[responseLength];
            // Keeps only the bytes actually written, e.g. a length of 2 yields response[0..1].
            for (var i = 0; i < responseLength; i++)
            {
                rawResponseBytes[i] = response[i];
            }

            // The command may transform the raw answer; the transformed bytes are what is stored
            // and returned.
            rawResponseBytes = command.VirtualOutput(rawResponseBytes);

            LastResponse = rawResponseBytes;

            // The library's return code becomes the status, and the command's expected answers go
            // into the Response for evaluation.
            return new Response((StatusCode)returnCode, rawResponseBytes, command.ExpectedAnswers);
        }

        public override bool IsMobile()
        {
            return _isMobile;
        }

        public override async Task ConnectAsync()
        {
            try
            {
                // Standard Bluetooth Serial Port Profile UUID for a serial RFCOMM link.
                _socket = _device.CreateRfcommSocketToServiceRecord(Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB"));

                if (_socket is null)
                {
                    throw new TerminalErrorException();
                }

                await _socket.ConnectAsync();
            }
            catch (Java.IO.IOException)
            {
                // Only Java IO failures are caught; the half-open socket is closed and the error
                // reported as TerminalErrorException, while other exceptions propagate.
                _socket?.Close();
                throw new TerminalErrorException();
            }

            _ctOrgaOs = new CTorgaos(_socket);

            // Initialisation also runs off the caller's thread, and its return code is checked
            // like any command status.
            var result = (StatusCode)await Task.Run(() => _ctOrgaOs.CTDEORGT1_init());

            HandleStatus(result);
        }

        public override Task DisconnectAsync(bool ignoreError = false)
        {
            // Nothing to do when never connected or already disconnected, so repeated calls are
            // harmless.
            if (_ctOrgaOs is null)
            {
                return Task.CompletedTask;
            }

            // The library is closed before the socket it runs on.
            _ctOrgaOs.CTDEORGT1_close();
            _ctOrgaOs.DisposeIfDisposable();
            _ctOrgaOs = null;

            _socket.Close();
            _socket.DisposeIfDisposable();
            _socket = null;

            return Task.CompletedTask;
        }

        public override async Task EjectCardAsync()
        {
            var result = await RunCommandAsync(new EjectIccCommand());
            LastResponse = BitConverter.GetBytes((int)result.StatusCode);

            HandleStatus(result.StatusCode);
        }
    }
}
