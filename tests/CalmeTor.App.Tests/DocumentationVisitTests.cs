using System;
using System.Linq;
using CalmeTor.Core.Models;
using CalmeTor.Core.Models.Documentation;
using Xunit;

namespace CalmeTor.App.Tests
{
    public class DocumentationVisitTests
    {
        private const string Pin = "3579";

        [Fact]
        public void CaseOverviewBaseDataNewVisitAndItsDocumentation()
        {
            var anna = new Patient { Id = Guid.NewGuid(), FirstName = "Anna", LastName = "Muster", Street = "Hauptstr. 1", PostalCode = "12345", City = "Hof", PhoneNumber = "030123" };
            var medicalCase = new MedicalCase
            {
                Id = Guid.NewGuid(), PatientId = anna.Id, ChildEstimatedDate = new DateTime(2026, 12, 20), ChildName = "Lena", ChildBirthday = new DateTime(2026, 12, 1),
                Gravidity = 2, Parity = 1, CreatedAt = new DateTime(2026, 6, 1),
            };
            var data = Phone.SeededDataDirectory(Pin, anna, medicalCase);
            using (var phone = new Phone(data))
            {
                phone.Do("type 1 " + Pin);
                phone.Tap("GarleLix öffnen");
                phone.Tap("Muster, Anna");
                Assert.Contains("Noch keine Besuche", phone.Tap("Wochenbett, Geburt am 01.12.2026 (Lena)"));

                // base data and case data, expanded and edited
                phone.Tap("Stammdaten");
                Assert.Contains("Öffnen: tel:030123", phone.Tap("030123"));
                phone.Tap("12345 Hof");
                phone.Type("Ort", "Hof an der Saale");
                Assert.Contains("12345 Hof an der Saale", phone.Tap("Speichern"));
                phone.Tap("Angaben zur Betreuung");
                phone.Tap("G2 / P1");
                phone.Do($"pick {phone.Number("Ein Kind")} Zwillinge");
                phone.Type("Name des Kindes", "Lena Marie");
                Assert.Contains("Lena Marie", phone.Tap("Speichern"));
                Assert.Contains("Lena (MelveMex Pro)", phone.Tap("G2 / P1"));
                phone.Do("back");

                // a new visit: its end must come after its start
                phone.Tap("Neuer Besuch");
                phone.Type("Von Uhrzeit", "09:00");
                phone.Type("Bis Uhrzeit", "08:30");
                Assert.Contains("das Ende muss nach dem Beginn liegen", phone.Tap("Besuch anlegen und dokumentieren"));
                phone.Do("1");
                phone.Type("Bis Uhrzeit", "09:45");
                Assert.Contains("09:00 – 09:45 Uhr", phone.Tap("Besuch anlegen und dokumentieren"));

                // documenting: several choices, one choice, yes/no; searched; saved; the history
                phone.Tap("Anamnese");
                phone.Do($"tap {phone.Below("Diabetes", "Schalter")}");
                phone.Do($"tap {phone.Below("Raucherin", "Schalter")}");
                phone.Tap("AB");
                Assert.DoesNotContain("Raucherin", phone.Do($"type {phone.Number("Eingabe")} blut"));
                phone.Do($"type {phone.Number("Eingabe")} ");
                Assert.Contains("Gespeichert", phone.Tap("Speichern"));
                var history = phone.Do($"tap {phone.Below("Raucherin", "ic_history")}");
                Assert.Contains("09:00 – 09:45 Uhr", history);
                Assert.Contains("ja", history);
                phone.Tap("OK");

                // leaving with unsaved changes asks first
                phone.Do($"type {phone.Below("Allergien", "Eingabe")} Nüsse");
                Assert.Contains("ohne Speichern verlassen", phone.Do("back"));
                phone.Do("2");
                Assert.Contains("Nüsse", phone.Screen);
                phone.Do("back");
                phone.Do("1");
                phone.Do("back");

                // the visit: its report, its times changed
                phone.Tap("09:00 – 09:45 Uhr");
                var report = phone.Tap("Besuchsbericht");
                Assert.Contains("Raucherin: ja", report);
                Assert.Contains("Blutgruppe: AB", report);
                phone.Do("1");
                phone.Tap("Datum und Uhrzeit bearbeiten");
                phone.Type("Bis Uhrzeit", "10:00");
                Assert.Contains("09:00 – 10:00 Uhr", phone.Tap("Speichern"));
            }
            Assert.Equal(new[] { "Lena Marie", null }, Phone.Rows<Child>(data, Pin).OrderBy(c => c.Number).Select(c => c.Name));
            var values = Phone.Rows<DocumentationValue>(data, Pin);
            Assert.Equal("Diabetes", values.Single(v => v.Field == "Vorerkrankungen").Value);
            Assert.DoesNotContain(values, v => v.Field == "Allergien");
        }
    }
}
