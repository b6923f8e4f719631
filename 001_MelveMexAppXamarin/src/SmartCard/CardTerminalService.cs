/*
 * Chooses a card terminal. A USB CCID reader wins if one is attached. Otherwise, if Bluetooth
 * access is granted, it looks for a paired Bluetooth ORGA terminal. If neither is found it throws
 * TerminalNotFoundException.
 */
using System;
using System.Collections.Generic;
using CalmeTor.Core.Services;
using MelveMex.SmartCard.Core;
using MelveMex.SmartCard.Core.Exceptions;
using MelveMex.SmartCard.Core.Protocols.RawCcid;

namespace CalmeTor.Droid.SmartCard
{
    public class CardTerminalService : ICardTerminalService
    {
        private readonly IRequestPermissionService _permissionService;

        public CardTerminalService(IRequestPermissionService permissionService)
        {
            _permissionService = permissionService;
        }

        /// <summary>
        /// No option keys are supported; every key yields an empty sequence.
        /// </summary>
        public IEnumerable<object> GetSupportedOptionValues(string key)
        {
            return Array.Empty<object>();
        }

        public ICardTerminal GetCardTerminal(IDictionary<string, object> options = null)
        {
            // Versuche zuerst aktuelle übliche Kartenterminals
            var usbCcidTerminal = UsbCcidDevice.GetFirstAvailable(Android.App.Application.Context);
            if (usbCcidTerminal is not null)
            {
                // The caller's options are passed through unchanged to the terminal.
                return new RawCcidCardTerminal(usbCcidTerminal, options);
            }

            // Ggf. alte Kartenterminals
            if (_permissionService.RequestBluetoothAccess().Result)
            {
                // Reached only if the permission request above returned true; reading .Result
                // blocks the calling thread until that request completes.
                var ctOrgaOsTerminal = CtOrgaOsCardTerminal.GetFirstAvailable(options);
                if (ctOrgaOsTerminal is not null)
                {
                    return ctOrgaOsTerminal;
                }
            }

            // Thrown both when no reader exists and when Bluetooth access was refused.
            throw new TerminalNotFoundException("Das Terminal konnte nicht gefunden werden.");
        }
    }
}
