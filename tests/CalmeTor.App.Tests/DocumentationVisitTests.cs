/*
 * Drives the app end to end through Phone against a database seeded with one patient and her case,
 * checking both the screen text and the rows left behind once the app has exited. The first test
 * starts local sign-in and licence servers and takes the signed-in user through a refused licence
 * check, edits to base and case data, a new visit, its documentation, report and sharing. The
 * second seeds two visits with weights and writes a picture file, then covers printing,
 * attachments, info and PDF fields, and growth charts. Each phone command acts on the screen the
 * previous one left, so the order of taps, "back" and numbered answers matters.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CalmeTor.Core.Models;
using CalmeTor.Core.Models.Documentation;
using Xunit;

namespace CalmeTor.App.Tests
{
    public class DocumentationVisitTests
    {
        /// <summary>
        /// Used three times: to encrypt the seeded database, to unlock the app and to read rows
        /// back afterwards. All three must match.
        /// </summary>
        private const string Pin = "3579";

        [Fact]
        public async Task CaseOverviewBaseDataNewVisitAndItsDocumentationByTheSignedInMidwife()
        {
            // Phone number and address are set so that the base-data screen shows them as tappable
            // lines, which are used later.
            var anna = new Patient { Id = Guid.NewGuid(), FirstName = "Anna", LastName = "Muster", Street = "Hauptstr. 1", PostalCode = "12345", City = "Hof", PhoneNumber = "030123" };
            // The case title shown in the list is built from the child's birthday and name.
            // Gravidity 2 and parity 1 appear later as the tappable "G2 / P1".
            var medicalCase = new MedicalCase
            {
                Id = Guid.NewGuid(), PatientId = anna.Id, ChildEstimatedDate = new DateTime(2026, 12, 20), ChildName = "Lena", ChildBirthday = new DateTime(2026, 12, 1),
                Gravidity = 2, Parity = 1, CreatedAt = new DateTime(2026, 6, 1),
            };
            var data = Phone.SeededDataDirectory(Pin, anna, medicalCase);
            // Both servers are started before the phone is built, because their addresses are read
            // from Urls and passed to the app as options.
            var signIn = SignInServer.Program.Build(0, "Hanna", "Hebamme", "hanna@hebammen.example");
            var licence = LicenseServer.Program.Build(0);
            await signIn.StartAsync();
            await licence.StartAsync();
            using (var phone = new Phone(data, $"--signin {signIn.Urls.First()}/ --license {licence.Urls.First()}/api/Licence/"))
            {
                // Types the PIN into control 1, which unlocks the seeded database.
                phone.Do("type 1 " + Pin);
                phone.Tap("GarleLix öffnen");

                // the sign-in for the full version; the licence service refuses her licence code
                phone.Do("menu");
                phone.Tap("Zur Vollversion wechseln");
                phone.Do("1");
                // WaitFor polls until the app has heard back from the sign-in server. The licence
                // form is prefilled with the first and last name that this server was built with.
                var licenceData = phone.WaitFor("Lizenz prüfen");
                Assert.Contains("Eingabe: Hanna", licenceData);
                Assert.Contains("Eingabe: Hebamme", licenceData);
                phone.Type("GarleLix-Lizenzcode", "GLX-2026");
                phone.Tap("Lizenz prüfen");
                Assert.Contains("Die GarleLix-Lizenz wurde nicht bestätigt.", phone.WaitFor("Lizenzfehler"));
                phone.Do("1");
                // Received logs every licence request the server gets. The check matches only the
                // end of the entry, so the request must carry the user's full name and the typed
                // code.
                Assert.Contains(LicenseServer.Program.Received, r => r.StartsWith("validate: ") && r.EndsWith(", Hanna Hebamme, Code GLX-2026"));
                phone.Do("menu");
                phone.Tap("Einstellungen");
                // The sign-in token is still shown after the licence was refused.
                Assert.Contains("Token · Angemeldet bis ", phone.Tap("Status anzeigen"));
                phone.Do("back");
                phone.Do("back");

                phone.Tap("Muster, Anna");
                Assert.Contains("Noch keine Besuche", phone.Tap("Wochenbett, Geburt am 01.12.2026 (Lena)"));

                // base data and case data, expanded and edited
                phone.Tap("Stammdaten");
                // Tapping the phone number hands a tel: URI to the host, which echoes it on the
                // screen.
                Assert.Contains("Öffnen: tel:030123", phone.Tap("030123"));
                phone.Tap("12345 Hof");
                phone.Type("Ort", "Hof an der Saale");
                Assert.Contains("12345 Hof an der Saale", phone.Tap("Speichern"));
                phone.Tap("Angaben zur Betreuung");
                phone.Tap("G2 / P1");
                // pick selects a value in the control that currently shows "Ein Kind". Choosing
                // twins creates a second child row, which is checked at the end.
                phone.Do($"pick {phone.Number("Ein Kind")} Zwillinge");
                phone.Type("Name des Kindes", "Lena Marie");
                Assert.Contains("Lena Marie", phone.Tap("Speichern"));
                Assert.Contains("Lena (MelveMex Pro)", phone.Tap("G2 / P1"));
                phone.Do("back");

                // a new visit: its end must come after its start
                phone.Tap("Neuer Besuch");
                phone.Type("Von Uhrzeit", "09:00");
                phone.Type("Bis Uhrzeit", "08:30");
                // An end of 08:30 before a start of 09:00 is rejected. Answering "1" returns to
                // the form with the entries kept, so only the end time is retyped.
                Assert.Contains("das Ende muss nach dem Beginn liegen", phone.Tap("Besuch anlegen und dokumentieren"));
                phone.Do("1");
                phone.Type("Bis Uhrzeit", "09:45");
                Assert.Contains("09:00 – 09:45 Uhr", phone.Tap("Besuch anlegen und dokumentieren"));

                // documenting: several choices, one choice, yes/no; searched; saved; the history
                phone.Tap("Anamnese");
                // Below returns the switch's control number, found as the first control under the
                // "Diabetes" label.
                phone.Do($"tap {phone.Below("Diabetes", "Schalter")}");
                phone.Do($"tap {phone.Below("Raucherin", "Schalter")}");
                phone.Tap("AB");
                // The search text "blut" hides fields that don't match, such as the smoker field.
                Assert.DoesNotContain("Raucherin", phone.Do($"type {phone.Number("Eingabe")} blut"));
                // Typing an empty text clears the filter, so every field shows again before
                // saving.
                phone.Do($"type {phone.Number("Eingabe")} ");
                Assert.Contains("Gespeichert", phone.Tap("Speichern"));
                // The history icon under the smoker field lists earlier values with the visit's
                // times, the value and the author.
                var history = phone.Do($"tap {phone.Below("Raucherin", "ic_history")}");
                Assert.Contains("09:00 – 09:45 Uhr", history);
                Assert.Contains("ja", history);
                Assert.Contains("Hanna Hebamme", history);
                phone.Tap("OK");

                // leaving with unsaved changes asks first
                phone.Do($"type {phone.Below("Allergien", "Eingabe")} Nüsse");
                // Leaving with an unsaved allergy entry raises a prompt. "2" stays on the form and
                // keeps the text; the later "back" followed by "1" leaves and discards it, so no
                // allergy row is stored.
                Assert.Contains("ohne Speichern verlassen", phone.Do("back"));
                phone.Do("2");
                Assert.Contains("Nüsse", phone.Screen);
                phone.Do("back");
                phone.Do("1");

                // a time of day being edited keeps its text until it is a time again
                phone.Tap("Doku Schwangerschaft");
                phone.Tap("Untersuchungen");
                phone.Do($"type {phone.Below("Uhrzeit der Untersuchung", "Eingabe")} 10:30");
                // Retyping "10:3" leaves the partial text in the entry, together with the HH:MM
                // hint, instead of dropping or reformatting it.
                Assert.Contains("Eingabe: 10:3  (HH:MM)", phone.Do($"type {phone.Below("Uhrzeit der Untersuchung", "Eingabe")} 10:3"));
                phone.Do("back");
                phone.Do("1");
                phone.Do("back");
                phone.Do("back");

                // the visit: its report, its times changed
                Assert.Contains("Wochenbett, Geburt am 01.12.2026 (Lena Marie)", phone.Tap("09:00 – 09:45 Uhr"));
                var report = phone.Tap("Besuchsbericht");
                Assert.Contains("Raucherin: ja", report);
                Assert.Contains("Blutgruppe: AB", report);
                phone.Do("1");
                phone.Tap("Datum und Uhrzeit bearbeiten");
                phone.Type("Bis Uhrzeit", "10:00");
                // Changing only the end time moves the shown range to 09:00 – 10:00.
                Assert.Contains("09:00 – 10:00 Uhr", phone.Tap("Speichern"));
                phone.Do("back");
                Assert.Contains("Hanna Hebamme", phone.Tap("Dokumentation teilen"));
            }
            // The servers are stopped only after the using block has disposed the phone, which
            // quits the app.
            await signIn.StopAsync();
            await licence.StopAsync();
            // Ordered by Number, the first child carries the edited name and the twin added by the
            // pick has no name.
            Assert.Equal(new[] { "Lena Marie", null }, Phone.Rows<Child>(data, Pin).OrderBy(c => c.Number).Select(c => c.Name));
            var values = Phone.Rows<DocumentationValue>(data, Pin);
            // The multiple-choice field holds only "Diabetes". The smoker switch is not stored
            // under this field.
            Assert.Equal("Diabetes", values.Single(v => v.Field == "Vorerkrankungen").Value);
            Assert.DoesNotContain(values, v => v.Field == "Allergien");
        }

        [Fact]
        public void PrintsImagesChartsAndTheInfoAndPdfFieldsOfTheDocumentation()
        {
            var anna = new Patient { Id = Guid.NewGuid(), FirstName = "Anna", LastName = "Muster" };
            var medicalCase = new MedicalCase { Id = Guid.NewGuid(), PatientId = anna.Id, ChildName = "Lena", ChildBirthday = new DateTime(2026, 9, 1), CreatedAt = new DateTime(2026, 6, 1) };
            var first = new Encounter { Id = Guid.NewGuid(), MedicalCaseId = medicalCase.Id, From = new DateTime(2026, 9, 10, 9, 0, 0), To = new DateTime(2026, 9, 10, 10, 0, 0) };
            var second = new Encounter { Id = Guid.NewGuid(), MedicalCaseId = medicalCase.Id, From = new DateTime(2026, 11, 10, 9, 0, 0), To = new DateTime(2026, 11, 10, 10, 0, 0) };
            // Builds a weight value for child 1, dated at the start of the given visit so the
            // chart can place it by the child's age.
            DocumentationValue Weight(Encounter visit, string grams)
                => new DocumentationValue { Id = Guid.NewGuid(), MedicalCaseId = medicalCase.Id, EncounterId = visit.Id, Child = 1, Field = "Gewicht", Value = grams, CreatedAt = visit.From };
            var breastfeeding = new DocumentationValue { Id = Guid.NewGuid(), MedicalCaseId = medicalCase.Id, EncounterId = first.Id, Field = "Stillen", Value = "teilweise gestillt" };
            // The first visit falls in the birth month and the second two months later, so the
            // chart shows 3500 g as "0 Mon. 3,5" and 5200 g as "2 Mon. 5,2".
            var data = Phone.SeededDataDirectory(Pin, anna, medicalCase, first, second, Weight(first, "3500 g"), Weight(second, "5200 g"), breastfeeding);
            var picture = System.IO.Path.Combine(data, "ultraschall.png");
            // The file is passed to the app with --file, and is later compared byte for byte with
            // the copy the app opens.
            System.IO.File.WriteAllBytes(picture, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            using var phone = new Phone(data, $"--file \"{picture}\"");
            phone.Do("type 1 " + Pin);
            phone.Tap("GarleLix öffnen");
            phone.Tap("Muster, Anna");
            phone.Tap("Wochenbett, Geburt am 01.09.2026 (Lena)");

            // printed in detail and as an overview: a document in the app folder, shared
            string Printed(string command)
            {
                phone.Do("menu");
                phone.Tap(command);
                var shared = phone.WaitFor("Teilen: ").Split('\n').Single(l => l.StartsWith("Teilen: "));
                return System.IO.File.ReadAllText(shared.Substring(shared.IndexOf('/')).Trim());
            }

            Assert.Contains("3500 g", Printed("Doku ausführlich"));
            // The overview lacks the first visit's 3500 g. After the second visit is tapped, it
            // shows that visit's 5200 g.
            Assert.DoesNotContain("3500 g", Printed("Doku Übersicht"));
            phone.Tap("10.11.2026, 09:00 – 10:00 Uhr");
            Assert.Contains("5200 g", Printed("Doku Übersicht"));

            // an image attached to the documentation, listed and opened
            phone.Tap("Doku im Besuch ergänzen");
            phone.Do("menu");
            phone.Tap("Bilder-/Dokumenten-Verwaltung");
            phone.Do("1");
            var opened = phone.Tap("ultraschall.png").Split('\n').Single(l => l.StartsWith("Datei öffnen: "));
            // The opened file must hold exactly the bytes written above.
            Assert.Equal(System.IO.File.ReadAllBytes(picture), System.IO.File.ReadAllBytes(opened.Substring("Datei öffnen: ".Length).Trim()));
            phone.Do("back");

            // a choice's value of the last visit, an info text and a PDF document
            Assert.Contains("Flasche)\n  teilweise gestillt\n", phone.Tap("Doku Wochenbett und Stillzeit").Replace("\r", ""));
            Assert.Contains("Rückbildungsgymnastik ab der 6. Woche", phone.Tap("Bild list.png"));
            phone.Do("1");
            Assert.Contains("Datei öffnen: ", phone.Tap("Merkblatt Stillen"));
            // The app writes the PDF into the files folder of the data directory.
            Assert.StartsWith("%PDF", System.IO.File.ReadAllText(System.IO.Path.Combine(data, "files", "Merkblatt_Stillen.pdf")));

            // the child's weight chart with the percentiles chosen, her growth chart with a measurement added
            phone.Tap("Lena");
            var weights = phone.Do($"tap {phone.Below("Gewicht", "ic_statistics")}");
            Assert.Contains("Kind: 0 Mon. 3,5 | 2 Mon. 5,2", weights);
            // The girls' and boys' percentile curves differ at birth: P50 is 3,2 for girls and 3,3
            // for boys.
            Assert.Contains("P50: 0 Mon. 3,2 |", phone.Tap("Perzentile ♀"));
            Assert.Contains("P50: 0 Mon. 3,3 |", phone.Tap("Perzentile ♂"));
            phone.Do("back");
            phone.Do($"tap {phone.Below("Körperlänge", "ic_statistics")}");
            phone.Tap("Neue Messung Hinzufügen");
            phone.Do($"type {phone.Number("Eingabe")} 55,5");
            Assert.Contains("Kind: 3 Mon. 55,5", phone.Tap("Speichern"));
            Assert.Contains("Gespeichert", phone.Screen);
            // Five steps back return to the screen that offers "Neu".
            for (var i = 0; i < 5; i++)
            {
                phone.Do("back");
            }

            // the sample and empty charts
            phone.Tap("Neu");
            Assert.Contains("Kind: 0 Mon. 3,4 |", phone.Tap("Gewichtskurve für männliches Kind"));
            phone.Do("back");
            var empty = phone.Tap("Wachstumskurve für männliches Kind Ohne Daten");
            Assert.Contains("P50: 0 Mon. 49,9 |", empty);
            // An empty chart still shows the percentiles, but its child series ends with no
            // values.
            Assert.Contains("Kind: \n", empty.Replace("\r", ""));
        }
    }
}
