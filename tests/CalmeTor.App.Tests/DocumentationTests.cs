/*
 * Drives the GarleLix part of the app on seeded data. It first lists patients in care or all
 * patients, then the care cases of one patient. Anna has a closed case with a birth in 2024 and an
 * open case with an estimated date in 2027, while Berta has no case. Entering a birth in the open
 * case and adding a later visit turns that visit and the case's heading into postpartum ones. A
 * new case shows its estimated date in its heading after saving.
 */
using System;
using System.Linq;
using CalmeTor.Core.Models;

namespace CalmeTor.App.Tests
{
    public class DocumentationTests
    {
        private const string Pin = "3579";

        [Fact]
        public void GarleLixChoosesAPatientInCareAndHerCurrentCareCase()
        {
            var anna = new Patient { Id = Guid.NewGuid(), FirstName = "Anna", LastName = "Muster" };
            var data = Phone.SeededDataDirectory(Pin, anna,
                new Patient { Id = Guid.NewGuid(), FirstName = "Berta", LastName = "Zander" },
                new MedicalCase { Id = Guid.NewGuid(), PatientId = anna.Id, IsOpen = false, ChildBirthday = new DateTime(2024, 3, 1), CreatedAt = new DateTime(2023, 8, 1) },
                new MedicalCase { Id = Guid.NewGuid(), PatientId = anna.Id, ChildEstimatedDate = new DateTime(2027, 2, 1), CreatedAt = new DateTime(2026, 6, 1) });
            using var phone = new Phone(data);
            phone.Do("type 1 " + Pin);

            // The first list shows only patients with a care case, so Berta is missing until
            // "Alle" is picked.
            var inCare = phone.Tap("GarleLix öffnen");
            Assert.Contains("Muster, Anna", inCare);
            Assert.DoesNotContain("Zander", inCare);
            Assert.Contains("Zander, Berta", phone.Do($"pick {phone.Number("Auswahl")} Alle"));
            Assert.DoesNotContain("Muster", phone.Do($"type {phone.Number("Eingabe")} zan"));
            // Clearing the search brings back the full list before a patient is chosen.
            phone.Do($"type {phone.Number("Eingabe")} ");

            var cases = phone.Tap("Muster, Anna");
            Assert.Contains("=== Betreuungen: Anna Muster ===", cases);
            var lines = cases.Split('\n').Select(l => l.Trim()).ToList();
            // The line right after the single "Aktuelle Betreuung" heading holds the open case.
            // Here that is the pregnancy with ET 01.02.2027.
            Assert.Equal("Schwangerschaft, ET 01.02.2027", lines[lines.IndexOf("Aktuelle Betreuung") + 1]);
            Assert.Contains("Wochenbett, Geburt am 01.03.2024", cases);
            Assert.Equal(1, lines.Count(l => l == "Aktuelle Betreuung"));

            // a birth entered in GarleLix: a later visit is a postpartum one, the case's heading follows it
            phone.Tap("Schwangerschaft, ET 01.02.2027");
            phone.Tap("Angaben zur Betreuung");
            phone.Tap("01.02.2027");
            phone.Type("Geburtsdatum des Kindes", "07.12.2026");
            phone.Tap("Speichern");
            phone.Tap("Neuer Besuch");
            // The date field is found by its label's number. 09.12.2026 lies two days after the
            // birth typed above.
            phone.Do($"type {phone.Number("Datum:")} 09.12.2026");
            phone.Tap("Besuch anlegen und dokumentieren");
            phone.Do("back");
            Assert.Contains("Besuch im Wochenbett", phone.Tap("09.12.2026"));
            phone.Do("back");
            // Two steps back lead to the case list, where the case's heading now names the birth
            // instead of the estimated date.
            Assert.Contains("Wochenbett, Geburt am 07.12.2026", phone.Do("back"));

            phone.Tap("Neu");
            phone.Type("Errechneter Termin", "15.09.2027");
            Assert.Contains("Schwangerschaft, ET 15.09.2027", phone.Tap("Speichern"));
        }
    }
}
