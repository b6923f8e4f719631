/*
 * Exposes the three CT-API calls on a disposable device; CtData passes its addresses and lengths
 * by ref, so the callee may change them.
 */
using System;

namespace MelveMex.SmartCard.Core.Protocols.Ctapi
{
    public interface ICtapiDevice : IDisposable
    {
        CtapiReturnValue CtInit(ushort terminalNumber, ushort port);

        CtapiReturnValue CtData(ushort terminalNumber, ref byte destinationAddress, ref byte sourceAddress, ushort commandLength, ref byte[] command, ref ushort responseLength, out byte[] response);

        CtapiReturnValue CtClose(ushort terminalNumber);
    }
}
