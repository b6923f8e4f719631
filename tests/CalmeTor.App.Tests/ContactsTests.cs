/*
 * Contact tests drive the app from its main menu through the Phone helper. They create, show, edit
 * and delete a patient, her insurance data and her care cases. They also filter the list by name
 * or distance and read health insurance cards from files. Each file is named by the "--card"
 * option and found through the "Cards" assembly metadata. Screen texts are checked as the German
 * lines that Tap, Type and Do return. Reading a card runs until WaitFor sees the expected text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CalmeTor.Core.Models;

namespace CalmeTor.App.Tests
{
    public class ContactsTests
    {
        private const string Pin = "2468";

        /// <summary>
        /// The "Cards" metadata entry gives the directory of card files. Single throws unless
        /// exactly one such entry exists.
        /// </summary>
        private static string Card(string name)
            => Path.Combine(typeof(ContactsTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Cards").Value, name);

        /// <summary>
        /// Counts lines rather than occurrences: a line holding the text twice counts once.
        /// </summary>
        private static int Count(string screen, string text) => screen.Split('\n').Count(l => l.Contains(text));

        [Fact]
        public void NewPatientIsListedAndHerCardCallsMailsShowsTheMapEditsAndDeletes()
        {
            using var phone = Phone.AtMainMenu(Phone.NewDataDirectory(), Pin);
            phone.Tap("Kontakte");
            phone.Tap("Neu");
            // Saving without a last name is refused with a message. The following Do("1")
            // dismisses it before the fields are filled.
            Assert.Contains("Bitte geben Sie den Nachnamen ein.", phone.Tap("Speichern"));
            phone.Do("1");
            phone.Type("Vorname", "Anna");
            phone.Type("Nachname", "Muster");
            phone.Type("Straße", "Hauptstr. 1");
            phone.Type("PLZ", "10115");
            phone.Type("Ort", "Berlin");
            phone.Type("Privat", "030123");
            phone.Type("E-Mail", "anna@example.org");
            phone.Type("Geburtsdatum", "01.02.1990");
            phone.Type("Kommentar", "Hund im Haus");

            var list = phone.Tap("Speichern");
            Assert.Contains("Muster, Anna", list);
            Assert.Contains("Hauptstr. 1, 10115 Berlin", list);

            var card = phone.Tap("Muster, Anna");
            Assert.Contains("=== Anna Muster ===", card);
            Assert.Contains("01.02.1990", card);
            Assert.Contains("Hund im Haus", card);
            Assert.DoesNotContain("Mobil", card);
            // Tapping a phone number, mail address or street reports the URI the app opens. A mail
            // address first shows a confidentiality warning that "1" confirms.
            Assert.Contains("Öffnen: tel:030123", phone.Tap("030123"));
            Assert.Contains("Schweigepflicht", phone.Tap("anna@example.org"));
            Assert.Contains("Öffnen: mailto:anna@example.org", phone.Do("1"));
            // In the map query the comma between street and town is escaped as %2C, while spaces
            // are left as typed.
            Assert.Contains("Öffnen: http://maps.google.de/maps?q=Hauptstr. 1%2C 10115 Berlin", phone.Tap("Hauptstr. 1"));

            phone.Tap("Symbolleiste) Bearbeiten");
            phone.Type("Nachname", "Muster-Meier");
            Assert.Contains("=== Anna Muster-Meier ===", phone.Tap("Speichern"));

            // Deletion asks for confirmation first. "1" confirms it, and the name is gone from the
            // screen that follows.
            Assert.Contains("Patientin löschen: Anna Muster-Meier wirklich löschen?", phone.Tap("(Löschen)"));
            Assert.DoesNotContain("Muster", phone.Do("1"));
            Assert.Contains("=== Patientin ===", phone.Screen);
        }

        [Fact]
        public void InsuranceDataAndCareCasesAreCreatedEditedAndDeleted()
        {
            using var phone = Phone.AtMainMenu(Phone.NewDataDirectory(), Pin);
            phone.Tap("Kontakte");
            phone.Tap("Neu");
            phone.Type("Nachname", "Berg");
            phone.Tap("Speichern");
            phone.Tap("Berg");

            var insurant = phone.Tap("Neue Versichertendaten");
            // A new insurance entry starts as statutory insurance. Field 3, typed by number, takes
            // the institution code (IK).
            Assert.Contains("Auswahl : Gesetzliche Krankenkasse", insurant);
            phone.Do("type 3 109500969");
            phone.Type("Versichertennummer", "A123456789");
            var card = phone.Tap("Speichern");
            Assert.Contains("Gesetzliche Krankenkasse, IK 109500969", card);
            Assert.Contains("A123456789", card);

            phone.Tap("(Bearbeiten)");
            // Choosing private insurance locks the IK and insured number fields, and saving drops
            // both values from the card.
            var privateInsurance = phone.Do($"pick {phone.Number("Auswahl")} Privat");
            Assert.Contains("Eingabe (gesperrt): 109500969  (IK entfällt)", privateInsurance);
            Assert.Contains("Eingabe (gesperrt): A123456789  (Nicht zutreffend)", privateInsurance);
            card = phone.Tap("Speichern");
            Assert.Contains("Privat", card);
            Assert.DoesNotContain("109500969", card);
            Assert.DoesNotContain("A123456789", card);

            Assert.Contains("Versichertendaten löschen", phone.Tap("(Löschen)"));
            Assert.DoesNotContain("Privat", phone.Do("1"));

            var careCase = phone.Tap("Neue Betreuung");
            // The child's name field appears only once a child's birth date is typed.
            Assert.DoesNotContain("Name des Kindes", careCase);
            phone.Type("Errechneter Termin", "01.05.2026");
            Assert.Contains("Name des Kindes", phone.Type("Geburtsdatum des Kindes", "10.05.2026"));
            phone.Type("Name des Kindes", "Lina");
            phone.Type("Gravida", "2");
            phone.Type("Para", "1");
            // The comment is saved in its own dialog by the first Speichern. The second Speichern
            // saves the care case.
            phone.Tap("Kommentar hinzufügen");
            phone.Type("Kommentar", "Erstes Gespräch");
            Assert.Contains("Erstes Gespräch", phone.Tap("Speichern"));
            card = phone.Tap("Speichern");
            Assert.Contains("01.05.2026", card);
            Assert.Contains("Lina", card);
            // Gravida and Para are shown together as "G2 / P1".
            Assert.Contains("G2 / P1", card);
            Assert.Contains("Erstes Gespräch", card);
            // While a care case exists the card's delete button is shown locked. Deleting the case
            // removes every "(gesperrt)" mark.
            Assert.Contains("(Löschen) (gesperrt)", card);

            phone.Tap("(Bearbeiten)");
            phone.Type("Para", "2");
            Assert.Contains("G2 / P2", phone.Tap("Speichern"));

            phone.Tap("(Löschen)");
            card = phone.Do("1");
            Assert.DoesNotContain("G2 / P2", card);
            Assert.DoesNotContain("(gesperrt)", card);
        }

        [Fact]
        public void ListFiltersAllOrNearbyWithinTheRadiusAndSearchesByName()
        {
            // Nowak has no coordinates set, so she can appear in the full list but not in the
            // nearby one.
            var data = Phone.SeededDataDirectory(Pin,
                new Patient { Id = Guid.NewGuid(), FirstName = "Jördis", LastName = "Weißenfels", Latitude = 51.3397, Longitude = 12.3731 },
                new Patient { Id = Guid.NewGuid(), FirstName = "Clara", LastName = "Albrecht", Latitude = 51.40, Longitude = 12.40 },
                new Patient { Id = Guid.NewGuid(), FirstName = "Berta", LastName = "Zander", Latitude = 51.48, Longitude = 11.97 },
                new Patient { Id = Guid.NewGuid(), FirstName = "Doris", LastName = "Nowak" });

            using var phone = Phone.AtMainMenu(data, Pin, "--location 51.3397,12.3731");
            var all = phone.Tap("Kontakte");
            var names = new[] { "Albrecht, Clara", "Nowak, Doris", "Weißenfels, Jördis", "Zander, Berta" };
            // The full list is sorted by last name, whatever the order of seeding.
            Assert.Equal(names, all.Split('\n').Select(l => l.Trim()).Where(names.Contains));

            var search = phone.Number("Eingabe");
            var found = phone.Do($"type {search} wei");
            Assert.Contains("Weißenfels, Jördis", found);
            // Only the one matching patient is listed, counted as the single line holding ", ".
            Assert.Equal(1, Count(found, ", "));
            // Both words, "cl" and "alb", match Clara Albrecht, while Weißenfels drops out.
            Assert.Contains("Albrecht, Clara", phone.Do($"type {search} cl alb"));
            Assert.DoesNotContain("Weißenfels", phone.Screen);
            // Typing an empty search restores the full list before the filter is changed.
            phone.Do($"type {search} ");

            // The phone stands at Weißenfels's coordinates, so she is at 0,0 km. Albrecht is about
            // 6.7 km north and 1.9 km east, roughly 7.0 km away. Zander, about 15.6 km north and
            // 28 km west, lies beyond the radius. Nearer patients come first.
            var nearby = phone.Do($"pick {phone.Number("Auswahl")} In der Nähe");
            Assert.True(nearby.IndexOf("Weißenfels", StringComparison.Ordinal) < nearby.IndexOf("Albrecht", StringComparison.Ordinal));
            Assert.Contains("(0,0 km)", nearby);
            Assert.Matches(@"\(7,\d km\)", nearby);
            Assert.DoesNotContain("Zander", nearby);
            Assert.DoesNotContain("Nowak", nearby);

            phone.Tap("Aus Karte");
            phone.Tap("Lesen");
            // Without a "--card" option the reader is not found, and the error is shown behind
            // "***".
            Assert.Contains("Das Terminal konnte nicht gefunden werden.", phone.WaitFor("***"));
        }

        [Fact]
        public void EgkCreatesAPatientAndUpdatesHerWithoutANewInsuranceEntry()
        {
            using var phone = Phone.AtMainMenu(Phone.NewDataDirectory(), Pin, $"--card \"{Card("egk")}\"");
            phone.Tap("Kontakte");
            Assert.Contains("=== eGK lesen ===", phone.Tap("Aus Karte"));
            phone.Tap("Lesen");
            var read = phone.WaitFor("Neue Versichertendaten");
            Assert.Contains("Jördis Weißenfels", read);
            Assert.Contains("16.03.1988", read);
            Assert.Contains("04109 Leipzig", read);
            Assert.Contains("AOK PLUS", read);
            Assert.Contains("X110452329", read);
            Assert.Contains("Neue Versichertendaten", read);
            Assert.Contains("Weißenfels, Jördis", phone.Tap("Speichern"));

            phone.Tap("Weißenfels, Jördis");
            Assert.Contains("=== Aus eGK aktualisieren ===", phone.Tap("Aus Karte aktualisieren"));
            phone.Tap("Lesen");
            phone.WaitFor("Neue Versichertendaten");
            var card = phone.Tap("Speichern");
            Assert.Contains("=== Jördis Weißenfels ===", card);
            // Updating from the same card keeps the one insured number instead of adding a second
            // insurance entry.
            Assert.Equal(1, Count(card, "X110452329"));
        }

        [Fact]
        public void KvkIsReadAsTheOldCard()
        {
            using var phone = Phone.AtMainMenu(Phone.NewDataDirectory(), Pin, $"--card \"{Card("kvk.txt")}\"");
            phone.Tap("Kontakte");
            phone.Tap("Aus Karte");
            phone.Tap("Lesen");
            var read = phone.WaitFor("Neue Versichertendaten");
            Assert.Contains("Jördis Weißenfels", read);
            // From this card the insured number and the IK with the insurer's name are taken.
            Assert.Contains("452329117", read);
            Assert.Contains("AOK PLUS, IK 107299005", read);
            Assert.Contains("Weißenfels, Jördis", phone.Tap("Speichern"));
        }

        [Fact]
        public void ReaderWithoutACardEndsInTheCardsMessage()
        {
            using var phone = Phone.AtMainMenu(Phone.NewDataDirectory(), Pin, "--card none");
            phone.Tap("Kontakte");
            phone.Tap("Aus Karte");
            phone.Tap("Lesen");
            // "--card none" gives a reader without a card. The read ends in error code 254, and
            // "1" returns to the reading page.
            Assert.Contains("*** eGK lesen: APDU Fehlercode 254", phone.WaitFor("***"));
            Assert.Contains("(Lesen)", phone.Do("1"));
        }
    }
}
