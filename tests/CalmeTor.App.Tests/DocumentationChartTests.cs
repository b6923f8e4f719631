/*
 * Tests of the growth charts and the printed documentation, run through their view models and
 * DocumentationPrint. Each test runs under the German culture, so numbers use a decimal comma. The
 * constructor sets that culture, and Dispose restores the one found before. The length chart test
 * works on a real DatabaseContext unlocked with a PIN and logs out in finally. The chart opens its
 * own contexts on the same path through a factory, so the test's connection can check the stored
 * rows. Alerts records what the chart shows to the user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Documentation.DataCharts.ViewModels;
using CalmeTor.Core.Models;
using CalmeTor.Core.Models.Documentation;
using CalmeTor.Core.Services;
using CalmeTor.Core.ViewModels.Documentation;
using CalmeTor.Core.ViewModels.Documentation.DataChart;
using Xunit;

namespace CalmeTor.App.Tests
{
    /// <summary>The growth charts and the printed documentation, as their view models and the print build them.</summary>
    public sealed class DocumentationChartTests : IDisposable
    {
        /// <summary>
        /// Captured before the constructor body replaces the culture, so Dispose can put it back.
        /// </summary>
        private readonly System.Globalization.CultureInfo _culture = System.Globalization.CultureInfo.CurrentCulture;

        /// <summary>The phone is German.</summary>
        public DocumentationChartTests() => System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");

        public void Dispose() => System.Globalization.CultureInfo.CurrentCulture = _culture;

        /// <summary>
        /// Records toasts and one-button alerts. The two- and three-button dialogs throw, so a test
        /// that reaches them fails.
        /// </summary>
        private sealed class Alerts : IAlertsService
        {
            public List<string> Shown { get; } = new List<string>();
            public void DisplayToast(string message) => Shown.Add(message);
            public Task DisplayAlertAsync(string title, string message, string button)
            {
                Shown.Add(message);
                return Task.CompletedTask;
            }

            public Task<bool> DisplayAlertAsync(string title, string message, string accept, string cancel) => throw new NotSupportedException();
            public Task<string> Display(string title, string message, string firstButton, string secondButton, string cancel) => throw new NotSupportedException();
        }

        [Fact]
        public void TheGenderSelectsThePercentilesBesideTheChildsCurve()
        {
            var birth = new DateTime(2026, 1, 1);
            var chart = new WeightChartViewModel();
            // The points are given out of date order, with two months before birth. The chart
            // still puts birth first, as the last assertion shows.
            chart.Prepare(new DataChartRequest(birth, new[] { (birth.AddMonths(2), 5.1m), (birth, 3.4m) }));

            // Rebuilds the diagram for the given gender and reports each series by name and first
            // value.
            string Series(DataChartViewModelBase.Gender gender)
            {
                chart.PrepareDiagramInfo(gender);
                return string.Join("; ", chart.MultiLineChart.Series.Select(s => s.Name + " " + s.Entries.First().ValueLabel));
            }

            Assert.Equal("P3 2,4; P50 3,2; P97 4,2; Kind 3,4", Series(DataChartViewModelBase.Gender.FeMale));
            Assert.Equal("P3 2,5; P50 3,3; P97 4,3; Kind 3,4", Series(DataChartViewModelBase.Gender.Male));
            // Without a known gender, no percentile curves are drawn and only the child's curve
            // remains.
            Assert.Equal("Kind 3,4", Series(DataChartViewModelBase.Gender.Undifined));
            // Month 1 has no measurement, yet it still gets an entry whose value is null. The axis
            // thus runs evenly over 0, 1 and 2 months.
            Assert.Equal(new (string, float?)[] { ("0 Mon.", 3.4f), ("1 Mon.", null), ("2 Mon.", 5.1f) }, chart.MultiLineChart.Series.Last().Entries.Select(e => (e.Label, e.Value)));
        }

        [Fact]
        public async Task LengthMeasurementsAreKeptInTheOrderOfTheirDates()
        {
            var path = new QrCodeTests.Paths().GetDatabasePath(DatabaseContext.DatabaseName);
            using var database = new DatabaseContext(path);
            database.SetPin("1111");
            try
            {
                var documentation = new DocumentationRequest(new MedicalCase { Id = Guid.NewGuid() }, child: 1);
                var alerts = new Alerts();
                var chart = new HeightChartViewModel(() => new DatabaseContext(path), alerts);
                chart.Prepare(new DataChartRequest(new DateTime(2026, 1, 1), new List<(DateTime, decimal)>(), documentation));
                await chart.Initialize();

                async Task Measure(DateTime date, string length)
                {
                    // Adds an empty entry, fills date and length, and saves it as the page's save
                    // command would.
                    chart.AddDataEntryCommand.Execute();
                    var entry = chart.DataEntries.Last();
                    (entry.DateOfMeasurement, entry.Measurement) = (date, length);
                    await chart.EditSaveCommand.ExecuteAsync(entry);
                }

                await Measure(new DateTime(2026, 3, 1), "58,5");
                await Measure(new DateTime(2026, 1, 1), "50");
                // A length that is not a number is refused with exactly one alert. The unsaved
                // entry remains last in the list and is deleted next.
                await Measure(new DateTime(2026, 2, 1), "zu lang");
                Assert.Equal("Bitte die Länge in cm eingeben.", Assert.Single(alerts.Shown));
                await chart.DeleteCommand.ExecuteAsync(chart.DataEntries.Last());

                // Entries are ordered by date, not by the order of saving: the January value comes
                // before the March one.
                Assert.Equal(new[] { "50", "58,5" }, chart.DataEntries.Select(e => e.Measurement));
                // The February month has a label but an empty value.
                Assert.Equal("0 Mon. 50,0 | 1 Mon.  | 2 Mon. 58,5", string.Join(" | ", chart.MultiLineChart.Series.Last().Entries.Select(e => e.Label + " " + e.ValueLabel)));
                // A second chart on the same database loads the stored entries in the same order.
                var reopened = new HeightChartViewModel(() => new DatabaseContext(path), alerts);
                reopened.Prepare(new DataChartRequest(new DateTime(2026, 1, 1), new List<(DateTime, decimal)>(), documentation));
                await reopened.Initialize();
                Assert.Equal(new[] { "50", "58,5" }, reopened.DataEntries.Select(e => e.Measurement));

                // changed and deleted in the reopened chart, the stored rows follow
                reopened.DataEntries.Last().Measurement = "58,9";
                await reopened.EditSaveCommand.ExecuteAsync(reopened.DataEntries.Last());
                await reopened.DeleteCommand.ExecuteAsync(reopened.DataEntries.First());
                // After editing one entry and deleting the other, one row remains, holding 58.9 as
                // a decimal.
                Assert.Equal(new[] { 58.9m }, database.Connection.Table<ChildMeasurement>().ToList().Select(m => m.Measurement));
            }
            finally
            {
                // Runs even when an assertion throws, so the unlocked database is not left open
                // for the next test.
                DatabaseContext.Logout();
            }
        }

        [Fact]
        public void TheDetailedPrintHoldsEveryVisitTheOverviewEachFieldsNewestValue()
        {
            var medicalCase = new MedicalCase { Id = Guid.NewGuid(), Patient = new Patient { FirstName = "Anna", LastName = "Muster" } };
            var first = new Encounter { Id = Guid.NewGuid(), From = new DateTime(2026, 9, 10, 9, 0, 0), To = new DateTime(2026, 9, 10, 10, 0, 0) };
            var second = new Encounter { Id = Guid.NewGuid(), From = new DateTime(2026, 11, 10, 9, 0, 0), To = new DateTime(2026, 11, 10, 10, 0, 0) };
            var values = new List<DocumentationValue>
            {
                new DocumentationValue { EncounterId = first.Id, Field = "Raucherin", Value = "ja", CreatedAt = first.From },
                new DocumentationValue { EncounterId = first.Id, Child = 1, Field = "Gewicht", Value = "3500 g", CreatedAt = first.From },
                new DocumentationValue { EncounterId = second.Id, Child = 1, Field = "Gewicht", Value = "5200 g", CreatedAt = second.From },
            };

            // The encounters are passed newest first. True asks for the detailed print, false for
            // the overview, and each call returns the path of the written file.
            var detailed = File.ReadAllText(DocumentationPrint.Write(medicalCase, new List<Encounter> { second, first }, values, true));
            var overview = File.ReadAllText(DocumentationPrint.Write(medicalCase, new List<Encounter> { second, first }, values, false));

            // The detailed print lists visits in date order, with each visit's values below its
            // date.
            Assert.True(detailed.IndexOf("10.09.2026") < detailed.IndexOf("3500 g") && detailed.IndexOf("3500 g") < detailed.IndexOf("10.11.2026"));
            Assert.Contains("<td>Kind 1: Gewicht</td><td>5200 g</td>", detailed);
            // The overview keeps only the newest value of each field. It groups mother's fields
            // under Anamnese and child fields, prefixed "Kind 1:", under Kind.
            Assert.DoesNotContain("3500 g", overview);
            Assert.Contains("<h2>Anamnese</h2><table><tr><td>Raucherin</td><td>ja</td></tr>", overview);
            Assert.Contains("<h2>Kind</h2><table><tr><td>Kind 1: Gewicht</td><td>5200 g</td></tr>", overview);
        }
    }
}
