/*
 * Screens for documenting a care case. DocumentationRequest carries the case, and optionally a
 * visit, an area and a child, from page to page. The case overview loads the case with its
 * patient, children and visits. A visit page shows a report of its values and opens the
 * documentation areas. The visit editors check the times and take the visit type from the birth
 * date of the case's first child. Other pages edit the case's base data and its children, list the
 * midwives and field history, choose areas, and attach and open images and documents. Print and
 * attachment commands read the current case or request through a lambda when they run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Models;
using CalmeTor.Core.Models.Documentation;
using CalmeTor.Core.Resources;
using CalmeTor.Core.Services;
using CalmeTor.Core.ViewModels.BaseClasses;
using CalmeTor.Core.ViewModels.Contacts;
using CalmeTor.Core.ViewModels.Documentation.CaseSelection;
using CalmeTor.Core.ViewModels.Documentation.Mios;
using HCalmeTor.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using SQLite;
using Xamarin.Essentials;

namespace CalmeTor.Core.ViewModels.Documentation
{
    /// <summary>What is documented: the care case (with its patient), the visit, the area and the person (0 the mother, else the child's number).</summary>
    public class DocumentationRequest
    {
        /// <summary>
        /// The defaults describe a request for the case alone: no visit, no area and person 0, the
        /// mother.
        /// </summary>
        public DocumentationRequest(MedicalCase medicalCase, Encounter encounter = null, string group = null, int child = 0)
        {
            MedicalCase = medicalCase;
            Encounter = encounter;
            Group = group;
            Child = child;
        }

        public MedicalCase MedicalCase { get; }
        public Encounter Encounter { get; }
        public string Group { get; }
        public int Child { get; }

        /// <summary>The header of the documentation pages: the patient, her care case and the visit.</summary>
        public string Header => MedicalCase.Patient?.NameWithComma;
        /// <summary>
        /// The case line of the header, taken from HeaderText of a MedicalCaseGarleLixWrapper built
        /// for this case with false.
        /// </summary>
        public string Text => new MedicalCaseGarleLixWrapper(MedicalCase, false).HeaderText;
        /// <summary>
        /// Null when the request has no visit, so the header shows no visit line.
        /// </summary>
        public string EncounterText => Encounter == null ? null : "Besuch: " + Encounter.FromTo;
    }

    /// <summary>The case overview: the patient's base data and the case data (expandable and editable), calls and mail, the visits.</summary>
    public class EncounterListViewModel : MvxViewModel<MedicalCase>, IRefreshableViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly Func<DatabaseContext> _databaseFactory;
        private MedicalCase _medicalCase;
        /// <summary>
        /// The case's children as RefreshAsync last read them; DateOfBirthChild and NameChild are
        /// derived from this list.
        /// </summary>
        private IList<Child> _children = new List<Child>();
        private IList<Encounter> _encounter = new List<Encounter>();
        /// <summary>
        /// The two expander flags only track open and closed sections; the tap commands toggle
        /// them.
        /// </summary>
        private bool _isExpandedMyExpander;
        private bool _isExpandedCaseExpander;

        public EncounterListViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, IAlertsService alertsService,
            IExternalApplicationsService externalApplicationsService, IOptionsService optionsService)
        {
            _navigationService = navigationService;
            _databaseFactory = databaseFactory;
            CancelCommand = new MvxAsyncCommand(() => navigationService.Close(this));
            MyExpanderTappedCommand = new MvxCommand(() => IsExpandedMyExpander = !IsExpandedMyExpander);
            CaseExpanderTappedCommand = new MvxCommand(() => IsExpandedCaseExpander = !IsExpandedCaseExpander);
            // The edit pages receive the displayed Patient and MedicalCase instances themselves.
            EditBaseDataCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<EditPatientDocumentationViewModel, Patient>(navigationService, Patient));
            EditMedicalCaseDataCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<EditMedicalBaseDocumentationViewModel, MedicalCase>(navigationService, MedicalCase));
            CallFirstPhoneNumberCommand = new MvxAsyncCommand(() => externalApplicationsService.DialAsync(Patient.PhoneNumber));
            CallSecondPhoneNumberCommand = new MvxAsyncCommand(() => externalApplicationsService.DialAsync(Patient.SecondPhoneNumber));
            SendMailCommand = new MvxAsyncCommand(() => externalApplicationsService.SendMailWithHintAsync(optionsService, alertsService, Patient.Email));
            // A request with the case only; the new-visit page creates the visit.
            DocumentWithNewEncounterCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<NewEncounterViewModel, DocumentationRequest>(navigationService, new DocumentationRequest(MedicalCase)));
            SelectEncounterCommand = new MvxAsyncCommand<Encounter>(encounter =>
                this.NavigateAndRefresh<EncounterNavigateFromViewModel, DocumentationRequest>(navigationService, new DocumentationRequest(MedicalCase, encounter)));
            // Opens the page of older documentations from the DataChart namespace, with no
            // parameter.
            ShowOldDocumentationsCommand = new MvxAsyncCommand(() => navigationService.Navigate<DataChart.DocumentationViewModel>());
            ShowPractitonerInfoCommand = new MvxAsyncCommand(() => navigationService.Navigate<PractitionerListViewModel, MedicalCase>(MedicalCase));
            (PrintAllCommand, PrintOverviewCommand) = DocumentationPrint.Commands(databaseFactory, externalApplicationsService, () => MedicalCase);
            // The plain print command prints everything, as PrintAllCommand does.
            PrintCommand = PrintAllCommand;
        }

        public MedicalCase MedicalCase
        {
            get => _medicalCase;
            // Almost every displayed value is derived from the case, so a new case raises all
            // properties instead of listing them.
            private set
            {
                _medicalCase = value;
                RaiseAllPropertiesChanged();
            }
        }

        private Patient Patient => MedicalCase.Patient;

        public string Title => Patient?.Name;

        public bool IsExpandedMyExpander
        {
            get => _isExpandedMyExpander;
            set => SetProperty(ref _isExpandedMyExpander, value);
        }

        public bool IsExpandedCaseExpander
        {
            get => _isExpandedCaseExpander;
            set => SetProperty(ref _isExpandedCaseExpander, value);
        }

        public string StreetAndNumber => Patient?.Street;
        public string CityAndPlz => $"{Patient?.PostalCode} {Patient?.City}".Trim();
        public string Country => Patient?.Country?.Name;
        public string Phone => Patient?.PhoneNumber;
        public string Mobile => Patient?.SecondPhoneNumber;
        public string Email => Patient?.Email;
        public string Birthday => Patient?.Birthday?.ToString("dd.MM.yyyy");

        public string CalculatedDueDate => MedicalCase?.ChildEstimatedDate?.ToString("dd.MM.yyyy");
        /// <summary>
        /// Only the first child's birth date is shown, while the names of all children are joined;
        /// for example twins named "Anna" and blank give "Anna".
        /// </summary>
        public string DateOfBirthChild => _children.FirstOrDefault()?.DateOfBirth?.ToString("dd.MM.yyyy");
        public string NameChild => string.Join(", ", _children.Select(c => c.Name).Where(n => !string.IsNullOrWhiteSpace(n)));
        /// <summary>
        /// Same format as on the patient card: Gravidity 2 and Parity 1 give "G2 / P1", and both
        /// null give null.
        /// </summary>
        public string GravidaPara => MedicalCase?.Gravidity == null && MedicalCase?.Parity == null ? null : $"G{MedicalCase.Gravidity} / P{MedicalCase.Parity}";
        public string Comment => MedicalCase?.Comment;

        /// <summary>
        /// Example: three visits give "Besuche (3)".
        /// </summary>
        public string HeadLineForList => _encounter.Count == 0 ? "Noch keine Besuche" : $"Besuche ({_encounter.Count})";

        public IList<Encounter> Encounter
        {
            get => _encounter;
            private set
            {
                // HeadLineForList counts this list, so it is raised along with it.
                SetProperty(ref _encounter, value);
                RaisePropertyChanged(nameof(HeadLineForList));
            }
        }

        public IMvxAsyncCommand CancelCommand { get; }
        public IMvxCommand MyExpanderTappedCommand { get; }
        public IMvxCommand CaseExpanderTappedCommand { get; }
        public IMvxAsyncCommand EditBaseDataCommand { get; }
        public IMvxAsyncCommand EditMedicalCaseDataCommand { get; }
        public IMvxAsyncCommand CallFirstPhoneNumberCommand { get; }
        public IMvxAsyncCommand CallSecondPhoneNumberCommand { get; }
        public IMvxAsyncCommand SendMailCommand { get; }
        public IMvxAsyncCommand DocumentWithNewEncounterCommand { get; }
        public IMvxAsyncCommand SelectEncounterCommand { get; }
        public IMvxAsyncCommand PrintCommand { get; }
        public IMvxAsyncCommand PrintAllCommand { get; }
        public IMvxAsyncCommand PrintOverviewCommand { get; }
        public IMvxAsyncCommand ShowPractitonerInfoCommand { get; protected set; }
        public IMvxAsyncCommand ShowOldDocumentationsCommand { get; }

        /// <summary>
        /// Only keeps the case; its Id is all RefreshAsync needs.
        /// </summary>
        public override void Prepare(MedicalCase parameter) => _medicalCase = parameter;

        public override Task Initialize() => RefreshAsync();

        /// <summary>Reads the case with its patient, its children and its visits (the newest first) again.</summary>
        public async Task RefreshAsync()
        {
            // The Id is copied before the worker thread starts, and one connection reads the case
            // with its patient, the children and the visits. The list of children is stored before
            // MedicalCase is assigned, because that setter raises every property, and the child
            // lines must already read the new list. Index 0 becomes the case's FirstChild.
            var id = MedicalCase.Id;
            var (medicalCase, children, encounters) = await Task.Run(() =>
            {
                using var database = _databaseFactory();
                var connection = database.Connection;
                var found = connection.WithPatient(connection.Find<MedicalCase>(id));
                return (found, connection.Children(found), connection.Table<Encounter>().Where(e => e.MedicalCaseId == id).OrderByDescending(e => e.From).ToList());
            });
            medicalCase.FirstChild = children[0];
            _children = children;
            MedicalCase = medicalCase;
            Encounter = encounters;
        }
    }

    /// <summary>One visit: its time and type, its report, documenting with it and changing its date and times.</summary>
    public class EncounterNavigateFromViewModel : MvxViewModel<DocumentationRequest, bool>
    {
        private readonly IMvxNavigationService _navigationService;
        private DocumentationRequest _request;

        public EncounterNavigateFromViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, IAlertsService alertsService,
            IExternalApplicationsService externalApplicationsService)
        {
            _navigationService = navigationService;
            (PrintAllCommand, PrintOverviewCommand) = DocumentationPrint.Commands(databaseFactory, externalApplicationsService, () => _request.MedicalCase);
            PrintCommand = PrintAllCommand;
            ShowBlobDataCommand = BlobListViewModel.ShowCommand(navigationService, databaseFactory, alertsService, () => _request);
            // Closing reports true to the overview.
            CancelCommand = new MvxAsyncCommand(() => navigationService.Close(this, true));
            // Loads the case's current values and keeps those of this visit. With none, a fixed
            // sentence is shown; otherwise there is one line per value, and values for a child are
            // prefixed with the child's number. Example: value "3200" of field F for child 2 reads
            // "Kind 2: F: 3200"; a value for the mother has no prefix.
            EncounterReportAsyncCommand = new MvxAsyncCommand(async () =>
            {
                var values = await Task.Run(() =>
                {
                    using var database = databaseFactory();
                    return database.Connection.CurrentValues(_request.MedicalCase.Id).Where(v => v.EncounterId == _request.Encounter.Id).ToList();
                });
                var report = values.Count == 0 ? "In diesem Besuch ist noch nichts dokumentiert."
                    : string.Join(Environment.NewLine, values.Select(v => $"{(v.Child == 0 ? "" : $"Kind {v.Child}: ")}{v.Field}: {v.Value}"));
                await alertsService.DisplayAlertAsync("Besuchsbericht " + _request.Encounter.FromTo, report, General.Ok);
            });
            DocumentWithEncounterCommand = new MvxAsyncCommand(() => navigationService.Navigate<DocFilterSelectionViewModel, DocumentationRequest>(_request));
            // The editor changes the request's Encounter in place, so on true all properties,
            // including FromTo and EncounterType, are raised to show the new times.
            SelectEncounterCommand = new MvxAsyncCommand(async () =>
            {
                if (await navigationService.Navigate<EditEncounterViewModel, DocumentationRequest, bool>(_request))
                {
                    RaiseAllPropertiesChanged();
                }
            });
        }

        public string Header => _request.Header;
        public string Text => _request.Text;
        public string EncounterText => _request.EncounterText;
        public string FromTo => _request.Encounter.FromTo;
        public EncounterType EncounterType => _request.Encounter.EncounterType;

        public IMvxAsyncCommand CancelCommand { get; }
        public IMvxAsyncCommand EncounterReportAsyncCommand { get; }
        public IMvxAsyncCommand DocumentWithEncounterCommand { get; }
        public IMvxAsyncCommand SelectEncounterCommand { get; }
        public IMvxAsyncCommand PrintCommand { get; }
        public IMvxAsyncCommand PrintAllCommand { get; }
        public IMvxAsyncCommand PrintOverviewCommand { get; }
        public IMvxAsyncCommand ShowBlobDataCommand { get; }

        public override void Prepare(DocumentationRequest parameter) => _request = parameter;
    }

    /// <summary>The date and times of a visit; the end must come after the start.</summary>
    public class EditEncounterViewModel : MvxViewModel<DocumentationRequest, bool>
    {
        private readonly Func<DatabaseContext> _databaseFactory;
        private readonly IAlertsService _alertsService;
        /// <summary>
        /// The date and times are nullable so that an empty field fails the check in ConfirmAsync
        /// instead of storing a default value.
        /// </summary>
        private DateTime? _dateFrom;
        private TimeSpan? _timeFrom;
        private TimeSpan? _timeTo;

        public EditEncounterViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, IAlertsService alertsService)
        {
            NavigationService = navigationService;
            _databaseFactory = databaseFactory;
            _alertsService = alertsService;
            CancelCommand = new MvxAsyncCommand(() => navigationService.Close(this, false));
            ConfirmEncounterCommand = new MvxAsyncCommand(ConfirmAsync);
        }

        protected IMvxNavigationService NavigationService { get; }
        protected DocumentationRequest Request { get; private set; }

        public string Header => Request.Header;
        public string Text => Request.Text;
        public string EncounterText => Request.EncounterText;
        public virtual string ConfirmEncounterButtonText => General.Save;

        public DateTime? DateFrom
        {
            get => _dateFrom;
            set
            {
                SetProperty(ref _dateFrom, value);
                RaisePropertyChanged(nameof(DateTo));
            }
        }

        /// <summary>
        /// A visit lies within one day: the end is built from the same date plus TimeTo, so DateTo
        /// only mirrors DateFrom.
        /// </summary>
        public DateTime? DateTo => DateFrom;

        public TimeSpan? TimeFrom
        {
            get => _timeFrom;
            set => SetProperty(ref _timeFrom, value);
        }

        public TimeSpan? TimeTo
        {
            get => _timeTo;
            set => SetProperty(ref _timeTo, value);
        }

        public IMvxAsyncCommand CancelCommand { get; }
        public IMvxAsyncCommand ConfirmEncounterCommand { get; }

        public override void Prepare(DocumentationRequest parameter)
        {
            Request = parameter;
            var encounter = parameter.Encounter;
            // Without a visit in the request all three fields stay null, and the user must fill
            // them in; the fields are set without change notifications.
            _dateFrom = encounter?.From.Date;
            _timeFrom = encounter?.From.TimeOfDay;
            _timeTo = encounter?.To.TimeOfDay;
        }

        /// <summary>Stores the visit; its type follows from the birth of the case's first child: before it a pregnancy visit, after it a postpartum one.</summary>
        private async Task ConfirmAsync()
        {
            // Rejects a missing date or time, and any end not after the start. Example: 10:00 to
            // 09:30, or 10:00 to 10:00, shows the alert and stores nothing.
            if (DateFrom == null || TimeFrom == null || TimeTo == null || TimeTo <= TimeFrom)
            {
                await _alertsService.DisplayAlertAsync("Besuch", "Bitte Datum, Beginn und Ende angeben; das Ende muss nach dem Beginn liegen.", General.Ok);
                return;
            }
            // An existing visit is changed in place, so the pages that hold the same instance see
            // the new times; a new visit is tied to the request's case.
            var encounter = Request.Encounter ?? new Encounter { MedicalCaseId = Request.MedicalCase.Id };
            encounter.From = DateFrom.Value.Date + TimeFrom.Value;
            encounter.To = DateFrom.Value.Date + TimeTo.Value;
            encounter.IdentifyIfNew(DateTime.Now);
            await Task.Run(() =>
            {
                using var database = _databaseFactory();
                // The type is worked out again on every save from the first child's birth date.
                // Example: a birth on the 5th makes a visit on the 5th or later Postpartum, and
                // one on the 4th Pregnancy; with no birth date every visit is a pregnancy visit.
                encounter.EncounterType = database.Connection.Children(Request.MedicalCase)[0].DateOfBirth is DateTime birth && birth.Date <= encounter.From.Date
                    ? EncounterType.Postpartum : EncounterType.Pregnancy;
                database.Connection.InsertOrReplace(encounter);
            });
            // The page closes before OnConfirmedAsync runs, so a page that follows opens on top of
            // the caller and not over this editor.
            await NavigationService.Close(this, true);
            await OnConfirmedAsync(encounter);
        }

        protected virtual Task OnConfirmedAsync(Encounter encounter) => Task.CompletedTask;
    }

    /// <summary>A new visit, now, for half an hour unless changed; once stored, its documentation is chosen.</summary>
    public class NewEncounterViewModel : EditEncounterViewModel
    {
        public NewEncounterViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, IAlertsService alertsService)
            : base(navigationService, databaseFactory, alertsService)
        {
        }

        /// <summary>
        /// The button text changes because saving also leads on to documenting.
        /// </summary>
        public override string ConfirmEncounterButtonText => "Besuch anlegen und dokumentieren";

        /// <summary>
        /// The base fills the fields from the request, which has no visit here; then today, the
        /// current time cut to the minute and an end thirty minutes later go through the setters so
        /// the view sees them. Example: 14:37:52 gives 14:37 to 15:07.
        /// </summary>
        public override void Prepare(DocumentationRequest parameter)
        {
            base.Prepare(parameter);
            var now = DateTime.Now;
            DateFrom = now.Date;
            TimeFrom = new TimeSpan(now.Hour, now.Minute, 0);
            TimeTo = TimeFrom + TimeSpan.FromMinutes(30);
        }

        /// <summary>
        /// Continues with area selection for the visit just stored, using a new request that
        /// carries it.
        /// </summary>
        protected override Task OnConfirmedAsync(Encounter encounter)
            => NavigationService.Navigate<DocFilterSelectionViewModel, DocumentationRequest>(new DocumentationRequest(Request.MedicalCase, encounter));
    }

    /// <summary>The base data of the patient, edited from the case overview.</summary>
    public class EditPatientDocumentationViewModel : EditPatientViewModel
    {
        /// <summary>
        /// Works exactly as EditPatientViewModel; only the page that shows it differs.
        /// </summary>
        public EditPatientDocumentationViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, IAlertsService alertsService)
            : base(navigationService, databaseFactory, alertsService)
        {
        }
    }

    /// <summary>The base data of the care case: due date, gravidity and parity, comment, and one or several children with their names and
    /// birthdays; a warning shows when the children differ from the data of MelveMex PRO.</summary>
    public class EditMedicalBaseDocumentationViewModel : EditViewModelBase<MedicalCase>
    {
        /// <summary>
        /// Each label's position plus one is the child count: "Ein Kind" 1, "Zwillinge" 2 and
        /// "Drillinge" 3.
        /// </summary>
        private static readonly string[] ChildCounts = { "Ein Kind", "Zwillinge", "Drillinge" };

        /// <summary>
        /// The children being edited; Store writes exactly this list as the case's child rows.
        /// </summary>
        private ObservableCollection<Child> _children = new ObservableCollection<Child>();

        public EditMedicalBaseDocumentationViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory)
            : base(navigationService, databaseFactory)
        {
            SelectOneChildOrMultiple = new ComboboxTile(new DocumentationField(null, null, Resources.Contacts.OneChildOrMultiple, FieldKind.Combobox, null, ChildCounts), null, null, null);
            // Only a change of Value sets the count: the selection's index in ChildCounts plus
            // one. Example: "Zwillinge" gives 2. A selection that is not in the list gives IndexOf
            // -1, a count of 0, and every child is removed.
            SelectOneChildOrMultiple.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ComboboxTile.Value))
                {
                    SetChildCount(Array.IndexOf(ChildCounts, SelectOneChildOrMultiple.Selection) + 1);
                }
            };
        }

        /// <summary>
        /// These pass-throughs write straight into the case, so the values are stored only when the
        /// page is saved.
        /// </summary>
        public DateTime? ChildEstimatedDate
        {
            get => Item.ChildEstimatedDate;
            set => Item.ChildEstimatedDate = value;
        }

        public int? Gravidity
        {
            get => Item.Gravidity;
            set => Item.Gravidity = value;
        }

        public int? Parity
        {
            get => Item.Parity;
            set => Item.Parity = value;
        }

        public string CommentForChild
        {
            get => Item.Comment;
            set => Item.Comment = value;
        }

        public ComboboxTile SelectOneChildOrMultiple { get; }

        public ObservableCollection<Child> Children
        {
            get => _children;
            private set => SetProperty(ref _children, value);
        }

        /// <summary>The child as MelveMex PRO knows it.</summary>
        public string ChildrensName => Item.ChildName;
        /// <summary>
        /// The birth date as MelveMex PRO knows it, as dd.MM.yyyy, or null.
        /// </summary>
        public string ChildBirthday => Item.ChildBirthday?.ToString("dd.MM.yyyy");

        /// <summary>
        /// True when there is a first child and either a PRO name is set and differs from its name,
        /// or a PRO birth date is set and differs from its birth date. Example: PRO name "Anna" and
        /// first child "Ana" show the warning; an empty PRO name is never compared. It is raised
        /// only in Initialize.
        /// </summary>
        public bool ShowWarning => Children.FirstOrDefault() is Child first
            && (!string.IsNullOrEmpty(Item.ChildName) && first.Name != Item.ChildName || Item.ChildBirthday != null && first.DateOfBirth != Item.ChildBirthday);

        public override async Task Initialize()
        {
            // The children are read on a worker thread before the combobox is set.
            var children = await Task.Run(() =>
            {
                using var database = DatabaseFactory();
                return database.Connection.Children(Item);
            });
            // Children are set before the combobox, so if the new selection raises a change of
            // Value, SetChildCount works on the loaded list. With two children "Zwillinge" then
            // asks for 2 and nothing changes; more than three children are shown as "Drillinge".
            Children = new ObservableCollection<Child>(children);
            SelectOneChildOrMultiple.Selection = ChildCounts[Math.Min(children.Count, ChildCounts.Length) - 1];
            await RaisePropertyChanged(nameof(ShowWarning));
        }

        /// <summary>
        /// Trims from the end or appends, so the remaining children keep their numbers. Example:
        /// going from 3 to 1 removes numbers 3 and 2, and going from 1 to 2 adds number 2 for this
        /// case.
        /// </summary>
        private void SetChildCount(int count)
        {
            while (Children.Count > count)
            {
                Children.RemoveAt(Children.Count - 1);
            }
            while (Children.Count < count)
            {
                // Number is read before Add, so each new child gets its 1-based position.
                Children.Add(new Child { MedicalCaseId = Item.Id, Number = Children.Count + 1 });
            }
        }

        /// <summary>
        /// The base writes the case first; then every child row of the case is deleted and the
        /// current list is inserted again. Children removed in the page thus disappear, and loaded
        /// children keep their ids because IdentifyIfNew only sets them for new ones.
        /// </summary>
        protected override void Store(SQLiteConnection connection)
        {
            base.Store(connection);
            connection.Table<Child>().Delete(c => c.MedicalCaseId == Item.Id);
            foreach (var child in Children)
            {
                child.IdentifyIfNew(DateTime.Now);
                connection.Insert(child);
            }
        }
    }

    /// <summary>"Dokumentation teilen": the midwives who documented the care case (the names its saved values record), each once.</summary>
    public class PractitionerListViewModel : MvxViewModel<MedicalCase>
    {
        private readonly Func<DatabaseContext> _databaseFactory;
        private MedicalCase _medicalCase;

        public PractitionerListViewModel(Func<DatabaseContext> databaseFactory) => _databaseFactory = databaseFactory;

        /// <summary>
        /// The patient's name, with a comma, completes the heading; it is empty when the case has
        /// no Patient loaded.
        /// </summary>
        public string Header => "Hebammen der Dokumentation von " + _medicalCase.Patient?.NameWithComma;
        public IList<string> PractitionerList { get; private set; } = new List<string>();

        public override void Prepare(MedicalCase parameter) => _medicalCase = parameter;

        /// <summary>
        /// Reads all values of the case into memory, then keeps each non-blank Midwife name once,
        /// sorted alphabetically. The list has a plain setter, so it is raised by hand after
        /// loading.
        /// </summary>
        public override async Task Initialize()
        {
            PractitionerList = await Task.Run(() =>
            {
                using var database = _databaseFactory();
                return database.Connection.Table<DocumentationValue>().Where(v => v.MedicalCaseId == _medicalCase.Id).ToList()
                    .Select(v => v.Midwife).Where(m => !string.IsNullOrWhiteSpace(m)).Distinct().OrderBy(m => m).ToList();
            });
            await RaisePropertyChanged(nameof(PractitionerList));
        }
    }

    /// <summary>The history of a documentation field: each saved value with its visit, time and midwife.</summary>
    public class HistoryViewModel : MvxViewModel<(string Title, string Note, IList<HistoryItems> Items)>
    {
        public HistoryViewModel(IMvxNavigationService navigationService)
        {
            CloseCommand = new MvxAsyncCommand(() => navigationService.Close(this));
        }

        public string Title { get; private set; }
        public string Note { get; private set; }
        public IList<HistoryItems> HistoryListShows { get; private set; }
        public IMvxAsyncCommand CloseCommand { get; }

        /// <summary>
        /// The tuple fills title, note and items. An empty history replaces whatever note was
        /// passed with a fixed sentence.
        /// </summary>
        public override void Prepare((string Title, string Note, IList<HistoryItems> Items) parameter)
        {
            (Title, Note, HistoryListShows) = parameter;
            if (HistoryListShows.Count == 0)
            {
                Note = "Noch kein Wert gespeichert.";
            }
        }
    }
}

namespace CalmeTor.Core.ViewModels.Documentation.CaseSelection
{
    /// <summary>The pregnancy areas of the documentation in a visit; an area opens its fields.</summary>
    public class DocFilterPregnancySelectionViewModel : MvxViewModel<DocumentationRequest>
    {
        public DocFilterPregnancySelectionViewModel(IMvxNavigationService navigationService)
        {
            NavigationService = navigationService;
            CancelCommand = new MvxAsyncCommand(() => navigationService.Close(this));
            // An area opens the field page with a new request for the same case and visit plus the
            // chosen group; the child falls back to 0.
            SelectGroupCommand = new MvxAsyncCommand<string>(group => navigationService.Navigate<AllMioViewModel, DocumentationRequest>(
                new DocumentationRequest(Request.MedicalCase, Request.Encounter, group)));
            // Opens the case overview for the request's case, on top of the current pages.
            ShowEncounterListCommand = new MvxAsyncCommand(() => navigationService.Navigate<EncounterListViewModel, MedicalCase>(Request.MedicalCase));
        }

        protected IMvxNavigationService NavigationService { get; }
        protected DocumentationRequest Request { get; private set; }

        public string Title => Request.Header;
        public string Text => Request.Text;
        public string EncounterText => Request.EncounterText;

        public IMvxAsyncCommand CancelCommand { get; }
        public IMvxAsyncCommand SelectGroupCommand { get; }
        public IMvxAsyncCommand ShowEncounterListCommand { get; }

        public override void Prepare(DocumentationRequest parameter) => Request = parameter;
    }

    /// <summary>The documentation areas in a visit: master data, anamnesis, the pregnancy areas, postpartum and forms; the visits.</summary>
    public class DocFilterSelectionViewModel : DocFilterPregnancySelectionViewModel
    {
        public DocFilterSelectionViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, IExternalApplicationsService externalApplicationsService,
            IAlertsService alertsService)
            : base(navigationService)
        {
            (PrintAllCommand, PrintOverviewCommand) = DocumentationPrint.Commands(databaseFactory, externalApplicationsService, () => Request.MedicalCase);
            // The plain print command prints everything, and the print and attachment commands
            // read Request when they run, after Prepare.
            PrintCommand = PrintAllCommand;
            ShowBlobDataCommand = BlobListViewModel.ShowCommand(navigationService, databaseFactory, alertsService, () => Request);
            // The pregnancy areas open with the same request, so the visit is kept.
            OpenPregnancyCollectionCommand = new MvxAsyncCommand(() => navigationService.Navigate<DocFilterPregnancySelectionViewModel, DocumentationRequest>(Request));
        }

        public IMvxAsyncCommand OpenPregnancyCollectionCommand { get; }
        public IMvxAsyncCommand PrintCommand { get; }
        public IMvxAsyncCommand PrintAllCommand { get; }
        public IMvxAsyncCommand PrintOverviewCommand { get; }
        public IMvxAsyncCommand ShowBlobDataCommand { get; }
    }

    /// <summary>The images and documents attached to the documentation of a care case; a tap opens one.</summary>
    public class BlobListViewModel : MvxViewModel<DocumentationRequest>
    {
        private DocumentationRequest _request;
        private readonly Func<DatabaseContext> _databaseFactory;

        public BlobListViewModel(Func<DatabaseContext> databaseFactory, IExternalApplicationsService externalApplicationsService)
        {
            _databaseFactory = databaseFactory;
            // Writes the blob's bytes to a file in the app data directory named after BlobName,
            // replacing any file of the same name, and then lets another app open that path.
            ShowDocCommand = new MvxAsyncCommand<Blob>(async blob =>
            {
                var path = Path.Combine(FileSystem.AppDataDirectory, blob.BlobName);
                await Task.Run(() => File.WriteAllBytes(path, blob.Data));
                await externalApplicationsService.OpenFileAsync(path);
            });
        }

        public string Header => "Bilder und Dokumente: " + _request.Header;
        public IList<Blob> BlobList { get; private set; } = new List<Blob>();
        public IMvxAsyncCommand ShowDocCommand { get; }

        public override void Prepare(DocumentationRequest parameter) => _request = parameter;

        public override async Task Initialize()
        {
            // Loads every attachment of the case with its data, oldest first; attachments belong
            // to the case, not to a visit. BlobList is raised by hand since its setter does not
            // notify.
            BlobList = await Task.Run(() =>
            {
                using var database = _databaseFactory();
                return database.Connection.Table<Blob>().Where(b => b.MedicalCaseId == _request.MedicalCase.Id).OrderBy(b => b.CreatedAt).ToList();
            });
            await RaisePropertyChanged(nameof(BlobList));
        }

        /// <summary>"Bilder und Dokumente": first an image or document may be attached (picked on the phone), then the attachments show.</summary>
        public static IMvxAsyncCommand ShowCommand(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, IAlertsService alertsService,
            Func<DocumentationRequest> request)
            => new MvxAsyncCommand(async () =>
            {
                // The prompt's result is compared with the two button labels, so cancelling does
                // nothing. The file's bytes are read on a worker thread and the blob is stored
                // under the request's case. Choosing to attach and then cancelling the picker
                // still opens the list, because only the choice is checked before navigating.
                const string Attach = "Anhängen", Show = "Anhänge ansehen";
                var choice = await alertsService.Display("Bilder und Dokumente", "Ein Bild oder Dokument anhängen oder die Anhänge ansehen?", Attach, Show, General.Cancel);
                if (choice == Attach && await FilePicker.PickAsync() is FileResult file)
                {
                    var blob = new Blob { MedicalCaseId = request().MedicalCase.Id, BlobName = file.FileName, Data = await Task.Run(() => File.ReadAllBytes(file.FullPath)) };
                    blob.IdentifyIfNew(DateTime.Now);
                    await Task.Run(() =>
                    {
                        using var database = databaseFactory();
                        database.Connection.Insert(blob);
                    });
                }
                if (choice == Attach || choice == Show)
                {
                    await navigationService.Navigate<BlobListViewModel, DocumentationRequest>(request());
                }
            });
    }
}
