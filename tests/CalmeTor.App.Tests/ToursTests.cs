/*
 * Drives the app through its text screens to check tours and visits from start to end. Each test
 * opens a phone at the main menu over a new or seeded data directory, then taps labels, types into
 * numbered fields and sends raw commands. Every step returns the screen text, and the test asserts
 * on it. The first test covers the three ways of starting a tour and the kilometre checks on
 * finishing, the second records services and medicines in a visit, and the third stores a
 * telephone consultation and reads the rows back from the data directory.
 */
using System;
using System.Linq;
using CalmeTor.Core.Models;

namespace CalmeTor.App.Tests
{
    public class ToursTests
    {
        /// <summary>
        /// Used both to seed the data directory and to unlock it, so the two values must stay
        /// equal.
        /// </summary>
        private const string Pin = "1357";

        /// <summary>A patient with an open care case, and two medicine types from the PC.</summary>
        private static string DataWithAPatient()
        {
            // Only Anna gets a MedicalCase; Berta has none, which is why the visit test expects
            // Berta to be missing from the contact list.
            var patient = new Patient { Id = Guid.NewGuid(), FirstName = "Anna", LastName = "Muster", City = "Leipzig" };
            return Phone.SeededDataDirectory(Pin, patient,
                new Patient { Id = Guid.NewGuid(), FirstName = "Berta", LastName = "Zander" },
                new MedicalCase { Id = Guid.NewGuid(), PatientId = patient.Id },
                new MedicineType { MelveMexId = "M1", Name = "Vitamin D Tabletten", PackageSize = "N1, 30 Stück", IsFavorite = true, CategoryId = "1" },
                new MedicineType { MelveMexId = "M2", Name = "Wundsalbe", PackageSize = "25 g", CategoryId = "2" });
        }

        [Fact]
        public void ToursStartInEachModeAndFinishWithTheirKilometresLocked()
        {
            // A fresh data directory has no tours, so the first tap on "Leistungserfassung" goes
            // straight to choosing a tour mode.
            using var phone = Phone.AtMainMenu(Phone.NewDataDirectory(), Pin);

            phone.Tap("Leistungserfassung");
            var running = phone.Tap("Ohne Maut");
            Assert.Contains("=== Tour ===", running);
            Assert.Contains("Tour vom ", running);
            Assert.Contains("Läuft", running);
            // A tour started "Ohne Maut" asks for no kilometres, so the end screen has no
            // "Gefahren:" line.
            var noTrack = phone.Tap("(Tour beenden)");
            Assert.DoesNotContain("Gefahren:", noTrack);
            Assert.Contains("=== Hauptmenü ===", phone.Tap("Tour speichern"));

            // With no tour running, the tour list opens as a new tour rather than a continuation.
            Assert.Contains("=== Neue Tour ===", phone.Tap("Leistungserfassung"));
            phone.Tap("Gesamtstrecke bei Tourende");
            Assert.Contains("Gefahrene Kilometer", phone.Tap("(Tour beenden)"));
            // Numbers use the German decimal comma; "zahl" enters the value and "1" confirms it.
            phone.Do("zahl 42,5");
            var distance = phone.Do("1");
            Assert.Contains("Gefahren: 42,5 km", distance);
            phone.Tap("Mit Zuschlag");
            phone.Do("zahl 2,5");
            var split = phone.Do("1");
            // Entering 2,5 km with premium leaves 42,5 − 2,5 = 40,0 km without, so the numeric
            // lines read 40,0, 2,5 and the total 42,5.
            Assert.Equal(new[] { "40,0", "2,5", "42,5" }, split.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && char.IsDigit(l[0])));
            phone.Tap("Gesamt");
            phone.Do("zahl 50");
            phone.Do("1");
            // A total of 50 differs from the 42,5 km driven, so saving is held back with a
            // warning; "2" returns to editing and the total is set back to 42,5.
            Assert.Contains("Die Summe weicht von den gefahrenen 42,5 km ab.", phone.Tap("Tour speichern"));
            phone.Do("2");
            phone.Tap("Gesamt");
            phone.Do("zahl 42,5");
            phone.Do("1");
            Assert.Contains("=== Hauptmenü ===", phone.Tap("Tour speichern"));

