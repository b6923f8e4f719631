/*
 * Return codes of ICtapiDevice calls: zero is success, every failure is negative, and StatusCode
 * reuses these values.
 */
namespace MelveMex.SmartCard.Core.Protocols.Ctapi
{
    public enum CtapiReturnValue
    {
        Ok = 0,

        InvalidInput = -1,

        CardTerminalError = -8,

        TransportError = -10,
        
        MemoryAccessError = -11,

        HostError = -127,

        HtsiError = -128,
    }
}
