/*
 * Covers CT-API return codes, two local codes and card status words in one result type. The CT-API
 * values are zero or negative and the status words start at 0x6200, so the ranges cannot overlap;
 * Response casts unaccepted status words straight into this enum.
 */
using MelveMex.SmartCard.Core.Commands;
using MelveMex.SmartCard.Core.Protocols.Ctapi;

namespace MelveMex.SmartCard.Core.Data
{
    public enum StatusCode
    {
        #region CT-API return codes

        Ok = (int)CtapiReturnValue.Ok,

        InvalidParameterOrValue = (int)CtapiReturnValue.InvalidInput,

        TerminalError = (int)CtapiReturnValue.CardTerminalError,

        TransmissionError = (int)CtapiReturnValue.TransportError,

        HtsiMemoryFault = (int)CtapiReturnValue.MemoryAccessError,

        HostError = (int)CtapiReturnValue.HostError,

        HtsiError = (int)CtapiReturnValue.HtsiError,
        #endregion

        #region Application Protocol Data Unit (ADPU) Termination Status

        /// <summary>
        /// 0x01 and 0x02 lie between the CT-API range and the status words, so neither can be
        /// mistaken for one of those.
        /// </summary>
        TerminalNotFound = 0x01,

        /// <summary>
        /// Something in the chain went wrong and no response was parsed so there is no ADPU Termination Status
        /// available.
        /// </summary>
        NoResponseToParse = 0x02,

        InvalidCla = 0x6e00,

        InvalidIns = 0x6d00,

        InvalidP1P2 = 0x6a00,

        InvalidLength = 0x6700,

        InvalidLe = 0x6c00,

        IccNotRequested = 0x6900,

        BadData = 0x6a80,

        NotImplemented = 0x6400,

        StoreIsEmpty = 0x6200,

        NotAuthencitated = 0x6983,

        CantDeleteAPhysicalCard = 0x6982,

        #endregion
    }
}