            phone.Tap("Leistungserfassung");
            Assert.Contains("Kilometerstand bei Tourbeginn", phone.Tap("Tachostand Beginn/Ende"));
            phone.Do("zahl 1000");
            phone.Do("1");
            // Going back leaves the odometer tour running, so reopening "Leistungserfassung"
            // offers to continue it.
            Assert.Contains("=== Tour fortsetzen ===", phone.Do("back") + phone.Tap("Leistungserfassung"));
            phone.Tap("(Fortsetzen)");
            phone.Tap("(Tour beenden)");
            phone.Do("zahl 990");
            phone.Do("1");
            // An end reading of 990 is below the start reading of 1000 and is refused.
            Assert.Contains("Der Kilometerstand bei Tourende liegt unter dem bei Tourbeginn.", phone.Tap("Tour speichern"));
            phone.Do("1");
            phone.Do("back");
            phone.Tap("(Tour beenden)");
            phone.Do("zahl 1123");
            // 1123 − 1000 gives the 123 km shown.
            Assert.Contains("Gefahren: 123 km", phone.Do("1"));
            Assert.Contains("=== Hauptmenü ===", phone.Tap("Tour speichern"));

            var tours = phone.Tap("Leistungserfassung");
            // All three finished tours are listed: the odometer tour with 123/0 km, the
            // total-distance tour with 40/2,5 km and the first tour with 0/0 km.
            Assert.Contains("123 km ohne, 0 km mit Zuschlag", tours);
            Assert.Contains("40 km ohne, 2,5 km mit Zuschlag", tours);
            Assert.Contains("0 km ohne, 0 km mit Zuschlag", tours);
            var earlier = phone.Tap("123 km ohne");
            // A finished tour opens read-only, with both new visits and ending greyed out.
            Assert.Contains("Abgeschlossen, nicht mehr änderbar", earlier);
            Assert.Contains("(Neuer Besuch) (gesperrt)", earlier);
            Assert.Contains("(Tour beenden) (gesperrt)", earlier);
        }

