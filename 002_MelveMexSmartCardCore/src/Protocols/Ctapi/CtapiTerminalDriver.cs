/*
 * Describes a CT-API driver: its terminal type, library file name and the COM and USB port numbers
 * to probe in that order. Null port lists become empty arrays so that callers can enumerate them
 * without null checks. Range builds inclusive port ranges lazily.
 */
using System;
using System.Collections.Generic;

namespace MelveMex.SmartCard.Core.Protocols.Ctapi
{
    public abstract class CtapiTerminalDriver
    {
        public CtapiTerminalType TerminalType { get; }
        public string DriverFilename { get; }
        public IEnumerable<ushort> ComPorts { get; }
        public IEnumerable<ushort> UsbPorts { get; }


        protected CtapiTerminalDriver(CtapiTerminalType terminalType, string driverFilename, IEnumerable<ushort> comPorts, IEnumerable<ushort> usbPorts)
        {
            TerminalType = terminalType;
            DriverFilename = driverFilename;
            ComPorts = comPorts ?? new ushort[0];
            UsbPorts = usbPorts ?? new ushort[0];
        }

        /// <summary>
        /// Yields start through end inclusive, so Range(1, 4) gives 1, 2, 3, 4. As an iterator it
        /// checks start &gt; end only when enumeration begins, not at the call.
        /// </summary>
        protected static IEnumerable<ushort> Range(ushort start, ushort end)
        {
            if (start > end)
            {
                throw new ArgumentException($"start ({start}) > end ({end})");
            }

            for (ushort i = start; i <= end; i++)
            {
                yield return i;
            }
        }
    }
}
