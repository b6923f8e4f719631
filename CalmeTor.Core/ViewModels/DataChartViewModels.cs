/*
 * Draws a child's growth chart against percentile curves and, for length, keeps the editable list
 * of measurements behind it. A DataChartRequest carries the birth date and the measurements; the
 * chart view model stores it in Prepare and turns it into one series per matching row of the
 * embedded percentile table, plus one series for the child, indexed by month of age. The gender
 * whose percentiles show is a static value shared by every chart; the sample page sets it before
 * navigating, and Prepare reads it. The length chart fills its list in Initialize. When it has a
 * documentation, it writes each save or delete to the database. After each change it rebuilds the
 * request's measurement list and redraws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Models.Documentation;
using CalmeTor.Core.Resources;
using CalmeTor.Core.Services;
using CalmeTor.Core.Documentation.DataCharts.ViewModels;
using CalmeTor.Core.ViewModels.Documentation.DataChart;
using Microcharts;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using SkiaSharp;

namespace CalmeTor.Core.ViewModels.Documentation.DataChart
{
    /// <summary>A child's growth chart: her birth and her measurements (weight in kg, length in cm); from a documentation, the child whose
    /// length measurements are kept.</summary>
    public class DataChartRequest
    {
        public DataChartRequest(DateTime? birth, IEnumerable<(DateTime Date, decimal Value)> measurements, DocumentationRequest documentation = null)
        {
            Birth = birth;
            // Copied into a list that the length chart later clears and refills, so the chart
            // always draws from this one list.
            Measurements = measurements.ToList();
            // Null for the sample charts; the length chart then neither reads nor writes the
            // database.
            Documentation = documentation;
        }

        public DateTime? Birth { get; }
        public List<(DateTime Date, decimal Value)> Measurements { get; }
        public DocumentationRequest Documentation { get; }
    }

    /// <summary>A growth chart by month of age: the WHO percentiles of girls or of boys, as chosen, and the child's own curve.</summary>
    public abstract class DataChartViewModelBase : MvxViewModel<DataChartRequest>
    {
        public enum Gender
        {
            FeMale,
            Male,
            Undifined,
        }

        /// <summary>
        /// 365.25 / 12, the mean month length used to turn days since birth into months of age.
        /// </summary>
        private const double DaysPerMonth = 30.4375;
        /// <summary>
        /// Read once per process from the embedded table; the position of a value in Values is its
        /// month of age, starting at 0.
        /// </summary>
        private static readonly List<(string Measure, Gender Gender, string Name, float[] Values)> Percentiles = ReadPercentiles();
        /// <summary>
        /// Indexed by a series' position among the rows matching one measure and gender, so there
        /// can be at most three such rows.
        /// </summary>
        private static readonly SKColor[] Colors = { SKColor.Parse("#DB1131"), SKColor.Parse("#458CA1"), SKColor.Parse("#DB1131") };
        private Chart _multiLineChart;

        /// <summary>The percentiles shown: the last choice on either chart.</summary>
        public static Gender SelectedGender { get; set; } = Gender.Undifined;

        /// <summary>
        /// Set in Prepare; the chart's measurement list is this request's list, not a copy.
        /// </summary>
        protected DataChartRequest Request { get; private set; }

        /// <summary>The measure of the percentile table: weight or length.</summary>
        protected abstract string Measure { get; }

        public Chart MultiLineChart
        {
            get => _multiLineChart;
            private set => SetProperty(ref _multiLineChart, value);
        }

        public bool IsFeMale => SelectedGender == Gender.FeMale;
        public bool IsMale => SelectedGender == Gender.Male;
        public bool IsUndifined => SelectedGender == Gender.Undifined;

        public override void Prepare(DataChartRequest parameter)
        {
            // Prepare runs before Initialize, so the length chart's first draw uses the request's
            // own measurements.
            Request = parameter;
            PrepareDiagramInfo(SelectedGender);
        }

        /// <summary>The chart with the percentiles of the gender (none when undefined) and the child's measurements.</summary>
        public void PrepareDiagramInfo(Gender gender)
        {
            // Each percentile row with this measure and gender becomes one series, with entries
            // labelled by month from 0.
            var series = Percentiles.Where(p => p.Measure == Measure && p.Gender == gender)
                .Select((p, i) => new ChartSerie
                {
                    Name = p.Name,
                    Color = Colors[i],
                    Entries = p.Values.Select((v, month) => new ChartEntry(v) { Label = month + " Mon.", ValueLabel = v.ToString("0.0", CultureInfo.CurrentCulture) }).ToList(),
                }).ToList();
            // the child's entries stand at the percentiles' months: the latest measurement of each month of age, none in a month without one
            var byMonth = Request.Birth is DateTime birth
                ? Request.Measurements.OrderBy(m => m.Date).GroupBy(m => (int)Math.Round((m.Date - birth).TotalDays / DaysPerMonth)).ToDictionary(g => g.Key, g => g.Last().Value)
                : new Dictionary<int, decimal>();
            // Months run from 0 to the largest month with a measurement, with null entries in
            // between. For example, measurements at days 0, 92 and 183 round to months 0, 3 and 6,
            // giving seven entries with values only at 0, 3 and 6. With no birth date or no
            // measurements, the -1 appended to the keys makes the range empty, and the child's
            // series has no entries.
            series.Add(new ChartSerie
            {
                Name = "Kind",
                Color = SKColors.Black,
                Entries = Enumerable.Range(0, byMonth.Keys.Append(-1).Max() + 1).Select(month => byMonth.TryGetValue(month, out var value)
                    ? new ChartEntry((float)value)
                    {
                        Label = month + " Mon.",
                        ValueLabel = value.ToString("0.0##", CultureInfo.CurrentCulture),
                    }
                    : new ChartEntry(null) { Label = month + " Mon." }).ToList(),
            });
            // A new chart object is assigned on every call, so the property always changes and the
            // bound view redraws.
            MultiLineChart = new LineChart { Series = series };
            // These flags read the static SelectedGender, which raises no notification of its own,
            // so they are raised here.
            RaisePropertyChanged(nameof(IsFeMale));
            RaisePropertyChanged(nameof(IsMale));
            RaisePropertyChanged(nameof(IsUndifined));
        }

        private static List<(string, Gender, string, float[])> ReadPercentiles()
        {
            // The resource name must match the embedded file's path in the assembly; if the stream
            // is null, StreamReader throws and the static initializer fails.
            using var reader = new StreamReader(typeof(DataChartViewModelBase).Assembly.GetManifestResourceStream("CalmeTor.Core.Resources.Percentiles.csv"));
            // The first two lines are skipped as headers, and blank lines are dropped. Each line
            // is measure;gender;name;values. The gender must spell an enum member exactly, and the
            // values must use a dot as the decimal separator.
            return reader.ReadToEnd().Split('\n').Skip(2).Where(l => l.Trim().Length > 0).Select(l => l.Trim().Split(';'))
                .Select(c => (c[0], (Gender)Enum.Parse(typeof(Gender), c[1]), c[2], c.Skip(3).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()))
                .ToList();
        }
    }

    /// <summary>The weight chart (kg); its measurements are the child's documented weights.</summary>
    public class WeightChartViewModel : DataChartViewModelBase
    {
        protected override string Measure => "weight";

        public string Gewichtskurven => "Gewichtskurven";

        /// <summary>
        /// Counts the request's measurements, which are the child's documented weights in kg.
        /// </summary>
        public string ListHeaderText => Request.Measurements.Count == 0 ? "Noch kein Gewicht dokumentiert." : $"{Request.Measurements.Count} Messungen";
    }

    /// <summary>The sample and empty charts of girls and boys.</summary>
    public class DocumentationViewModel : MvxViewModel
    {
        public DocumentationViewModel(IMvxNavigationService navigationService)
        {
            Task Show<TViewModel>(DataChartViewModelBase.Gender gender, string measure, bool sample) where TViewModel : DataChartViewModelBase
            {
                // Set before navigating because Prepare reads the static gender to pick the
                // percentiles.
                DataChartViewModelBase.SelectedGender = gender;
                // No documentation is passed, so these charts are only shown, never stored; the
                // birth lies twelve months back to match the sample.
                return navigationService.Navigate<TViewModel, DataChartRequest>(new DataChartRequest(DateTime.Today.AddMonths(-12), sample ? Sample(gender, measure) : new List<(DateTime, decimal)>()));
            }

            MockMaleWeightChartCommand = new MvxAsyncCommand(() => Show<WeightChartViewModel>(DataChartViewModelBase.Gender.Male, "weight", true));
            MockFemaleWeightChartCommand = new MvxAsyncCommand(() => Show<WeightChartViewModel>(DataChartViewModelBase.Gender.FeMale, "weight", true));
            EmptyMaleWeightChartCommand = new MvxAsyncCommand(() => Show<WeightChartViewModel>(DataChartViewModelBase.Gender.Male, "weight", false));
            MockMaleHeightChartCommand = new MvxAsyncCommand(() => Show<HeightChartViewModel>(DataChartViewModelBase.Gender.Male, "length", true));
            MockFemaleHeightChartCommand = new MvxAsyncCommand(() => Show<HeightChartViewModel>(DataChartViewModelBase.Gender.FeMale, "length", true));
            EmptyMaleHeightChartCommand = new MvxAsyncCommand(() => Show<HeightChartViewModel>(DataChartViewModelBase.Gender.Male, "length", false));
        }

        public IMvxAsyncCommand MockMaleWeightChartCommand { get; }
        public IMvxAsyncCommand MockFemaleWeightChartCommand { get; }
        public IMvxAsyncCommand EmptyMaleWeightChartCommand { get; }
        public IMvxAsyncCommand MockMaleHeightChartCommand { get; }
        public IMvxAsyncCommand MockFemaleHeightChartCommand { get; }
        public IMvxAsyncCommand EmptyMaleHeightChartCommand { get; }

        /// <summary>A sample child born a year ago, measured at birth and every third month: a little above the median.</summary>
        private static IEnumerable<(DateTime, decimal)> Sample(DataChartViewModelBase.Gender gender, string measure)
        {
            var birth = DateTime.Today.AddMonths(-12);
            var median = measure == "weight"
                ? (gender == DataChartViewModelBase.Gender.Male ? new[] { 3.3m, 6.4m, 7.9m, 8.9m, 9.6m } : new[] { 3.2m, 5.8m, 7.3m, 8.2m, 8.9m })
                : (gender == DataChartViewModelBase.Gender.Male ? new[] { 49.9m, 61.4m, 67.6m, 72.0m, 75.7m } : new[] { 49.1m, 59.8m, 65.7m, 70.1m, 74.0m });
            // Five medians at months 0, 3, 6, 9 and 12, each raised by 3% and rounded to one
            // decimal; for example, 3.3 kg × 1.03 = 3.399, which rounds to 3.4 kg.
            return median.Select((m, i) => (birth.AddMonths(3 * i), Math.Round(m * 1.03m, 1)));
        }
    }
}

namespace CalmeTor.Core.Documentation.DataCharts.ViewModels
{
    /// <summary>A length measurement in the list of the growth chart; changed or new, it waits to be saved.</summary>
    public class MeasurementEntry : MvxNotifyPropertyChanged
    {
        private DateTime _dateOfMeasurement;
        private string _measurement;
        private bool _isSaved;

        public Guid Id { get; set; }

        public DateTime DateOfMeasurement
        {
            get => _dateOfMeasurement;
            set
            {
                // SetProperty returns true only on a real change, so setting the same value keeps
                // the entry saved.
                if (SetProperty(ref _dateOfMeasurement, value))
                {
                    IsSaved = false;
                }
            }
        }

        public string Measurement
        {
            get => _measurement;
            set
            {
                if (SetProperty(ref _measurement, value))
                {
                    IsSaved = false;
                }
            }
        }

        public bool IsSaved
        {
            get => _isSaved;
            set
            {
                // EditSaveText is raised on every set, whether the value changed or not.
                SetProperty(ref _isSaved, value);
                RaisePropertyChanged(nameof(EditSaveText));
            }
        }

        public string EditSaveText => IsSaved ? "Gespeichert" : General.Save;
    }

    /// <summary>The growth chart (cm) with the list of the child's length measurements: added, changed and saved, deleted; kept by date.</summary>
    public class HeightChartViewModel : DataChartViewModelBase
    {
        private readonly Func<DatabaseContext> _databaseFactory;
        private readonly IAlertsService _alertsService;

        public HeightChartViewModel(Func<DatabaseContext> databaseFactory, IAlertsService alertsService)
        {
            _databaseFactory = databaseFactory;
            _alertsService = alertsService;
            // A new entry has an empty Id and is unsaved, so it stays out of the chart until it is
            // saved.
            AddDataEntryCommand = new MvxCommand(() => DataEntries.Add(new MeasurementEntry { DateOfMeasurement = DateTime.Today }));
            EditSaveCommand = new MvxAsyncCommand<MeasurementEntry>(SaveAsync);
            DeleteCommand = new MvxAsyncCommand<MeasurementEntry>(async entry =>
            {
                // Removed from the list first; an entry that was never saved has an empty Id,
                // which matches no stored row.
                DataEntries.Remove(entry);
                await Store(connection => connection.Delete<ChildMeasurement>(entry.Id));
                Update();
            });
        }

        protected override string Measure => "length";

        public ObservableCollection<MeasurementEntry> DataEntries { get; } = new ObservableCollection<MeasurementEntry>();
        public bool IsBorn => Request.Birth != null;
        public string ListHeaderText => IsBorn ? "Messungen" : "Die Messungen beginnen mit der Geburt.";

        public IMvxCommand AddDataEntryCommand { get; }
        public IMvxAsyncCommand EditSaveCommand { get; }
        public IMvxAsyncCommand DeleteCommand { get; }

        /// <summary>A documented child's measurements are read from the database, a sample's are given.</summary>
        public override async Task Initialize()
        {
            var documentation = Request.Documentation;
            // Sample values get fresh ids only for the list; for a documented child, the rows read
            // are those of this case and child number.
            var measurements = documentation == null ? Request.Measurements.Select(m => (Guid.NewGuid(), m.Item1, m.Item2)).ToList() : await Task.Run(() =>
            {
                using var database = _databaseFactory();
                return database.Connection.Table<ChildMeasurement>().Where(m => m.MedicalCaseId == documentation.MedicalCase.Id && m.Child == documentation.Child).ToList()
                    .Select(m => (m.Id, m.DateOfMeasurement, m.Measurement)).ToList();
            });
            foreach (var (id, date, value) in measurements.OrderBy(m => m.Item2))
            {
                // In the object initializer the date and value setters clear IsSaved, so IsSaved =
                // true has to come after them.
                DataEntries.Add(new MeasurementEntry { Id = id, DateOfMeasurement = date, Measurement = value.ToString(CultureInfo.CurrentCulture), IsSaved = true });
            }
            Update();
        }

        private async Task SaveAsync(MeasurementEntry entry)
        {
            // Parsed in the current culture, as the list shows it; a value that does not parse, or
            // is zero or less, raises an alert and leaves the entry unsaved.
            if (!decimal.TryParse(entry.Measurement, NumberStyles.Number, CultureInfo.CurrentCulture, out var value) || value <= 0)
            {
                await _alertsService.DisplayAlertAsync("Messung", "Bitte die Länge in cm eingeben.", General.Ok);
                return;
            }
            // The id is created on the first save, so later saves of the same entry replace its
            // row through InsertOrReplace instead of adding another.
            entry.Id = entry.Id == Guid.Empty ? Guid.NewGuid() : entry.Id;
            var documentation = Request.Documentation;
            // For a sample this lambda never runs, so the null documentation is never read.
            await Store(connection => connection.InsertOrReplace(new ChildMeasurement
            {
                Id = entry.Id, MedicalCaseId = documentation.MedicalCase.Id, Child = documentation.Child, DateOfMeasurement = entry.DateOfMeasurement, Measurement = value,
            }));
            entry.IsSaved = true;
            // A changed date can move the entry, so the list is rebuilt in date order.
            var ordered = DataEntries.OrderBy(e => e.DateOfMeasurement).ToList();
            DataEntries.Clear();
            ordered.ForEach(DataEntries.Add);
            Update();
        }

        /// <summary>A documented child's measurements are stored; a sample's only shown.</summary>
        private Task Store(Action<SQLite.SQLiteConnection> change) => Request.Documentation == null ? Task.CompletedTask : Task.Run(() =>
        {
            // Each change opens and disposes its own database context on a worker thread.
            using var database = _databaseFactory();
            change(database.Connection);
        });

        /// <summary>The chart follows the saved measurements.</summary>
        private void Update()
        {
            Request.Measurements.Clear();
            // Only saved entries reach the chart; their text either passed the current-culture
            // parse in SaveAsync or was written in that culture by Initialize, so Parse accepts
            // it.
            Request.Measurements.AddRange(DataEntries.Where(e => e.IsSaved).Select(e => (e.DateOfMeasurement, decimal.Parse(e.Measurement, CultureInfo.CurrentCulture))));
            PrepareDiagramInfo(SelectedGender);
        }
    }
}
