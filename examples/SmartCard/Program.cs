// Reads a card image in the stand-in reader through the CT-API terminal and the raw CCID terminal.
using System;
using System.IO;
using System.Threading.Tasks;
using CardTerminal;
using MelveMex.SmartCard.Core;
using MelveMex.SmartCard.Core.Commands;
using MelveMex.SmartCard.Core.Protocols.Ctapi;
using MelveMex.SmartCard.Core.Protocols.RawCcid;

public static class Program
{
    public static async Task Main(string[] args)
    {
        // Without an argument the card image is read from cards/egk beside the executable.
        var path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "cards", "egk");
        // Both terminals below talk to this one reader, so the same card image is read twice, once
        // through each protocol.
        var reader = new CardReader(CardImage.Load(path));

        Console.WriteLine("== CT-API");
        // The reader is handed both to the driver, which is created for the Orga6041 terminal
        // type, and to the terminal itself.
        var ctapi = new CtapiCardTerminal(new CardReaderDriver(CtapiTerminalType.Orga6041, reader), reader, null);
        await ctapi.ConnectAsync();
        // The terminal is reset before the card is requested, and the card type that
        // RequestCardAsync returns chooses the KVK or eGK branch of Print.
        await ctapi.ResetAsync();
        await Print(ctapi, await ctapi.RequestCardAsync());
        await ctapi.EjectCardAsync();
        await ctapi.DisconnectAsync();

        Console.WriteLine("== CCID");
        var ccid = new RawCcidCardTerminal(new CcidReaderDevice(reader), null);
        await ccid.ConnectAsync();
        await ccid.RequestCardAsync();
        // On the CCID path the card type is taken from the loaded image's IsKvk flag.
        await Print(ccid, reader.Card.IsKvk ? CardType.Kvk : CardType.Egk);
        await ccid.DisconnectAsync();
    }

    private static async Task Print(ICardTerminal terminal, CardType type)
    {
        // A KVK is selected, read as health insurance card data, printed, and the method returns;
        // any other type is treated as an eGK.
        if (type == CardType.Kvk)
        {
            await terminal.SelectKvkAsync();
            var kvk = await terminal.ReadHealthInsuranceCardDataAsync();
            Console.WriteLine($"KVK: {kvk.FirstName} {kvk.LastName}, geb. {kvk.BirthDate:dd.MM.yyyy}, {kvk.Street}, {kvk.PostalCode} {kvk.City}");
            // ValidUntil is shown with month and two-digit year only.
            Console.WriteLine($"Kasse: {kvk.InsuranceName} ({kvk.InsuranceInstitutionCode}), Versichertennr. {kvk.InsurantNumber}, Status {kvk.InsurantStatus}, gültig bis {kvk.ValidUntil:MM/yy}");
            return;
        }

        await terminal.SelectEgkAsync();
        var card = await terminal.ReadEhealthCardDataAsync(true);
        var insurant = card.PatientData.Insurant;
        var person = insurant.Patient;
        var address = person.StreetAddress;
        Console.WriteLine($"Patient: {person.FirstName} {person.LastName}, geb. {person.BirthDate:dd.MM.yyyy}, {person.Gender}, Versicherten-ID {insurant.InsurantId}");
        Console.WriteLine($"Anschrift: {address.Street} {address.HouseNumber}, {address.Country.Code}-{address.PostalCode} {address.City}");
        var coverage = card.PublicInsuranceData.Insurant.InsuranceCoverage;
        Console.WriteLine($"Kasse: {coverage.PayingAuthority.Name} ({coverage.PayingAuthority.InstitutionCode}), seit {coverage.Start:dd.MM.yyyy}");
        // The protected data may be null. Both status and expiry then print as empty text, because
        // interpolation turns null into an empty string.
        var coPayment = card.ProtectedInsuranceData?.CoPaymentStatus;
        Console.WriteLine($"Zuzahlungsstatus: {coPayment?.Status} bis {coPayment?.ExpirationDate}");
        Console.WriteLine($"Status: Transaktionen offen {card.InsurantStatus.TransactionsOpen}, aktualisiert {card.InsurantStatus.LastUpdateTime:dd.MM.yyyy HH:mm}, VSD-Version {card.InsurantStatus.VsdVersion}");
    }
}