        [Fact]
        public void VisitRecordsServicesWithTheirTimesAndMedicinesUntilTheTourIsFinished()
        {
            using var phone = Phone.AtMainMenu(DataWithAPatient(), Pin);
            phone.Tap("Leistungserfassung");
            phone.Tap("Ohne Maut");
            // Only Anna, the patient with a care case, is offered.
            var contacts = phone.Tap("Neuer Besuch");
            Assert.Contains("Muster, Anna", contacts);
            Assert.DoesNotContain("Zander", contacts);
            // phone.Number finds the number of the "Eingabe" field; the filter "xyz" hides Anna,
            // while "mus" still matches "Muster".
            Assert.DoesNotContain("Muster", phone.Do($"type {phone.Number("Eingabe")} xyz"));
            phone.Do($"type {phone.Number("Eingabe")} mus");
            Assert.Contains("=== Anna Muster ===", phone.Tap("Muster, Anna"));

            phone.Tap("Neue Leistung");
            // A home birth asks for start and birth times but has no cancellation field; deleting
            // stays locked until the service is saved.
            var service = phone.Tap("Hausgeburt");
            Assert.Contains("Beginn", service);
            Assert.Contains("Geburt", service);
            Assert.DoesNotContain("Abbruch", service);
            Assert.Contains("(Löschen) (gesperrt)", service);
            phone.Type("Beginn", "08:00");
            // "Ende" is required for this service; "1" dismisses the message.
            Assert.Contains("Bitte geben Sie die Uhrzeit „Ende“ ein.", phone.Tap("(Speichern)"));
            phone.Do("1");
            phone.Type("Ende", "10:15");
            phone.Type("Geburt", "09:40");
            var visit = phone.Tap("(Speichern)");
            // The visit lists each service as type · date, start, end.
            Assert.Contains("Hausgeburt · " + DateTime.Today.ToString("dd.MM.yyyy") + ", 08:00, 10:15", visit);

            Assert.DoesNotContain("(Löschen) (gesperrt)", phone.Tap("Hausgeburt"));
            phone.Type("Ende", "11:00");
            Assert.Contains("08:00, 11:00", phone.Tap("(Speichern)"));
            phone.Tap("Hausgeburt");
            Assert.Contains("Leistung wirklich löschen?", phone.Tap("(Löschen)"));
            // "1" confirms the deletion, after which the service no longer appears.
            Assert.DoesNotContain("Hausgeburt", phone.Do("1"));

            phone.Tap("(Arzneimittel)");
            var medicine = phone.Tap("Vitamin D Tabletten");
            Assert.Contains("Packungsgröße · N1, 30 Stück", medicine);
            Assert.Contains("(Löschen) (gesperrt)", medicine);
            phone.Type("Menge", "0");
            // A quantity of 0 is refused along with a missing date.
            Assert.Contains("Bitte geben Sie das Datum und eine Menge über 0 ein.", phone.Tap("(Speichern)"));
            phone.Do("1");
            phone.Type("Menge", "2");
            phone.Do($"type {phone.Number("Datum")} 09.12.2026");
            Assert.Contains("Vitamin D Tabletten · 2 × am 09.12.2026", phone.Tap("(Speichern)"));
            phone.Tap("Vitamin D Tabletten");
            phone.Type("Menge", "3");
            // Opening a saved medicine and saving again replaces its quantity rather than adding a
            // second row.
            Assert.Contains("3 × am", phone.Tap("(Speichern)"));

            phone.Tap("Neue Leistung");
            phone.Tap("Wochenbettbesuch");
            phone.Type("Beginn", "12:00");
            // Saving a postpartum visit with only "Beginn" is accepted, and this button continues
            // to the overview screen.
            Assert.Contains("=== Übersicht ===", phone.Tap("(Speichern und dokumentieren)"));
            phone.Do("back");
            // Two steps back lead from the overview to the tour, which is then ended.
            phone.Do("back");
            phone.Tap("(Tour beenden)");
            phone.Tap("Tour speichern");
            phone.Tap("Leistungserfassung");
            phone.Tap("0 km ohne");
            phone.Tap("Muster, Anna");
            var locked = phone.Tap("Wochenbettbesuch");
            Assert.Contains("(Speichern) (gesperrt)", locked);
            Assert.Contains("(Löschen) (gesperrt)", locked);
            phone.Do("back");
            // After the tour is finished, the visit's service and medicine entries are all locked.
            Assert.Contains("(Arzneimittel) (gesperrt)", phone.Screen);
        }

        [Fact]
        public void TelephoneConsultationIsRecordedAsAServiceOfTheContact()
        {
            var data = DataWithAPatient();
            using (var phone = Phone.AtMainMenu(data, Pin))
            {
                // left without saving, then recorded
                phone.Tap("Telefonberatung");
                phone.Tap("Muster, Anna");
                // Leaving the consultation without saving stores nothing; the single service and
                // visit asserted below come from the second attempt.
                phone.Do("back");
                phone.Tap("Telefonberatung");
                var consultation = phone.Tap("Muster, Anna");
                Assert.Contains("=== Telefonische Beratung ===", consultation);
                Assert.Contains("Anna Muster", consultation);
                Assert.Contains("=== Hauptmenü ===", phone.Tap("(Speichern)"));
            }
            // The rows are read only after the phone is disposed, directly from the data directory
            // with the same PIN.
            var service = Assert.Single(Phone.Rows<Service>(data, Pin));
            Assert.Equal(ServiceType.TelephoneConsultationId, service.ServiceTypeId);
            Assert.Equal(DateTime.Today, service.Date);
            Assert.NotNull(service.StartTime);
            var visit = Assert.Single(Phone.Rows<Visit>(data, Pin));
            // An empty TourId marks a visit that belongs to no tour.
            Assert.Equal(Guid.Empty, visit.TourId);
        }
    }
}
