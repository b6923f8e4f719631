/*
 * Reads health insurance card data through a terminal whose subclasses supply the transport by
 * implementing RunCommandAsync and the connection, card and reset operations. Each read builds a
 * command object, runs it, and hands the returned status to HandleStatus, which throws for
 * anything but Ok, before it uses the content. Typed reads decompress the content with
 * EhealthCardParser into a data class; raw reads return the decompressed text or the bare bytes.
 * ReadEhealthCardDataAsync combines up to four reads into one EhealthCard. LastResponse is shared
 * state that subclasses and the single-read methods overwrite after each command.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveMex.SmartCard.Core.Commands;
using MelveMex.SmartCard.Core.Data;
using MelveMex.SmartCard.Core.Data.XmlFields;
using MelveMex.SmartCard.Core.Exceptions;
using MelveMex.SmartCard.Core.Helpers;
using System;
using System.IO;
using System.Linq;

namespace MelveMex.SmartCard.Core
{
    public abstract class AbstractCardTerminal : ICardTerminal
    {
        protected AbstractCardTerminal(IDictionary<string, object> options)
        {
            Options = options;
        }

        /// <summary>
        /// The dictionary is stored by reference, so later changes the caller makes to it are
        /// visible through Options.
        /// </summary>
        public IDictionary<string, object> Options { get; }
        /// <summary>
        /// Holds the bytes of the most recent status or reply. The single-read methods store the
        /// four bytes of the status code here, but a subclass's RunCommandAsync may have stored
        /// other data first.
        /// </summary>
        public byte[] LastResponse { get; protected set; }

        /// <summary>
        /// Reads status, patient and insurance data in that order, and the protected insurance data
        /// only when readProtectedData is true. A response that tests false goes to HandleStatus.
        /// The raw contents go unparsed into the EhealthCard constructor, and the protected part
        /// stays null when it was not requested. LastResponse is not assigned here, so it keeps
        /// whatever RunCommandAsync last left in it.
        /// </summary>
        public async Task<EhealthCard> ReadEhealthCardDataAsync(bool readProtectedData = false)
        {
            var statusResponse = await RunCommandAsync(new ReadInsurantStatusCommand());
            if (!statusResponse)
            {
                HandleStatus(statusResponse.StatusCode);
            }
            var patientResponse = await RunCommandAsync(new ReadPatientDataCommand());
            if (!patientResponse)
            {
                HandleStatus(patientResponse.StatusCode);
            }
            var insuranceResponse = await RunCommandAsync(new ReadInsuranceDataCommand());
            if (!insuranceResponse)
            {
                HandleStatus(insuranceResponse.StatusCode);
            }
            byte[] protectedResponseContent = null;
            if (readProtectedData)
            {
                var protectedInsuranceResponse = await RunCommandAsync(new ReadProtectedInsuranceDataCommand());
                if (!protectedInsuranceResponse)
                {
                    HandleStatus(protectedInsuranceResponse.StatusCode);
                }

                protectedResponseContent = protectedInsuranceResponse.Content;
            }
            return new EhealthCard(statusResponse.Content, patientResponse.Content, insuranceResponse.Content, protectedResponseContent);
        }

        /// <summary>
        /// Goes through the virtual raw read, so an override of ReadHealthInsuranceCardDataRawAsync
        /// also changes what is parsed here.
        /// </summary>
        public async Task<HealthInsuranceCard> ReadHealthInsuranceCardDataAsync()
        {
            byte[] responseContent = await ReadHealthInsuranceCardDataRawAsync();
            return new HealthInsuranceCard(responseContent);
        }

        public virtual async Task<byte[]> ReadHealthInsuranceCardDataRawAsync()
        {
            var response = await RunCommandAsync(new ReadKvkDataCommand());
            // The status is stored before HandleStatus runs, so a caller can still inspect it in
            // LastResponse after HandleStatus has thrown.
            LastResponse = BitConverter.GetBytes((int)response.StatusCode);
            HandleStatus(response.StatusCode);
            return response.Content;
        }

        public virtual async Task<PublicInsuranceData> ReadInsuranceDataAsync()
        {
            ReadInsuranceDataCommand command = new ReadInsuranceDataCommand();
            var response = await RunCommandAsync(command);
            LastResponse = BitConverter.GetBytes((int)response.StatusCode);
            HandleStatus(response.StatusCode);
            // The content passes through TrimData of the same command instance that ran.
            // EhealthCardParser then decompresses the stream and deserializes it into
            // PublicInsuranceData; the Raw variant below takes the same steps but returns the
            // decompressed text.
            return EhealthCardParser.Decompress<PublicInsuranceData>(new MemoryStream(command.TrimData(response.Content)));
        }

        public virtual async Task<string> ReadInsuranceDataRawAsync()
        {
            ReadInsuranceDataCommand command = new ReadInsuranceDataCommand();
            var response = await RunCommandAsync(command);
            LastResponse = BitConverter.GetBytes((int)response.StatusCode);
            HandleStatus(response.StatusCode);
            return EhealthCardParser.Decompress(new MemoryStream(command.TrimData(response.Content)));
        }

        public async Task<InsurantStatus> ReadInsurantStatusAsync()
        {
            byte[] responseContent = await ReadInsurantStatusRawAsync();
            return new InsurantStatus(responseContent);
        }

        public virtual async Task<byte[]> ReadInsurantStatusRawAsync()
        {
            var response = await RunCommandAsync(new ReadInsurantStatusCommand());
            LastResponse = BitConverter.GetBytes((int)response.StatusCode);
            HandleStatus(response.StatusCode);
            return response.Content;
        }

        public virtual async Task<PatientData> ReadPatientDataAsync()
        {
            ReadPatientDataCommand command = new ReadPatientDataCommand();
            var response = await RunCommandAsync(command);
            LastResponse = BitConverter.GetBytes((int)response.StatusCode);
            HandleStatus(response.StatusCode);
            return EhealthCardParser.Decompress<PatientData>(new MemoryStream(command.TrimData(response.Content)));
        }

        public virtual async Task<string> ReadPatientDataRawAsync()
        {
            ReadPatientDataCommand command = new ReadPatientDataCommand();
            var response = await RunCommandAsync(command);
            LastResponse = BitConverter.GetBytes((int) response.StatusCode);
            HandleStatus(response.StatusCode);
            return EhealthCardParser.Decompress(new MemoryStream(command.TrimData(response.Content)));
        }

        public virtual async Task<ProtectedInsuranceData> ReadProtectedInsuranceDataAsync()
        {
            ReadProtectedInsuranceDataCommand command = new ReadProtectedInsuranceDataCommand();
            var response = await RunCommandAsync(command);
            LastResponse = BitConverter.GetBytes((int)response.StatusCode);
            HandleStatus(response.StatusCode);
            return EhealthCardParser.Decompress<ProtectedInsuranceData>(new MemoryStream(command.TrimData(response.Content)));
        }

        public virtual async Task<string> ReadProtectedInsuranceDataRawAsync()
        {
            ReadProtectedInsuranceDataCommand command = new ReadProtectedInsuranceDataCommand();
            var response = await RunCommandAsync(command);
            LastResponse = BitConverter.GetBytes((int)response.StatusCode);
            HandleStatus(response.StatusCode);
            return EhealthCardParser.Decompress(new MemoryStream(command.TrimData(response.Content)));
        }

        public abstract bool CanSelectArbitraryCard();
        public abstract bool IsMobile();

        /// <summary>
        /// Selects the card application the same way the reads work: it runs the command, records
        /// the status in LastResponse and throws for any status other than Ok.
        /// </summary>
        public virtual async Task SelectEgkAsync()
        {
            var response = await RunCommandAsync(new SelectEgkCommand());
            LastResponse = BitConverter.GetBytes((int) response.StatusCode);
            HandleStatus(response.StatusCode);
        }

        public virtual async Task SelectKvkAsync()
        {
            var response = await RunCommandAsync(new SelectKvkCommand());
            LastResponse = BitConverter.GetBytes((int) response.StatusCode);
            HandleStatus(response.StatusCode);
        }

        public abstract Task ConnectAsync();

        public abstract Task DisconnectAsync(bool ignoreError = false);

        public abstract Task EjectCardAsync();

        public abstract Task EraseBinaryAsync();

        public abstract Task<CardType> RequestCardAsync();

        public abstract Task ResetAsync();

        /// <summary>
        /// Subclasses send the command and report the outcome as a Response. The reads above rely
        /// on its StatusCode, its Content and on whether it tests true or false.
        /// </summary>
        protected abstract Task<Response> RunCommandAsync(SmartcardCommand command);

        /// <summary>
        /// Returns only for StatusCode.Ok; every other code throws. The five invalid-command codes
        /// share one InvalidCommandException, and unknown codes become a TerminalErrorException.
        /// </summary>
        protected void HandleStatus(StatusCode status)
        {
            switch (status)
            {
                case StatusCode.Ok:
                    break;
                case StatusCode.TerminalError:
                    throw new TerminalErrorException();
                case StatusCode.TransmissionError:
                    throw new TransmissionErrorException("Ein Fehler ist bei der Datenübertragung aufgetreten.", status, null);
                case StatusCode.HtsiMemoryFault:
                    throw new MemoryFaultException("Ein Speicherzuweisungsfehler ist in der Chipkarte aufgetreten.", status, null);
                case StatusCode.HostError:
                    throw new CommandCanceledException("Die Operation wurde abgebrochen.", status, null);
                case StatusCode.HtsiError:
                    throw new HtsiErrorException("Ein HTSI-Fehler ist aufgetreten.", status, null);
                case StatusCode.StoreIsEmpty:
                    throw new EmptyStoreException("Der Datenspeicher des Kartenterminals ist leer.", status, null);
                case StatusCode.IccNotRequested:
                    throw new CardNotRequestedOrTerminalLockedException("Es wurde kein Datensatz angefordert oder das Kartenterminal ist gesperrt.", StatusCode.IccNotRequested, null);
                case StatusCode.InvalidLength:
                case StatusCode.InvalidP1P2:
                case StatusCode.InvalidLe:
                case StatusCode.InvalidIns:
                case StatusCode.InvalidCla:
                    throw new InvalidCommandException(status);
                default:
                    // Formats the status as its four bytes in BitConverter order, two hex digits
                    // each; on a little-endian machine the value 0x01020304 gives "04 03 02 01".
                    var hexCode = string.Join(" ", BitConverter.GetBytes((int)status).Select(x => x.ToString("X2")));
                    throw new TerminalErrorException("Terminal hat unbekannten Statuscode zurückgegeben: " + hexCode, StatusCode.TerminalError, null);
            }
        }
    }
}
