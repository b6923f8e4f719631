/*
 * Builds and edits the documentation of one medical case in one visit. AllMioViewModel takes a
 * DocumentationRequest in Prepare, then LoadMioDataData reads the case's values, children and
 * encounters and creates tiles for the requested group's catalogue fields (one per child for child
 * fields). Each tile holds its value as text and the value from the latest earlier visit. Tiles
 * call back into their owner through BaseViewModel for info, history, charts and opening pages.
 * SaveMio appends one row per changed tile, and EnumMultipleChoiceViewModel returns chosen choices
 * joined by ", ".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Models;
using CalmeTor.Core.Models.Documentation;
using CalmeTor.Core.Documentation.DataCharts.ViewModels;
using CalmeTor.Core.Services;
using CalmeTor.Core.ViewModels.BaseClasses;
using CalmeTor.Core.ViewModels.Documentation.DataChart;
using CalmeTor.Core.ViewModels.Contacts;
using HCalmeTor.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace CalmeTor.Core.ViewModels.Documentation.Mios
{
    /// <summary>A documentation page that saves its fields and opens what a field leads to.</summary>
    public abstract class BaseViewModel : MvxViewModel<DocumentationRequest>
    {
        /// <summary>
        /// Both are set by the derived class; MultipleChoiceEnumTile,
        /// ConsultingTopicsListButtonTile and PdfViewerTile pass themselves as the parameter when
        /// they execute OpenCommand.
        /// </summary>
        public IMvxAsyncCommand SaveCommand { get; protected set; }
        public IMvxAsyncCommand OpenCommand { get; protected set; }

        /// <summary>
        /// Tiles keep a reference to their owner and route their info, history and chart buttons
        /// through these three methods.
        /// </summary>
        public abstract Task ShowInfoAsync(MioTile tile);
        public abstract Task ShowHistoryAsync(MioTile tile);
        public abstract Task ShowStatisticsAsync(MioTile tile);
    }

    /// <summary>A choice of a field, checked or not.</summary>
    public class CheckedItem : MvxNotifyPropertyChanged
    {
        private bool _isChecked;

        public string Text { get; set; }
        /// <summary>
        /// Index of the choice within the field's choice list, set when the items are built.
        /// </summary>
        public int Position { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        /// <summary>
        /// Lets a list control show the choice by its text.
        /// </summary>
        public override string ToString() => Text;
    }

    /// <summary>A documentation field as the page shows it: its value (kept as text), its value in the visit before, info and history.</summary>
    public abstract class MioTile : MvxNotifyPropertyChanged
    {
        private string _value;
        private string _savedValue;

        /// <summary>
        /// Value and saved value start equal, so a new tile is not dirty; the base constructor does
        /// not call OnValueChanged, so tiles that mirror Value into other state must sync
        /// themselves.
        /// </summary>
        protected MioTile(DocumentationField field, BaseViewModel owner, string value, string lastValue)
        {
            Field = field;
            _value = _savedValue = value;
            LastValue = lastValue;
            ShowInfoCommand = new MvxAsyncCommand(() => owner.ShowInfoAsync(this));
            ShowHistoryCommand = new MvxAsyncCommand(() => owner.ShowHistoryAsync(this));
        }

        public DocumentationField Field { get; }
        public string MioPropertyNameGerman => Field.Name;
        public string LastValue { get; }
        public IList<string> SuggestionList => Field.Choices;

        public string Value
        {
            get => _value;
            set
            {
                // Blank input is stored as null, so clearing a field later saves a null value;
                // e.g. entering "  " on a tile holding "x" stores null and makes it dirty.
                // OnValueChanged runs only when SetProperty reports a real change.
                if (SetProperty(ref _value, string.IsNullOrWhiteSpace(value) ? null : value))
                {
                    OnValueChanged();
                }
            }
        }

        /// <summary>Changed since it was read or saved.</summary>
        public bool IsDirty => _value != _savedValue;

        public IMvxAsyncCommand ShowInfoCommand { get; }
        public IMvxAsyncCommand ShowHistoryCommand { get; }

        /// <summary>
        /// Called after a successful insert so the current text becomes the new baseline for
        /// IsDirty.
        /// </summary>
        public void MarkSaved() => _savedValue = _value;

        /// <summary>
        /// Goes through the Value setter, so notifications and OnValueChanged fire as for a user
        /// edit.
        /// </summary>
        public void Revert() => Value = _savedValue;

        /// <summary>
        /// Raises change for every property, so derived views such as BoolVal, DateVal or TimeVal
        /// refresh along with Value.
        /// </summary>
        protected virtual void OnValueChanged() => RaiseAllPropertiesChanged();
    }

    public class LabelTile : MioTile
    {
        public LabelTile(DocumentationField field, BaseViewModel owner, string value, string lastValue) : base(field, owner, value, lastValue) { }
    }

    public class BaseTextTile : MioTile
    {
        public BaseTextTile(DocumentationField field, BaseViewModel owner, string value, string lastValue) : base(field, owner, value, lastValue) { }
    }

    public class TextMultilineTile : MioTile
    {
        public TextMultilineTile(DocumentationField field, BaseViewModel owner, string value, string lastValue) : base(field, owner, value, lastValue) { }
    }

    public class IntTile : MioTile
    {
        public IntTile(DocumentationField field, BaseViewModel owner, string value, string lastValue) : base(field, owner, value, lastValue) { }
    }

    public class PhoneNumberTile : MioTile
    {
        public PhoneNumberTile(DocumentationField field, BaseViewModel owner, string value, string lastValue) : base(field, owner, value, lastValue) { }
    }

    /// <summary>Yes or no, kept as "ja" or "nein".</summary>
    public class BoolTile : MioTile
    {
        public BoolTile(DocumentationField field, BaseViewModel owner, string value, string lastValue) : base(field, owner, value, lastValue) { }

        public bool BoolVal
        {
            // Any text other than "ja", null included, reads as false; writing false stores
            // "nein", not null.
            get => Value == "ja";
            set => Value = value ? "ja" : "nein";
        }
    }

    public class DateTile : MioTile
    {
        public DateTile(DocumentationField field, BaseViewModel owner, string value, string lastValue) : base(field, owner, value, lastValue) { }

        public DateTime? DateVal
        {
            // Only text in exactly the two-digit day, two-digit month, four-digit year form
            // parses; anything else, or null, reads as null. The setter writes the same form, and
            // a null date clears the value.
            get => DateTime.TryParseExact(Value, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : (DateTime?)null;
            set => Value = value?.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }
    }

    public class TimeTile : MioTile
    {
        public TimeTile(DocumentationField field, BaseViewModel owner, string value, string lastValue) : base(field, owner, value, lastValue) { }

        public TimeSpan? TimeVal
        {
            // "08:30" reads as 8 h 30 min; null or text that does not match the
            // hours-colon-minutes form reads as null, and a null time clears the value.
            get => TimeSpan.TryParseExact(Value, @"hh\:mm", CultureInfo.InvariantCulture, out var time) ? time : (TimeSpan?)null;
            set => Value = value?.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>One of the field's choices.</summary>
    public class ComboboxTile : MioTile
    {
        public ComboboxTile(DocumentationField field, BaseViewModel owner, string value, string lastValue) : base(field, owner, value, lastValue) { }

        public IList<string> Selections => Field.Choices;

        public string Selection
        {
            get => Value;
            set => Value = value;
        }
    }

    /// <summary>Several of the field's choices, kept as a list.</summary>
    public class MultiChoiceTile : MioTile
    {
        /// <summary>
        /// Must match the separator EnumMultipleChoiceViewModel uses, since both split and join the
        /// same stored text.
        /// </summary>
        private const string Separator = ", ";

        public MultiChoiceTile(DocumentationField field, BaseViewModel owner, string value, string lastValue) : base(field, owner, value, lastValue)
        {
            // Built from the field's choices in order; Selections must exist before OnValueChanged
            // runs, which is why the sync is called here rather than from the base constructor.
            Selections = field.Choices.Select((c, i) => new CheckedItem { Text = c, Position = i }).ToList();
            // Checks the items matching the loaded value before the handlers below are attached,
            // so this first sync does not write Value back.
            OnValueChanged();
            foreach (var item in Selections)
            {
                // A change on any item rebuilds Value from all checked items in choice order; e.g.
                // checking A and C of A, B, C stores "A, C". An equal value does not call
                // OnValueChanged again, since SetProperty reports no change.
                item.PropertyChanged += (s, e) => Value = string.Join(Separator, Selections.Where(c => c.IsChecked).Select(c => c.Text));
            }
        }

        public List<CheckedItem> Selections { get; }

        protected override void OnValueChanged()
        {
            // A null value checks nothing; otherwise an item is checked exactly when its text is
            // one of the parts, e.g. "A, C" checks A and C and clears B.
            var chosen = Value?.Split(new[] { Separator }, StringSplitOptions.None) ?? new string[0];
            Selections.ForEach(c => c.IsChecked = chosen.Contains(c.Text));
        }
    }

    /// <summary>One of the field's choices, shown as a list with the chosen one checked.</summary>
    public class PickerRadioTile : MioTile
    {
        public PickerRadioTile(DocumentationField field, BaseViewModel owner, string value, string lastValue) : base(field, owner, value, lastValue) { }

        /// <summary>
        /// Rebuilt on every read, so the checked item follows the current Value; changes made to
        /// these items are not written back.
        /// </summary>
        public List<CheckedItem> Selections => Field.Choices.Select((c, i) => new CheckedItem { Text = c, Position = i, IsChecked = c == Value }).ToList();

        public object Selection
        {
            get => Value;
            // Stores whatever the picker hands over as text; a null selection clears the value.
            set => Value = value?.ToString();
        }
    }

    /// <summary>Several of the field's choices, chosen on a page of their own.</summary>
    public class MultipleChoiceEnumTile : MioTile
    {
        public MultipleChoiceEnumTile(DocumentationField field, BaseViewModel owner, string value, string lastValue) : base(field, owner, value, lastValue)
        {
            // Delegates to the owner's OpenCommand with this tile, which opens the choice page and
            // stores what it returns.
            OpenCommand = new MvxAsyncCommand(() => owner.OpenCommand.ExecuteAsync(this));
        }

        /// <summary>
        /// Shows a placeholder word after the field name while no value is set.
        /// </summary>
        public string ValueDescription => $"{Field.Name}: {Value ?? "auswählen"}";
        public IMvxAsyncCommand OpenCommand { get; }
    }

    /// <summary>Two numbers joined by the field's separator, with its unit (e.g. 120/80 mmHg); a child's weight or length shows its growth chart.</summary>
    public class TextFormatedTile : MioTile
    {
        public TextFormatedTile(DocumentationField field, BaseViewModel owner, string value, string lastValue) : base(field, owner, value, lastValue)
        {
            // A fifth choice marks a field with a chart; with four or fewer choices the command
            // stays null.
            ShowStatisticsCommand = field.Choices.Length > 4 ? new MvxAsyncCommand(() => owner.ShowStatisticsAsync(this)) : null;
        }

        public IMvxAsyncCommand ShowStatisticsCommand { get; }
        /// <summary>
        /// The choices hold, in order: separator, length of the first number, length of the second
        /// number, unit and, optionally, the chart kind; int.Parse throws when a length is not a
        /// number.
        /// </summary>
        public string Seperator => Field.Choices[0];
        public int LenghtOfFirstpart => int.Parse(Field.Choices[1]);
        public int LenghtOfSecondpart => int.Parse(Field.Choices[2]);
        public string Scale => Field.Choices[3];
        public string DisplayValue => Value;
    }

    /// <summary>A child of the case, whose own documentation opens from here.</summary>
    public class ChildTileWrapper : MioTile
    {
        /// <summary>
        /// Starts with no value and no last value; OpenAsync uses the wrapped child's number to
        /// open that child's page.
        /// </summary>
        public ChildTileWrapper(DocumentationField field, BaseViewModel owner, Child child) : base(field, owner, null, null)
        {
            MioTile = child;
        }

        public Child MioTile { get; }
    }

    /// <summary>A text to read: its info text shows on a tap.</summary>
    public class InfoButtonTile : MioTile
    {
        public InfoButtonTile(DocumentationField field, BaseViewModel owner) : base(field, owner, null, null)
        {
            // Shows the info text through the same owner method as the info button of other tiles.
            ShowMessageCommand = new MvxAsyncCommand(() => owner.ShowInfoAsync(this));
        }

        public IMvxAsyncCommand ShowMessageCommand { get; }
    }

    /// <summary>The list of consulting topics (the field's choices), shown on a tap.</summary>
    public class ConsultingTopicsListButtonTile : MioTile
    {
        public ConsultingTopicsListButtonTile(DocumentationField field, BaseViewModel owner) : base(field, owner, null, null)
        {
            // Goes through the owner's OpenCommand, where OpenAsync shows the choices one per
            // line.
            ShowtopicslistCommand = new MvxAsyncCommand(() => owner.OpenCommand.ExecuteAsync(this));
        }

        public IMvxAsyncCommand ShowtopicslistCommand { get; }
    }

    /// <summary>A PDF document shipped with the app (the field's first choice), opened by its button.</summary>
    public class PdfViewerTile : MioTile
    {
        public PdfViewerTile(DocumentationField field, BaseViewModel owner) : base(field, owner, null, null)
        {
            // OpenAsync copies the embedded resource named by the first choice into app data and
            // opens the copy externally.
            ButtonOnClickedCommand = new MvxAsyncCommand(() => owner.OpenCommand.ExecuteAsync(this));
        }

        public string Name => Field.Name;
        public IMvxAsyncCommand ButtonOnClickedCommand { get; }
    }

    public class BlobTile : MioTile
    {
        public BlobTile(DocumentationField field, BaseViewModel owner) : base(field, owner, null, null) { }
    }

    /// <summary>The fields of a section; a tap on its title folds it.</summary>
    public class MioGroup : List<MioTile>
    {
        /// <summary>
        /// A folded section still appears with its title but holds no tiles, so only its header
        /// shows.
        /// </summary>
        public MioGroup(string title, bool isExpanded, IEnumerable<MioTile> tiles) : base(isExpanded ? tiles : Enumerable.Empty<MioTile>())
        {
            Title = title;
            StateIcon = isExpanded ? "Pfeil_oben_Icon_sw.png" : "Pfeil_unten_Icon_sw.png";
        }

        public string Title { get; }
        public string StateIcon { get; }
    }

    /// <summary>The fields of a documentation area in a visit, by section and searchable; saved on "Speichern" and when the page is left.</summary>
    public class AllMioViewModel : BaseViewModel, IViewModelWithDirtyFlag
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly Func<DatabaseContext> _databaseFactory;
        private readonly IAlertsService _alertsService;
        private readonly IOptionsService _optionsService;
        private readonly IExternalApplicationsService _externalApplicationsService;
        /// <summary>
        /// Titles of folded sections; kept across refiltering so a new search does not reopen them.
        /// </summary>
        private readonly HashSet<string> _folded = new HashSet<string>();
        private DocumentationRequest _request;
        private List<MioTile> _tiles;
        /// <summary>
        /// Every stored value of the case, for all children and visits; SaveMio appends to it, so
        /// history and last values include new saves without a reload.
        /// </summary>
        private List<DocumentationValue> _values = new List<DocumentationValue>();
        private List<Child> _children;
        private List<Encounter> _encounters;
        private string _searchTerm;
        private IList<MioGroup> _groupedMioEntries = new List<MioGroup>();

        public AllMioViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, IAlertsService alertsService, IOptionsService optionsService,
            IExternalApplicationsService externalApplicationsService)
        {
            _externalApplicationsService = externalApplicationsService;
            _navigationService = navigationService;
            _databaseFactory = databaseFactory;
            _alertsService = alertsService;
            _optionsService = optionsService;
            // Saves and then shows the toast, even when nothing changed and SaveMio returned
            // early.
            SaveCommand = new MvxAsyncCommand(async () =>
            {
                await SaveMio();
                alertsService.DisplayToast("Gespeichert");
            });
            OpenCommand = new MvxAsyncCommand<MioTile>(OpenAsync);
            // Toggles the section title: Remove fails for an unfolded section, which is then
            // added; the groups are rebuilt right away.
            RefreshItemsCommand = new MvxCommand<MioGroup>(group =>
            {
                if (!_folded.Remove(group.Title))
                {
                    _folded.Add(group.Title);
                }
                ApplyFilter();
            });
        }

        /// <summary>
        /// Child 0 shows the group alone; any other number is appended, e.g. group "X" with child 2
        /// gives "X 2".
        /// </summary>
        public string Header => _request.Child == 0 ? _request.Group : $"{_request.Group} {_request.Child}";
        public string Text => $"{_request.Header}, {_request.Text}";
        public string EncounterText => _request.EncounterText;

        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                // Each change of the term refilters at once.
                if (SetProperty(ref _searchTerm, value))
                {
                    ApplyFilter();
                }
            }
        }

        public IList<MioGroup> GroupedMioEntries
        {
            get => _groupedMioEntries;
            private set => SetProperty(ref _groupedMioEntries, value);
        }

        public IMvxCommand RefreshItemsCommand { get; }

        /// <summary>
        /// Trim drops the joining space when either name is empty.
        /// </summary>
        private string Midwife => $"{_optionsService.GetOption(OptionIdentifiers.FirstName)} {_optionsService.GetOption(OptionIdentifiers.LastName)}".Trim();

        /// <summary>
        /// Must run before any other member, since nearly all of them read _request.
        /// </summary>
        public override void Prepare(DocumentationRequest parameter) => _request = parameter;

        /// <summary>Reads the fields' values once: each field's value in this visit, and its value in the latest visit before it.</summary>
        public async Task LoadMioDataData()
        {
            // _tiles is set before the first await, so a second call made while loading returns at
            // once instead of adding tiles twice.
            if (_tiles != null)
            {
                return;
            }
            _tiles = new List<MioTile>();
            // The three queries run on a pool thread with their own context, which is disposed
            // inside the task; the results come back as one tuple.
            var (values, children, encounters) = await Task.Run(() =>
            {
                using var database = _databaseFactory();
                return (database.Connection.Table<DocumentationValue>().Where(v => v.MedicalCaseId == _request.MedicalCase.Id).ToList(),
                    database.Connection.Children(_request.MedicalCase), database.Connection.Table<Encounter>().Where(e => e.MedicalCaseId == _request.MedicalCase.Id).ToList());
            });
            (_values, _children, _encounters) = (values, children, encounters);
            // Maps each visit that began strictly before this one to its start; this visit and
            // later ones are left out of last-value lookups.
            var before = encounters.Where(e => e.From < _request.Encounter.From).ToDictionary(e => e.Id, e => e.From);
            foreach (var field in DocumentationCatalogue.Fields.Where(f => f.Group == _request.Group))
            {
                var history = History(field).ToList();
                // History is newest first, so this is the latest value saved in this visit, or
                // null if none.
                var value = history.FirstOrDefault(v => v.EncounterId == _request.Encounter.Id)?.Value;
                // Ranks earlier values by the start of their visit, not by save time: with visit A
                // before visit B, a value from B wins even if saved after one from A. Ties within
                // a visit keep the newest save first, since OrderByDescending is stable.
                var lastValue = history.Where(v => before.ContainsKey(v.EncounterId)).OrderByDescending(v => before[v.EncounterId]).FirstOrDefault()?.Value;
                // A child field becomes one tile per child of the case, with no value; every other
                // field becomes a single tile from CreateTile.
                _tiles.AddRange(field.Kind == FieldKind.Child
                    ? children.Select(c => (MioTile)new ChildTileWrapper(field, this, c))
                    : new[] { CreateTile(field, value, lastValue) });
            }
            ApplyFilter();
        }

        /// <summary>
        /// Kinds without their own case fall back to a plain text tile; the button kinds take no
        /// value and no last value.
        /// </summary>
        private MioTile CreateTile(DocumentationField field, string value, string lastValue) => field.Kind switch
        {
            FieldKind.Label => new LabelTile(field, this, value, lastValue),
            FieldKind.TextMultiline => new TextMultilineTile(field, this, value, lastValue),
            FieldKind.Int => new IntTile(field, this, value, lastValue),
            FieldKind.PhoneNumber => new PhoneNumberTile(field, this, value, lastValue),
            FieldKind.Bool => new BoolTile(field, this, value, lastValue),
            FieldKind.Date => new DateTile(field, this, value, lastValue),
            FieldKind.Time => new TimeTile(field, this, value, lastValue),
            FieldKind.Combobox => new ComboboxTile(field, this, value, lastValue),
            FieldKind.MultiChoice => new MultiChoiceTile(field, this, value, lastValue),
            FieldKind.PickerRadio => new PickerRadioTile(field, this, value, lastValue),
            FieldKind.MultipleChoiceEnum => new MultipleChoiceEnumTile(field, this, value, lastValue),
            FieldKind.TextFormated => new TextFormatedTile(field, this, value, lastValue),
            FieldKind.InfoButton => new InfoButtonTile(field, this),
            FieldKind.ConsultingTopicsList => new ConsultingTopicsListButtonTile(field, this),
            FieldKind.PdfViewer => new PdfViewerTile(field, this),
            _ => new BaseTextTile(field, this, value, lastValue),
        };

        /// <summary>The values saved for a field of this person, the newest first.</summary>
        private IEnumerable<DocumentationValue> History(DocumentationField field)
            => _values.Where(v => v.Field == field.Name && v.Child == _request.Child).OrderByDescending(v => v.CreatedAt);

        /// <summary>The sections with the fields whose names contain the search term; a folded section shows no fields.</summary>
        private void ApplyFilter()
            => GroupedMioEntries = _tiles
                .Where(t => string.IsNullOrWhiteSpace(SearchTerm) || t.MioPropertyNameGerman.IndexOf(SearchTerm.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0)
                .GroupBy(t => t.Field.Section)
                .Select(g => new MioGroup(g.Key, !_folded.Contains(g.Key), g)).ToList();

        /// <summary>Stores a new value for each changed field, with the midwife's name.</summary>
        public async Task SaveMio()
        {
            // Before loading, _tiles is null and counts as nothing changed.
            var changed = _tiles?.Where(t => t.IsDirty).ToList() ?? new List<MioTile>();
            if (changed.Count == 0)
            {
                return;
            }
            // One timestamp for the whole batch, so the rows of one save carry the same creation
            // time in history.
            var now = DateTime.Now;
            // Inserts new rows and never updates old ones, so every earlier value stays in
            // history; a cleared field stores a null value.
            var values = changed.Select(t => new DocumentationValue
            {
                Id = Guid.NewGuid(), MedicalCaseId = _request.MedicalCase.Id, EncounterId = _request.Encounter.Id, Child = _request.Child,
                Field = t.Field.Name, Value = t.Value, Midwife = Midwife, CreatedAt = now,
            }).ToList();
            await Task.Run(() =>
            {
                using var database = _databaseFactory();
                database.Connection.InsertAll(values);
            });
            // The in-memory list and the saved baselines change only after the insert returns; if
            // it throws, the tiles stay dirty.
            _values.AddRange(values);
            changed.ForEach(t => t.MarkSaved());
        }

        /// <summary>
        /// The title is the field name and the body is its info text.
        /// </summary>
        public override Task ShowInfoAsync(MioTile tile) => _alertsService.DisplayAlertAsync(tile.MioPropertyNameGerman, tile.Field.Info, Resources.General.Ok);

        public override Task ShowHistoryAsync(MioTile tile)
        {
            // Uses the same newest-first history, so the latest entry is on top; a null value
            // shows a deleted marker, and a visit that is not found leaves nothing after the visit
            // label.
            var items = History(tile.Field).Select(v => new HistoryItems
            {
                VisitDate = "Besuch: " + _encounters.FirstOrDefault(e => e.Id == v.EncounterId)?.FromTo,
                CreatedDate = v.CreatedAt.ToString("dd.MM.yyyy HH:mm"),
                Midwife = v.Midwife,
                ValueInserted = v.Value ?? "(gelöscht)",
            }).ToList();
            // Passes a "mode" entry of "popover" in the presentation bundle along with name, info
            // and items.
            return _navigationService.Navigate<HistoryViewModel, (string, string, IList<HistoryItems>)>((tile.MioPropertyNameGerman, tile.Field.Info, items),
                new MvxBundle(new Dictionary<string, string> { { "mode", "popover" } }));
        }

        /// <summary>A child's weight shows her weight chart with the weights of each visit (in kg); her length, the growth chart with its measurements.</summary>
        public override Task ShowStatisticsAsync(MioTile tile)
        {
            // Null when no child of the case has the request's number; the chart then gets no
            // birth date.
            var birth = _children.FirstOrDefault(c => c.Number == _request.Child)?.DateOfBirth;
            // Choices[4] exists here, because the command is only created when there are more than
            // four choices.
            if (tile.Field.Choices[4] == "length")
            {
                // The length chart is opened with an empty list of measurements and with the
                // request.
                return _navigationService.Navigate<HeightChartViewModel, DataChartRequest>(new DataChartRequest(birth, new List<(DateTime, decimal)>(), _request));
            }
            // Keeps one value per visit, the newest, since history is newest first; the first word
            // is parsed in the current culture as grams, e.g. "3500 g" gives 3.5 kg. Values that
            // fail to parse, are zero or below, or belong to an unknown visit are dropped.
            var weights = History(tile.Field).GroupBy(v => v.EncounterId).Select(g => g.First())
                .Select(v => (Visit: _encounters.FirstOrDefault(e => e.Id == v.EncounterId), Grams: decimal.TryParse(v.Value?.Split(' ')[0], out var grams) ? grams : 0))
                .Where(w => w.Visit != null && w.Grams > 0).Select(w => (w.Visit.From, w.Grams / 1000));
            return _navigationService.Navigate<WeightChartViewModel, DataChartRequest>(new DataChartRequest(birth, weights));
        }

        /// <summary>A child opens its own documentation in this visit; the topics or a PDF document show; a list of choices opens its
        /// page and takes the chosen ones.</summary>
        private async Task OpenAsync(MioTile tile)
        {
            if (tile is ConsultingTopicsListButtonTile)
            {
                await _alertsService.DisplayAlertAsync(tile.MioPropertyNameGerman, string.Join(Environment.NewLine, tile.Field.Choices), Resources.General.Ok);
            }
            else if (tile is PdfViewerTile)
            {
                // The resource name is the first choice prefixed with the resources namespace;
                // File.Create overwrites a copy left from an earlier tap.
                var path = Path.Combine(FileSystem.AppDataDirectory, tile.Field.Choices[0]);
                using (var document = GetType().Assembly.GetManifestResourceStream("CalmeTor.Core.Resources." + tile.Field.Choices[0]))
                using (var file = File.Create(path))
                {
                    await document.CopyToAsync(file);
                }
                // Opened only after the using blocks have closed the file.
                await _externalApplicationsService.OpenFileAsync(path);
            }
            else if (tile is ChildTileWrapper child)
            {
                // Unsaved edits are written before leaving, since the child's page is a separate
                // view model instance.
                await SaveMio();
                await _navigationService.Navigate<AllMioViewModel, DocumentationRequest>(
                    new DocumentationRequest(_request.MedicalCase, _request.Encounter, DocumentationGroupNames.Child, child.MioTile.Number));
            }
            else
            {
                // The choice page returns the joined choices; a null result leaves the value as it
                // was, while an empty selection comes back as an empty string, which the Value
                // setter turns into null.
                var chosen = await _navigationService.Navigate<EnumMultipleChoiceViewModel, MioTile, string>(tile);
                if (chosen != null)
                {
                    tile.Value = chosen;
                }
            }
        }

        /// <summary>
        /// True when nothing is loaded or no tile is dirty; "!= true" turns the null from _tiles?.
        /// into true.
        /// </summary>
        public bool CanINavigateToAndNotLoseInformation(object viewModel) => _tiles?.Any(t => t.IsDirty) != true;

        /// <summary>
        /// Resets each tile to its last saved text through the Value setter, so bound views
        /// refresh.
        /// </summary>
        public void RevertChanges() => _tiles?.ForEach(t => t.Revert());
    }

    /// <summary>The choices of a field to switch on and off; "Return" hands the chosen ones back.</summary>
    public class EnumMultipleChoiceViewModel : MvxViewModel<MioTile, string>
    {
        public EnumMultipleChoiceViewModel(IMvxNavigationService navigationService)
        {
            // Joins the selected choices in choice order with the same ", " separator the tiles
            // split on.
            ReturnStuffCommand = new MvxAsyncCommand(() => navigationService.Close(this, string.Join(", ", EnumElements.Where(e => e.IsSelected).Select(e => e.Value))));
        }

        public IList<EnumElement> EnumElements { get; private set; }
        public IMvxAsyncCommand ReturnStuffCommand { get; }

        public override void Prepare(MioTile parameter)
        {
            // A stored part that is not among the field's choices gets no element, so it is
            // dropped when the page returns.
            var chosen = parameter.Value?.Split(new[] { ", " }, StringSplitOptions.None) ?? new string[0];
            EnumElements = parameter.Field.Choices.Select(c => new EnumElement { Value = c, IsSelected = chosen.Contains(c) }).ToList();
        }

        public class EnumElement
        {
            public string Value { get; set; }
            public bool IsSelected { get; set; }
        }
    }
}
