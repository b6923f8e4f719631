/*
 * Tests saving and reloading documentation values through AllMioViewModel, as the documentation
 * page does. Open builds a view model for one encounter and one group, loads its tiles keyed by
 * German field name, and may change and save them. Values are checked on a second load, as the
 * last value of a later visit, in the printed overview and as rows in the database. Each test
 * unlocks the database with a PIN and logs out in finally. The midwife's name comes from Options
 * and is stored with each value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Models;
using CalmeTor.Core.Models.Documentation;
using CalmeTor.Core.Services;
using CalmeTor.Core.ViewModels.Documentation;
using CalmeTor.Core.ViewModels.Documentation.Mios;
using Xunit;

namespace CalmeTor.App.Tests
{
    /// <summary>The documentation fields of a visit, saved and read again as the documentation page does.</summary>
    public class DocumentationValueTests
    {
        /// <summary>
        /// Answers only the first and last name options, with the last name fixed to "Berg". Every
        /// other option gives null, and setting an option throws.
        /// </summary>
        private sealed class Options : IOptionsService
        {
            public string FirstName { get; set; } = "Hanna";

            public T GetOption<T>(OptionIdentifier<T> identifier, bool cached = true)
                => (T)(object)(identifier.Name == OptionIdentifiers.FirstName.Name ? FirstName : identifier.Name == OptionIdentifiers.LastName.Name ? "Berg" : null);

            public void SetOption<T>(OptionIdentifier<T> identifier, T value) => throw new NotSupportedException();
        }

        private readonly string _path = new QrCodeTests.Paths().GetDatabasePath(DatabaseContext.DatabaseName);
        private readonly MedicalCase _medicalCase = new MedicalCase { Id = Guid.NewGuid() };
        private readonly Options _midwife = new Options();

        /// <summary>
        /// Only the database factory and the options are given to the view model, and its other
        /// dependencies are null. ToDictionary throws if two tiles of the group share a German
        /// name. The returned tiles are those loaded before any change was saved.
        /// </summary>
        private async Task<Dictionary<string, MioTile>> Open(Encounter encounter, string group, Action<AllMioViewModel, Dictionary<string, MioTile>> change = null)
        {
            var viewModel = new AllMioViewModel(null, () => new DatabaseContext(_path), null, _midwife, null);
            viewModel.Prepare(new DocumentationRequest(_medicalCase, encounter, group));
            await viewModel.LoadMioDataData();
            var tiles = viewModel.GroupedMioEntries.SelectMany(g => g).ToDictionary(t => t.MioPropertyNameGerman);
            if (change != null)
            {
                change(viewModel, tiles);
                await viewModel.SaveMio();
            }
            return tiles;
        }

        [Fact]
        public async Task ValuesOfEachKindAreKeptWithTheMidwifeAndShownAsLastValueInTheNextVisit()
        {
            using var database = new DatabaseContext(_path);
            database.SetPin("1111");
            try
            {
                var first = new Encounter { Id = Guid.NewGuid(), MedicalCaseId = _medicalCase.Id, From = new DateTime(2026, 11, 2) };
                var second = new Encounter { Id = Guid.NewGuid(), MedicalCaseId = _medicalCase.Id, From = new DateTime(2026, 11, 9) };
                database.Connection.InsertAll(new[] { first, second });
                await Open(first, DocumentationGroupNames.Anamnesis, (viewModel, tiles) =>
                {
                    var diseases = (MultiChoiceTile)tiles["Vorerkrankungen"];
                    // Checks the first and third of the four choices. In the next visit they
                    // appear as "Diabetes, Schilddrüse".
                    diseases.Selections[0].IsChecked = diseases.Selections[2].IsChecked = true;
                    ((PickerRadioTile)tiles["Blutgruppe"]).Selection = "AB";
                    ((BoolTile)tiles["Raucherin"]).BoolVal = true;
                    tiles["Allergien"].Value = "Nüsse";
                    // With unsaved changes, the view model refuses navigation that would lose
                    // them.
                    Assert.False(viewModel.CanINavigateToAndNotLoseInformation(null));
                });
                await Open(first, DocumentationGroupNames.PregnancyExaminations, (viewModel, tiles) =>
                {
                    tiles["Blutdruck"].Value = "120/80 mmHg";
                    ((TimeTile)tiles["Uhrzeit der Untersuchung"]).TimeVal = new TimeSpan(10, 30, 0);
                    ((BoolTile)tiles["Herztöne des Kindes"]).BoolVal = false;
                });
                await Open(first, DocumentationGroupNames.PreliminaryTalks, (viewModel, tiles) => ((DateTile)tiles["Datum des Vorgesprächs"]).DateVal = new DateTime(2026, 11, 2));

                var again = await Open(first, DocumentationGroupNames.Anamnesis);
                Assert.Equal(new[] { true, false, true, false }, ((MultiChoiceTile)again["Vorerkrankungen"]).Selections.Select(s => s.IsChecked));
                Assert.Equal("AB", Assert.Single(((PickerRadioTile)again["Blutgruppe"]).Selections, s => s.IsChecked).Text);
                Assert.True(((BoolTile)again["Raucherin"]).BoolVal);
                var examinations = await Open(first, DocumentationGroupNames.PregnancyExaminations);
                Assert.Equal(new TimeSpan(10, 30, 0), ((TimeTile)examinations["Uhrzeit der Untersuchung"]).TimeVal);
                // A false yes/no value reads back as "nein".
                Assert.Equal("nein", examinations["Herztöne des Kindes"].Value);
                Assert.Equal(new DateTime(2026, 11, 2), ((DateTile)(await Open(first, DocumentationGroupNames.PreliminaryTalks))["Datum des Vorgesprächs"]).DateVal);

                var next = await Open(second, DocumentationGroupNames.Anamnesis);
                // A new visit starts empty: the earlier answer is offered only as LastValue.
                Assert.Equal(("Diabetes, Schilddrüse", null), (next["Vorerkrankungen"].LastValue, next["Vorerkrankungen"].Value));
                Assert.Equal("120/80 mmHg", (await Open(second, DocumentationGroupNames.PregnancyExaminations))["Blutdruck"].LastValue);

                var saved = database.Connection.Table<DocumentationValue>().ToList();
                // Eight rows are saved: four anamnesis fields, three examination fields and one
                // date. So the multiple choice is stored as a single row. Opening the second visit
                // without changes stores nothing.
                Assert.Equal(8, saved.Count);
                Assert.All(saved, v => Assert.Equal(("Hanna Berg", first.Id), (v.Midwife, v.EncounterId)));
            }
            finally
            {
                DatabaseContext.Logout();
            }
        }

        [Fact]
        public async Task TheLastValueAndTheOverviewAreThoseOfTheLatestVisitByItsDate()
        {
            using var database = new DatabaseContext(_path);
            database.SetPin("1111");
            try
            {
                // All visits fall on the same day of November at 9:00, and only the day differs.
                Encounter Visit(int day) => new Encounter { Id = Guid.NewGuid(), MedicalCaseId = _medicalCase.Id, From = new DateTime(2026, 11, day, 9, 0, 0) };
                var (early, middle, late) = (Visit(1), Visit(10), Visit(20));
                database.Connection.InsertAll(new[] { early, middle, late });
                await Open(middle, DocumentationGroupNames.Anamnesis, (viewModel, tiles) => tiles["Allergien"].Value = "Pollen");
                // the earlier visit corrected afterwards
                await Open(early, DocumentationGroupNames.Anamnesis, (viewModel, tiles) => tiles["Allergien"].Value = "Nüsse");

                // The earliest visit has no earlier one, so its LastValue stays null even though a
                // value was saved later in time.
                Assert.Null((await Open(early, DocumentationGroupNames.Anamnesis))["Allergien"].LastValue);
                // The latest visit takes the value of the middle visit, the newest by date before
                // it, not the value saved last.
                Assert.Equal("Pollen", (await Open(late, DocumentationGroupNames.Anamnesis))["Allergien"].LastValue);
                var overview = System.IO.File.ReadAllText(DocumentationPrint.Write(_medicalCase, database.Connection.Table<Encounter>().ToList(),
                    database.Connection.CurrentValues(_medicalCase.Id), false));
                // The overview also follows visit dates, showing the middle visit's "Pollen"
                // rather than the later correction "Nüsse".
                Assert.Contains("<td>Allergien</td><td>Pollen</td>", overview);
            }
            finally
            {
                DatabaseContext.Logout();
            }
        }

        [Fact]
        public async Task TheDocumentationIsSharedWithEachMidwifeWhoDocumentedItOnce()
        {
            using var database = new DatabaseContext(_path);
            database.SetPin("1111");
            try
            {
                var encounter = new Encounter { Id = Guid.NewGuid(), MedicalCaseId = _medicalCase.Id };
                await Open(encounter, DocumentationGroupNames.Anamnesis, (viewModel, tiles) => tiles["Allergien"].Value = "Nüsse");
                // The second save comes from "Lena Berg", since the last name stays fixed.
                _midwife.FirstName = "Lena";
                await Open(encounter, DocumentationGroupNames.Anamnesis, (viewModel, tiles) =>
                {
                    tiles["Allergien"].Value = "Pollen";
                    ((BoolTile)tiles["Raucherin"]).BoolVal = true;
                });

                var practitioners = new PractitionerListViewModel(() => new DatabaseContext(_path));
                practitioners.Prepare(_medicalCase);
                await practitioners.Initialize();
                // Each midwife who saved values for the case is listed once. Lena saved two values
                // and still appears a single time.
                Assert.Equal(new[] { "Hanna Berg", "Lena Berg" }, practitioners.PractitionerList);
            }
            finally
            {
                DatabaseContext.Logout();
            }
        }
    }
}
