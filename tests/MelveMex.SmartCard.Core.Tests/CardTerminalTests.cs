/*
 * Reads simulated health insurance cards through two terminal stacks: a CT-API terminal over a
 * card reader driver and a raw CCID terminal over a reader device, both backed by a CardReader
 * that holds a CardImage. The tests cover full and single-file reads of eGK data, parsed and raw,
 * a private-insurance variant, KVK reads, card request, select and eject cycles, erasing the store
 * of a mobile terminal, and the exception each error status raises. Within puts a ten-second limit
 * on the CCID calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CardTerminal;
using MelveMex.SmartCard.Core;
using MelveMex.SmartCard.Core.Commands;
using MelveMex.SmartCard.Core.Data;
using MelveMex.SmartCard.Core.Exceptions;
using MelveMex.SmartCard.Core.Protocols.Ctapi;
using MelveMex.SmartCard.Core.Protocols.RawCcid;
using InvalidDataException = MelveMex.SmartCard.Core.Exceptions.InvalidDataException;

namespace MelveMex.SmartCard.Core.Tests
{
    public class CardTerminalTests
    {
        private static readonly string EgkFolder = Path.Combine(AppContext.BaseDirectory, "cards", "egk");

        private static CardImage Egk(bool withProtectedData = true, string insuranceData = null)
        {
            // The last four arguments reappear in the insurant status: true as TransactionsOpen,
            // "20260301101500" as 2026-03-01 10:15:00, and the two version strings as 502000000
            // and 502010000. A null protected-data file gives a card without it.
            return CardImage.Egk(File.ReadAllText(Path.Combine(EgkFolder, "PD.xml")), insuranceData ?? File.ReadAllText(Path.Combine(EgkFolder, "VD.xml")),
                withProtectedData ? File.ReadAllText(Path.Combine(EgkFolder, "GVD.xml")) : null, true, "20260301101500", "0502000000", "0502010000");
        }

        private static CardImage Kvk() => CardImage.Load(Path.Combine(AppContext.BaseDirectory, "cards", "kvk.txt"));

        /// <summary>
        /// The same reader is given to both the driver and the terminal.
        /// </summary>
        private static CtapiCardTerminal Ctapi(CardReader reader, CtapiTerminalType type = CtapiTerminalType.Orga6041)
            => new CtapiCardTerminal(new CardReaderDriver(type, reader), reader, null);

        private static async Task Within(Task task)
        {
            // Fails when the task is not done within ten seconds, then awaits it so its own
            // exception still surfaces.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(10))));
            await task;
        }

        private static async Task<T> Within<T>(Task<T> task)
        {
            // Waits under the same limit and then returns the finished task's result.
            await Within((Task)task);
            return await task;
        }

        [Fact]
        public async Task ReadsAllEgkDataThroughCtapi()
        {
            var terminal = Ctapi(new CardReader(Egk()));
            await terminal.ConnectAsync();
            Assert.Equal(CardType.Egk, await terminal.RequestCardAsync());
            await terminal.SelectEgkAsync();

            // Passing true reads the protected insurance data too, which the co-payment assertion
            // relies on.
            var card = await terminal.ReadEhealthCardDataAsync(true);

            var person = card.PatientData.Insurant.Patient;
            Assert.Equal("X110452329", card.PatientData.Insurant.InsurantId);
            Assert.Equal(("Jördis", "Weißenfels", new DateTime(1988, 3, 16)), (person.FirstName, person.LastName, person.BirthDate.Value));
            Assert.Equal("19880316", person.BirthDateString);
            Assert.Equal("D", person.StreetAddress.Country.Code);
            Assert.Equal(107299005, card.PublicInsuranceData.Insurant.InsuranceCoverage.PayingAuthority.InstitutionCode);
            Assert.Equal("98", card.PublicInsuranceData.Insurant.ExtraData.ShiItem.StatutoryInsuranceBillingData.WopCode);
            Assert.Equal("20261231", card.ProtectedInsuranceData.CoPaymentStatus.ExpirationDate);
            Assert.True(card.InsurantStatus.TransactionsOpen);
            Assert.Equal((new DateTime(2026, 3, 1, 10, 15, 0), 502000000, 502010000),
                (card.InsurantStatus.LastUpdateTime, card.InsurantStatus.XmlVersion, card.InsurantStatus.VsdVersion));
        }

        [Fact]
        public async Task ReadsEgkDataWithoutProtectedDataThroughCcid()
        {
            // The card is built without GVD.xml, so ProtectedInsuranceData must come back null; no
            // connect or request call precedes the read.
            var terminal = new RawCcidCardTerminal(new CcidReaderDevice(new CardReader(Egk(false))), null);

            var card = await Within(terminal.ReadEhealthCardDataAsync());

            Assert.Equal("Weißenfels", card.PatientData.Insurant.Patient.LastName);
            Assert.Equal("AOK PLUS", card.PublicInsuranceData.Insurant.InsuranceCoverage.PayingAuthority.Name);
            Assert.Null(card.ProtectedInsuranceData);
            await Within(terminal.DisconnectAsync());
        }

        [Fact]
        public async Task ReadsEachFileAloneParsedAndRaw()
        {
            var terminal = Ctapi(new CardReader(Egk()));
            await terminal.RequestCardAsync();

            Assert.Equal("Jördis", (await terminal.ReadPatientDataAsync()).Insurant.Patient.FirstName);
            Assert.EndsWith("</vsd:UC_PersoenlicheVersichertendatenXML>", (await terminal.ReadPatientDataRawAsync()).Trim());
            Assert.Equal(new DateTime(2020, 1, 1), (await terminal.ReadInsuranceDataAsync()).Insurant.InsuranceCoverage.Start);
            var insuranceXml = await terminal.ReadInsuranceDataRawAsync();
            // Splitting on "<?xml" leaves one non-empty part, so the raw insurance data holds a
            // single XML document.
            Assert.Single(insuranceXml.Split("<?xml"), d => d.Length > 0);
            Assert.Equal(1, (await terminal.ReadProtectedInsuranceDataAsync()).CoPaymentStatus.Status);
            Assert.Contains("Zuzahlungsstatus", await terminal.ReadProtectedInsuranceDataRawAsync());
            // The raw insurant status is 25 bytes.
            Assert.Equal(25, (await terminal.ReadInsurantStatusRawAsync()).Length);
            Assert.Equal(502010000, (await terminal.ReadInsurantStatusAsync()).VsdVersion);
        }

        [Fact]
        public async Task ReadsTheInpatientServicesOfAPrivateInsurance()
        {
            static string Service(string accommodation, int percent) => $"<vsd:StationaereLeistungen><vsd:Stationaere_Wahlleistung_Unterkunft>{accommodation}</vsd:Stationaere_Wahlleistung_Unterkunft>"
                + $"<vsd:Prozentwert_Wahlleistung_Unterkunft>{percent}</vsd:Prozentwert_Wahlleistung_Unterkunft></vsd:StationaereLeistungen>";
            // Singleline lets ".*" span lines, so the whole statutory extras block is replaced by
            // a private one with two inpatient services of 100 % and 50 %.
            var privateInsurance = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(Path.Combine(EgkFolder, "VD.xml")), "<vsd:ZusatzinfosGKV>.*</vsd:ZusatzinfosGKV>",
                "<vsd:ZusatzinfosPKV><vsd:PKV_Verbandstarif>1</vsd:PKV_Verbandstarif>" + Service("1", 100) + Service("2", 50) + "</vsd:ZusatzinfosPKV>",
                System.Text.RegularExpressions.RegexOptions.Singleline);
            var terminal = Ctapi(new CardReader(Egk(false, privateInsurance)));
            await terminal.RequestCardAsync();

            var services = (await terminal.ReadInsuranceDataAsync()).Insurant.ExtraData.PhiItem.InpatientServices;

            Assert.Equal(new[] { ("1", 100m), ("2", 50m) }, services.Select(s => (s.OptionalServiceAccomodation, s.OptionalServiceAccomodationPercentageQuotation)));
        }

        [Fact]
        public async Task ReadsKvkThroughCtapiAndCcid()
        {
            var reader = new CardReader(Kvk());
            var ctapi = Ctapi(reader);
            Assert.Equal(CardType.Kvk, await ctapi.RequestCardAsync());
            await ctapi.SelectKvkAsync();
            var kvk = await ctapi.ReadHealthInsuranceCardDataAsync();
            Assert.Equal(("Jördis", "Weißenfels", "107299005098"), (kvk.FirstName, kvk.LastName, kvk.VknrWop));
            Assert.Equal((new DateTime(1988, 3, 16), new DateTime(2028, 12, 1)), (kvk.BirthDate, kvk.ValidUntil.Value));
            Assert.Null(kvk.Title);

            // The CCID terminal reads the same reader, which the CT-API terminal is still using,
            // and checks the raw size against CardImage.KvkSize.
            var ccid = new RawCcidCardTerminal(new CcidReaderDevice(reader), null);
            Assert.Equal(CardImage.KvkSize, (await Within(ccid.ReadHealthInsuranceCardDataRawAsync())).Length);
        }

        [Fact]
        public async Task RequestsSelectsAndEjectsCards()
        {
            var reader = new CardReader(Egk());
            var ctapi = Ctapi(reader);
            await ctapi.ResetAsync();
            Assert.Equal(CardType.Egk, await ctapi.RequestCardAsync());
            await ctapi.SelectEgkAsync();
            await ctapi.EjectCardAsync();
            // After an eject, selecting needs a new request and throws instead.
            await Assert.ThrowsAsync<CardNotRequestedOrTerminalLockedException>(() => ctapi.SelectEgkAsync());
            await ctapi.DisconnectAsync();

            var device = new CcidReaderDevice(reader);
            var ccid = new RawCcidCardTerminal(device, null);
            await ccid.ConnectAsync();
            // Two rounds show that a card can be requested, selected and ejected again on the same
            // CCID terminal.
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(CardType.Egk, await Within(ccid.RequestCardAsync()));
                Assert.Equal(0, device.Atr.ProtocolType);
                await Within(ccid.SelectEgkAsync());
                await Within(ccid.EjectCardAsync());
                Assert.False(device.IsCardConnected);
            }
        }

        [Fact]
        public async Task ErasesTheStoreOfMobileTerminalsOnly()
        {
            var stationary = Ctapi(new CardReader(Egk()));
            await stationary.RequestCardAsync();
            await stationary.EraseBinaryAsync();
            // On a stationary terminal, erasing leaves the card data readable.
            Assert.NotNull(await stationary.ReadPatientDataAsync());

            var mobileReader = new CardReader(Egk(), true);
            var mobile = Ctapi(mobileReader, CtapiTerminalType.Orga900Series);
            Assert.True(mobile.IsMobile());
            await mobile.ResetAsync();
            await mobile.RequestCardAsync();
            await mobile.EraseBinaryAsync();
            // On a mobile terminal, erasing empties the store, so the next request throws
            // EmptyStoreException.
            await Assert.ThrowsAsync<EmptyStoreException>(() => mobile.RequestCardAsync());
        }

        [Fact]
        public async Task MapsStatusWordsToTheirExceptions()
        {
            // With no card image, CT-API reports an empty store and refuses reads without a
            // request, while the CCID device reports a transmission error.
            var empty = Ctapi(new CardReader(null));
            await Assert.ThrowsAsync<EmptyStoreException>(() => empty.RequestCardAsync());
            await Assert.ThrowsAsync<CardNotRequestedOrTerminalLockedException>(() => empty.ReadPatientDataAsync());
            var noCard = new CcidReaderDevice(new CardReader(null));
            await Assert.ThrowsAsync<TransmissionErrorException>(() => Within(noCard.RequestCardAsync()));

            var kvkReader = new CardReader(Kvk());
            var kvk = Ctapi(kvkReader);
            await kvk.RequestCardAsync();
            // Reading the eGK insurant status from a KVK fails with an invalid length status.
            var invalid = await Assert.ThrowsAsync<InvalidCommandException>(() => kvk.ReadInsurantStatusAsync());
            Assert.Equal(StatusCode.InvalidLength, invalid.Status);
            var unknown = await Assert.ThrowsAsync<TerminalErrorException>(() => kvk.SelectEgkAsync());
            // A status word with no mapping becomes a TerminalErrorException that quotes its
            // bytes.
            Assert.Contains("unbekannten Statuscode zurückgegeben: 82 6A", unknown.Message);

            kvkReader.Dispose();
            await Assert.ThrowsAsync<TerminalErrorException>(() => kvk.DisconnectAsync());
            // The driver is given a reader on port 2 and the terminal another reader, so
            // connecting finds no terminal.
            var elsewhere = new CtapiCardTerminal(new CardReaderDriver(CtapiTerminalType.Orga6041, new CardReader(null, port: 2)), new CardReader(null), null);
            await Assert.ThrowsAsync<TerminalNotFoundException>(() => elsewhere.ConnectAsync());
        }

        [Fact]
        public void RejectsKvkDataWithWrongChecksum()
        {
            var data = Kvk().Files[0x00];
            Assert.Equal("Weißenfels", new HealthInsuranceCard(data).LastName);
            // Flipping the lowest bit of the byte at index data[1] + 1 makes the KVK parser reject
            // the data.
            data[data[1] + 1] ^= 0x01;
            Assert.Throws<InvalidDataException>(() => new HealthInsuranceCard(data));
        }
    }
}
