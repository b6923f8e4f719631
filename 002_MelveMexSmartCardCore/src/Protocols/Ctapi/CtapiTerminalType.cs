/*
 * Terminal kinds for CT-API, with None and Unknown besides the named models.
 */
namespace MelveMex.SmartCard.Core.Protocols.Ctapi
{
    public enum CtapiTerminalType
    {
        None,

        Zemo,

        Scm,

        Orga900Series,

        Orga6041,

        Unknown,
    }
}
