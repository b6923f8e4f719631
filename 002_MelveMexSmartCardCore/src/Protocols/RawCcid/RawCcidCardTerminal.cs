/*
 * Adapts an AbstractCcidDevice to the card-terminal contract by forwarding connection and card
 * operations and by sending each command's bytes as a CCID transfer block.
 */
using MelveMex.SmartCard.Core;
using MelveMex.SmartCard.Core.Commands;
using MelveMex.SmartCard.Core.Data;
using MelveMex.SmartCard.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveMex.SmartCard.Core.Protocols.RawCcid
{
    public class RawCcidCardTerminal : AbstractCardTerminal
    {
        public RawCcidCardTerminal(AbstractCcidDevice device, IDictionary<string, object> options)
            : base(options)
        {
            Device = device;
        }

        protected AbstractCcidDevice Device { get; }
        public override bool CanSelectArbitraryCard()
        {
            return false;
        }

        public override Task ConnectAsync()
        {
            return Device.ConnectAsync();
        }

        public override async Task DisconnectAsync(bool ignoreError = false)
        {
            try
            {
                await Device.DisconnectAsync();
            }
            catch (Exception)
            {
                if (!ignoreError)
                {
                    throw;
                }
            }
        }

        public override Task EjectCardAsync()
        {
            return Device.EjectCardAsync();
        }

        /// <summary>
        /// Does nothing and completes at once.
        /// </summary>
        public override Task EraseBinaryAsync()
        {
            return Task.CompletedTask;
        }

        public override async Task<CardType> RequestCardAsync()
        {
            await Device.RequestCardAsync();
            // The device reports no card type, so CardType.Egk is always returned.
            return CardType.Egk;
        }

        public override async Task ResetAsync()
        {
            // Disconnect errors are ignored so that the reconnect still runs.
            await DisconnectAsync(true);
            await ConnectAsync();
        }

        /// <summary>
        /// Connects and powers the card on when none is connected, so commands work without an
        /// explicit RequestCardAsync. The reply goes through the command's VirtualOutput, is stored
        /// in LastResponse and is wrapped with StatusCode.Ok. Failures arrive as exceptions from
        /// the device, not as status codes.
        /// </summary>
        protected override async Task<Response> RunCommandAsync(SmartcardCommand command)
        {
            if (!Device.IsCardConnected)
            {
                await ConnectAsync();
                await Device.RequestCardAsync();
            }
            var result = await Device.SendMessageAsync(CcidMessageType.PcToReaderXfrBlock, command.Sequence);
            result = command.VirtualOutput(result);
            LastResponse = result;
            return new Response(StatusCode.Ok, result, command.ExpectedAnswers);
        }

        public override bool IsMobile()
        {
            return false;
        }
    }
}
