/*
 * Drives a CT-API card terminal through an ICtapiDevice. ConnectAsync probes the driver's USB
 * ports and then its COM ports with CtInit under a randomly chosen terminal number, and keeps the
 * first port that succeeds in Port. RunCommandAsync connects lazily when Port is unset, sends the
 * command bytes through CtData and wraps the returned status and reply in a Response. Eject,
 * erase, reset and request each run one command, store the status as four bytes in LastResponse
 * and pass it to HandleStatus. Dispose closes an open connection, and these methods complete
 * synchronously apart from awaiting RunCommandAsync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MelveMex.SmartCard.Core.Commands;
using MelveMex.SmartCard.Core.Data;
using MelveMex.SmartCard.Core.Exceptions;

namespace MelveMex.SmartCard.Core.Protocols.Ctapi
{
    public class CtapiCardTerminal : AbstractCardTerminal, IDisposable
    {
        protected ushort TerminalNumber { get; set; }
        protected ushort? Port { get; set; }
        protected ICtapiDevice CtapiDevice { get; }
        protected CtapiTerminalDriver Driver { get; }
        public CtapiTerminalType TerminalType => Driver.TerminalType;

        public CtapiCardTerminal(CtapiTerminalDriver driver, ICtapiDevice device, IDictionary<string, object> options) : base(options)
        {
            Driver = driver;
            CtapiDevice = device;
            Port = null;
            // The upper bound of Next is exclusive, so the handle lies in 0 to 65534. CtInit,
            // CtData and CtClose all use this same number, so it must not change while connected.
            TerminalNumber = (ushort) Random.Next(0, ushort.MaxValue);
        }

        public override bool CanSelectArbitraryCard()
            => CanSelectArbitraryCard(Driver.TerminalType);

        /// <summary>
        /// SCM and Unknown terminals return false, and every other type returns true.
        /// </summary>
        public static bool CanSelectArbitraryCard(CtapiTerminalType type)
            => !(type == CtapiTerminalType.Scm || type == CtapiTerminalType.Unknown);

        public override bool IsMobile()
            => IsMobile(Driver.TerminalType);

        /// <summary>
        /// Orga6041 and Unknown count as stationary, and all other types as mobile.
        /// </summary>
        public static bool IsMobile(CtapiTerminalType type)
            => !(type == CtapiTerminalType.Orga6041 || type == CtapiTerminalType.Unknown);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Port.HasValue)
                {
                    try
                    {
                        // DisconnectAsync is not an async method, so its TerminalErrorException is
                        // thrown right here, where the catch below can log it instead of letting
                        // it escape Dispose.
                        DisconnectAsync(false);
                    }
                    catch (TerminalErrorException ex)
                    {
                        // RawStatus holds the four bytes written by DisconnectAsync; a return
                        // value of -8 prints as "F8 FF FF FF".
                        var statusStr = string.Join(" ", ex.RawStatus.Select(x => x.ToString("X2")));
                        Debug.WriteLine($"Exception {ex} at Disposing CtapiCardTerminal. Native status: {statusStr}.");
                    }
                }
            }
        }

        public override Task ConnectAsync()
        {
            LastResponse = new byte[0];
            // Where is lazy and the loop breaks at the first item. So CtInit is tried port by port
            // only until one succeeds, and later ports are never initialised.
            var usbPorts = Driver.UsbPorts.Where(w => CtapiDevice.CtInit(TerminalNumber, w) == CtapiReturnValue.Ok);

            foreach (var item in usbPorts)
            {
                Port = item;
                break;
            }

            // COM ports are probed only when no USB port could be opened.
            if (!Port.HasValue)
            {
                var comPorts = Driver.ComPorts.Where(w => CtapiDevice.CtInit(TerminalNumber, w) == CtapiReturnValue.Ok);

                foreach (var item in comPorts)
                {
                    Port = item;
                    break;
                }
            }

            // Reached when both lists are empty or every CtInit failed.
            if (!Port.HasValue)
            {
                throw new TerminalNotFoundException("Das Terminal konnte nicht gefunden werden.");
            }
            return Task.CompletedTask;
        }

        public override Task DisconnectAsync(bool ignoreError = false)
        {
            LastResponse = new byte[0];
            if (!Port.HasValue)
            {
                return Task.CompletedTask;
            }

            var returnValue = CtapiDevice.CtClose(TerminalNumber);
            // Port is cleared before the error check, so a failed close still leaves the terminal
            // disconnected and the next command reconnects. With ignoreError set, LastResponse
            // stays empty.
            Port = null;
            if (!ignoreError && returnValue != CtapiReturnValue.Ok)
            {
                LastResponse = BitConverter.GetBytes((int)returnValue);
                throw new TerminalErrorException((StatusCode)returnValue, LastResponse);
            }

            return Task.CompletedTask;
        }

        public override async Task EjectCardAsync()
        {
            var response = await RunCommandAsync(new EjectIccCommand());
            LastResponse = BitConverter.GetBytes((int)response.StatusCode);
            HandleStatus(response.StatusCode);
        }

        public override async Task EraseBinaryAsync()
        {
            var response = await RunCommandAsync(new EraseBinaryCommand());
            // A non-mobile terminal (Orga6041 or Unknown) reporting that a physical card can't be
            // deleted is treated as success; mobile terminals still pass the status on.
            if (response.StatusCode == StatusCode.CantDeleteAPhysicalCard && !this.IsMobile())
            {
                response.StatusCode = StatusCode.Ok;
            }
            LastResponse = BitConverter.GetBytes((int)response.StatusCode);
            HandleStatus(response.StatusCode);
        }

        public override async Task ResetAsync()
        {
            var response = await RunCommandAsync(new ResetTerminalCommand());
            LastResponse = BitConverter.GetBytes((int)response.StatusCode);
            HandleStatus(response.StatusCode);
        }

        public override async Task<CardType> RequestCardAsync()
        {
            var response = await RunCommandAsync(new RequestIccCommand());
            LastResponse = BitConverter.GetBytes((int)response.StatusCode);
            HandleStatus(response.StatusCode);
            // The first content byte is read only after HandleStatus has seen the status: 0 gives
            // Kvk, 1 gives Egk, and any other value raises BadData.
            switch (response.Content[0])
            {
                case 0:
                    return CardType.Kvk;
                case 1:
                    return CardType.Egk;
                default:
                    throw new SmartCardException($"Unbekannter Kartentyp: {response.Content[0]}",
                        StatusCode.BadData);
            }
        }
       
        protected override async Task<Response> RunCommandAsync(SmartcardCommand command)
        {
            Debug.WriteLine("Running smartcard command on CTAPI terminal:");
            Debug.WriteLine(command);
            if (!Port.HasValue)
            {
                await ConnectAsync();
            }

            // Size goes in as the reply buffer capacity and comes back from CtData as the reply
            // length, which decides how many bytes are copied below.
            ushort size = 4096;
            var dad = (byte) command.Destination;
            byte sad = 2;
            var sequence = command.Sequence;

            var ret =
                CtapiDevice.CtData(TerminalNumber, ref dad, ref sad, (ushort) command.Sequence.Length, ref sequence,
                    ref size, out var response);
            var rawResponse = new byte[size];
            for (int i = 0; i < size; i++)
            {
                rawResponse[i] = response[i];
            }

            rawResponse = command.VirtualOutput(rawResponse);
            LastResponse = rawResponse;

            // The CT-API return value is cast directly to a StatusCode.
            var responseObj = new Response((StatusCode) ret, rawResponse, command.ExpectedAnswers);
            Debug.WriteLine("Received response:");
            Debug.WriteLine(responseObj);

            return responseObj;
        }

        /// <summary>
        /// Shared by all instances and used only to pick terminal numbers.
        /// </summary>
        protected static readonly Random Random = new Random();
    }
}
