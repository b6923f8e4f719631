/*
 * Tests the exchange between the app and the PC. One test runs a local relay server and plays the
 * PC side with the pairing and transfer services, while a phone pairs through the app's screens
 * and transfers twice. That test checks what each side receives and that deleting the pairing
 * brings back the pairing form. The other tests call the collect, mark and store steps directly on
 * a temporary SQLite database. They check which rows are sent and locked, and how PC data is
 * merged into local rows. AppRows and PcData supply the same fixtures to every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalmeTor.Core.Models;
using CalmeTor.Core.Services;
using MelveMex.Sync.Client.Services;
using Newtonsoft.Json;
using SQLite;
using AppData = MelveMex.Sync.AppData;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalmeTor.App.Tests
{
    public class TransferTests
    {
        private const string Pin = "8642";

        /// <summary>
        /// Hands HttpConnectionsService a fixed URL list, so the client reaches only the local
        /// relay named in it.
        /// </summary>
        private class UrlListService : IUrlListService
        {
            public string UrlList { get; set; }
        }

        /// <summary>
        /// Static, so the fixture rows and the assertions refer to the same ids.
        /// </summary>
        private static readonly Guid PatientId = Guid.NewGuid();
        private static readonly Guid TourId = Guid.NewGuid();
        private static readonly Guid VisitId = Guid.NewGuid();

        /// <summary>A patient with her care case and a finished tour with a visit, a service and a medicine.</summary>
        private static object[] AppRows()
        {
            // ChildEstimatedDate is expected to arrive at the PC as DeliveryDate, DayKm/NightKm as
            // kilometres without/with premium, and service type "0300" under the category
            // "Wochenbett".
            var medicalCase = new MedicalCase { Id = Guid.NewGuid(), PatientId = PatientId, ChildEstimatedDate = new DateTime(2027, 2, 1) };
            return new object[]
            {
                new Patient { Id = PatientId, FirstName = "Anna", LastName = "Muster", Latitude = 51.3, Longitude = 12.3 }, medicalCase,
                new Tour { Id = TourId, StartDate = DateTime.Today.AddHours(8), EndDate = DateTime.Today.AddHours(12), DayKm = 40, NightKm = 2.5m },
                new Visit { Id = VisitId, TourId = TourId, MedicalCaseId = medicalCase.Id, CreatedAt = DateTime.Today.AddHours(9) },
                new Service { Id = Guid.NewGuid(), VisitId = VisitId, ServiceTypeId = "0300", Date = DateTime.Today, StartTime = TimeSpan.FromHours(9) },
                new Medicine { Id = Guid.NewGuid(), VisitId = VisitId, MedicineTypeId = "M-1", Quantity = 2, HandoverDate = DateTime.Today },
            };
        }

        /// <summary>The PC's answer: one patient with an open care case and insurance data, and one medicine type.</summary>
        private static AppData.PcTransferData PcData(string lastName = "Weißenfels")
        {
            // The app's own SyncId counts 1, 2 independently of this 7, while DataVersion 3 comes
            // back as DataVersionIn in the app's next transfer.
            var data = new AppData.PcTransferData { SyncId = 7, DataVersion = 3 };
            var patientId = new Guid("6f1c2a3e-0d4b-4c59-9a51-2b7e8c1d0a11");
            data.Patients.Add(new AppData.Patient { Id = patientId, MelveMexRechId = "R-1001", FirstName = "Jördis", LastName = lastName, City = "Leipzig" });
            data.MedicalCases.Add(new AppData.MedicalCase { Id = new Guid("0b4f7d62-5c1e-4a8e-8f3d-9e2a6b7c4d21"), PatientId = patientId, IsOpen = true, DeliveryDate = new DateTime(2027, 1, 20) });
            data.Insurants.Add(new AppData.Insurant { Id = new Guid("3c9a1e5f-7b2d-4f60-a1c8-5d4e3f2a1b31"), PatientId = patientId, InsurantNumber = "X110452329", CardIk = "107299005", PayingAuthorityType = AppData.PayingAuthorityType.Shi });
            data.MaterialTypes.Add(new AppData.MaterialType { MelveMexId = "M-17", Name = "Stilleinlagen", PackageSize = "30 St.", IsFavorite = true, CategoryId = "K-2" });
            return data;
        }

        [Fact]
        public async Task AppPairsWithThePcTransfersTakesThePcsDataAndTransfersAgainWithoutPairing()
        {
            // Port 0 lets the system choose a free port; the actual address is read from
            // relay.Urls.
            var relay = RelayServer.Program.Build(0);
            await relay.StartAsync();
            // Bounds every pairing and transfer wait, so a stuck exchange ends the test instead of
            // hanging it.
            using var cancel = new CancellationTokenSource(TimeSpan.FromMinutes(3));
            try
            {
                var url = relay.Urls.First() + "/appsync";
                var connections = new HttpConnectionsService(new UrlListService
                {
                    UrlList = JsonConvert.SerializeObject(new { timestamp = DateTime.UtcNow.ToString("yyyyMMddHHmmss"), urls = new string[0], hosts = new[] { url } })
                });
                var crypto = new CryptoService();
                var pcInfo = new Dictionary<string, object> { { "customerName", "Hebammenpraxis Leipzig" } };
                var received = new List<AppData.AppTransferData>();
                // This PC waits for "kunde-0" with code 4711, while the phone enters 1234 for that
                // customer, so the first pairing attempt fails.
                var wrongPc = new PcPairingService(crypto, connections).PairAsync("kunde-0", "4711", pcInfo, _ => Task.CompletedTask, cancel.Token);
                // Runs as the PC: it pairs once with "kunde-7" and then serves two transfers over
                // the same keys, the second needing no new pairing.
                var pc = Task.Run(async () =>
                {
                    var pairing = await new PcPairingService(crypto, connections).PairAsync("kunde-7", "2468", pcInfo, _ => Task.CompletedTask, cancel.Token);
                    for (var i = 0; i < 2; i++)
                    {
                        await new PcTransferService(crypto, connections).TransferAsync("kunde-7", pairing.TransferConnectionId, pairing.AppPublicKey, pairing.PcPrivateKey,
                            (data, token) =>
                            {
                                // Records what the app sent and answers each transfer with the PC
                                // fixture as UTF-8 JSON.
                                received.Add(JsonConvert.DeserializeObject<AppData.AppTransferData>(Encoding.UTF8.GetString(data)));
                                return Task.FromResult(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(PcData())));
                            }, cancel.Token);
                    }
                });

                // "--relay" points the app at the local relay instead of its usual hosts.
                using var phone = Phone.AtMainMenu(Phone.SeededDataDirectory(Pin, AppRows()), Pin, "--relay " + url);
                phone.Tap("Datenübertragung");
                phone.Type("Kundennummer", "kunde-0");
                phone.Type("Kopplungscode", "1234");
                phone.Tap("Koppeln und übertragen");
                Assert.Contains("*** Kopplung fehlgeschlagen: ", phone.WaitFor("***"));
                phone.Do("1");

                phone.Type("Kundennummer", "kunde-7");
                phone.Type("Kopplungscode", "2468");
                phone.Tap("Koppeln und übertragen");
                var paired = phone.WaitFor("Übertragung abgeschlossen");
                Assert.Contains("Gekoppelt mit Hebammenpraxis Leipzig (Kunde kunde-7)", paired);
                // The app sends one patient and one finished tour, and receives one patient.
                Assert.Contains("Übertragung abgeschlossen: 1 Patientinnen, 1 Touren gesendet; 1 Patientinnen empfangen.", paired);
                var first = Assert.Single(received);
                Assert.Equal(1, first.SyncId);
                Assert.Equal("1.2.0 für Android", first.AppVersion);
                Assert.Equal("Muster", Assert.Single(first.Patients).LastName);
                Assert.Equal(new DateTime(2027, 2, 1), Assert.Single(first.MedicalCases).DeliveryDate);
                Assert.Equal((40f, 2.5f), (Assert.Single(first.Tours).KilometersWithoutPremium, first.Tours[0].KilometersWithPremium));
                Assert.Equal(TourId, Assert.Single(first.Visits).TourId);
                Assert.Equal(("Wochenbett", "0300", TimeSpan.FromHours(9)), (Assert.Single(first.Services).MelveMexServiceTypeCategoryId, first.Services[0].MelveMexServiceTypeId, first.Services[0].StartTime));
                Assert.Equal(("M-1", 2), (Assert.Single(first.Materials).MelveMexMaterialTypeId, first.Materials[0].Quantity));

                phone.Do("back");
                Assert.Contains("Weißenfels, Jördis", phone.Tap("Kontakte"));
                phone.Do("back");
                phone.Tap("Leistungserfassung");
                // After the transfer, the finished tour is shown as transferred.
                Assert.Contains("übertragen", phone.Screen);
                phone.Tap("Ohne Maut");
                phone.Tap("Neuer Besuch");
                phone.Tap("Weißenfels, Jördis");
                // The medicine type received from the PC is offered in new visits.
                Assert.Contains("Stilleinlagen · 30 St.", phone.Tap("(Arzneimittel)"));
                phone.Do("back");
                phone.Do("back");
                phone.Do("back");

                phone.Tap("Datenübertragung");
                phone.Tap("Daten übertragen");
                // Both patients are sent again, but the tour already sent is not.
                Assert.Contains("Übertragung abgeschlossen: 2 Patientinnen, 0 Touren gesendet", phone.WaitFor("Übertragung abgeschlossen"));

                // the pairing deleted in the settings opened from this page: it shows the pairing form again
                phone.Do("menu");
                phone.Tap("Einstellungen");
                phone.Tap("Registrierung beim PC löschen");
                phone.Do("1");
                var unpaired = phone.Do("back");
                Assert.Contains("Koppeln und übertragen", unpaired);
                Assert.DoesNotContain("Gekoppelt mit", unpaired);
                // Waits for the PC side to finish its second transfer before received[1] is read.
                await pc;
                Assert.Equal(2, received[1].SyncId);
                Assert.Empty(received[1].Tours);
                Assert.Equal(3, received[1].DataVersionIn);
            }
            finally
            {
                // Cancels any pending PC task before stopping the relay, so the stop does not wait
                // on it.
                cancel.Cancel();
                await relay.StopAsync();
            }
        }

        private static SQLiteConnection Database()
        {
            // A new file name for each call keeps the tests' databases apart.
            var connection = new SQLiteConnection(Path.Combine(Path.GetTempPath(), "melvemex-transfer-" + Guid.NewGuid().ToString("N") + ".db"));
            connection.CreateTables(CreateFlags.None, typeof(Patient), typeof(Insurant), typeof(MedicalCase), typeof(Tour), typeof(Visit), typeof(Service),
                typeof(Medicine), typeof(MedicineType));
            return connection;
        }

        [Fact]
        public void OnlyFinishedToursNotYetTransferredAndOpenConsultationsAreSentAndThenLocked()
        {
            using var connection = Database();
            connection.InsertAll(AppRows());
            // No EndDate, so this tour is still running and must not be sent.
            var running = new Tour { Id = Guid.NewGuid(), StartDate = DateTime.Now };
            var transferred = new Tour { Id = Guid.NewGuid(), StartDate = DateTime.Today, EndDate = DateTime.Now, IsTransferred = true };
            // A visit with no tour stands for a telephone consultation and is sent on its own.
            var consultation = new Visit { Id = Guid.NewGuid(), MedicalCaseId = Guid.NewGuid() };
            connection.InsertAll(new object[]
            {
                running, transferred, consultation,
                new Visit { Id = Guid.NewGuid(), TourId = running.Id }, new Visit { Id = Guid.NewGuid(), TourId = transferred.Id },
            });

            var sent = TransferData.Collect(connection);
            Assert.Equal(TourId, Assert.Single(sent.Tours).Id);
            // Only the finished tour's visit and the consultation are sent; the visits of the
            // running and the already transferred tours are left out.
            Assert.Equal(new[] { VisitId, consultation.Id }.OrderBy(i => i), sent.Visits.Select(v => v.Id).OrderBy(i => i));
            Assert.Single(sent.Services);

            TransferData.MarkTransferred(connection, sent);
            // Marking locks the sent tour but leaves the running tour editable.
            Assert.True(connection.Find<Tour>(TourId).IsLocked);
            Assert.False(connection.Find<Tour>(running.Id).IsLocked);
            var again = TransferData.Collect(connection);
            Assert.Empty(again.Tours);
            Assert.Empty(again.Visits);
            Assert.Empty(again.Services);
            // Tours, visits and services are not sent twice, but the patient is sent again.
            Assert.Single(again.Patients);
        }

        [Fact]
        public void PcDataIsAddedWhenNewTakenWhenChangedAndKeptOnceWhenAlreadyThere()
        {
            using var connection = Database();
            var known = PcData().Patients[0];
            // The local patient shares the PC patient's Id and has coordinates that the PC data
            // lacks.
            connection.Insert(new Patient { Id = known.Id, LastName = "Alt", PhoneNumber = "0341", Latitude = 51.3, Longitude = 12.3 });
            connection.Insert(new MedicineType { MelveMexId = "M-1", Name = "Nicht mehr geführt" });

            // Storing twice, the second time with a changed last name, must update the rows rather
            // than duplicate them.
            TransferData.Store(connection, PcData("Weiß"));
            TransferData.Store(connection, PcData("Weißenfels"));

            var patient = Assert.Single(connection.Table<Patient>().ToList());
            // The PC's name and billing id win, while the local latitude is kept.
            Assert.Equal(("Weißenfels", "R-1001", 51.3), (patient.LastName, patient.MelveMexRechId, patient.Latitude));
            Assert.Equal(new DateTime(2027, 1, 20), Assert.Single(connection.Table<MedicalCase>().ToList()).ChildEstimatedDate);
            Assert.Equal("X110452329", Assert.Single(connection.Table<Insurant>().ToList()).InsurantNumber);
            // The local medicine type that the PC no longer lists is gone, and only the PC's type
            // remains.
            Assert.Equal("Stilleinlagen", Assert.Single(connection.Table<MedicineType>().ToList()).Name);
        }
    }
}
