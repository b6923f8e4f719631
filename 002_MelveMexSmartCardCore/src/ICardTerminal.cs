/*
 * Contract for one card terminal: connecting and disconnecting, requesting a card and learning its
 * CardType, SelectEgkAsync and SelectKvkAsync, reading card records, erasing, ejecting and
 * resetting. Each read but ReadEhealthCardDataAsync has a raw twin, returning bytes for the health
 * insurance card and insurant status and strings for the other records.
 */
using MelveMex.SmartCard.Core.Commands;
using MelveMex.SmartCard.Core.Data;
using MelveMex.SmartCard.Core.Data.XmlFields;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveMex.SmartCard.Core
{
    public interface ICardTerminal
    {
        byte[] LastResponse { get; }

        /// <summary>
        /// This string-keyed dictionary has the same shape as the options that
        /// ICardTerminalService.GetCardTerminal accepts.
        /// </summary>
        IDictionary<string, object> Options { get; }

        bool CanSelectArbitraryCard();

        Task ConnectAsync();

        Task DisconnectAsync(bool ignoreError = false);

        Task EjectCardAsync();

        Task EraseBinaryAsync();

        bool IsMobile();

        Task<EhealthCard> ReadEhealthCardDataAsync(bool readProtectedData = false);

        Task<HealthInsuranceCard> ReadHealthInsuranceCardDataAsync();

        Task<byte[]> ReadHealthInsuranceCardDataRawAsync();

        Task<PublicInsuranceData> ReadInsuranceDataAsync();

        Task<string> ReadInsuranceDataRawAsync();

        Task<InsurantStatus> ReadInsurantStatusAsync();

        Task<byte[]> ReadInsurantStatusRawAsync();

        Task<PatientData> ReadPatientDataAsync();

        Task<string> ReadPatientDataRawAsync();

        Task<ProtectedInsuranceData> ReadProtectedInsuranceDataAsync();

        Task<string> ReadProtectedInsuranceDataRawAsync();

        Task<CardType> RequestCardAsync();

        Task ResetAsync();

        Task SelectEgkAsync();

        Task SelectKvkAsync();
    }
}
