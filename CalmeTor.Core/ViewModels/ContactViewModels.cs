/*
 * Screens for the patient part of the app. The first is a filterable patient list. The second is a
 * patient card that loads her care cases and insurance entries. Then come edit pages that share
 * one base, which validates, completes, stamps and stores an item and closes with true. Last is a
 * health-card import. Pages open one another through NavigateAndRefresh and pass the model
 * instance itself, so a page edits the same object its opener shows. Every database access creates
 * a fresh DatabaseContext from the factory on a worker thread and disposes it there. The import
 * connects to the terminal, asks for a card and reads an eGK, or a KVK when that fails. The user
 * then picks the insurance entry to update, and the patient and that entry are saved in one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Models;
using CalmeTor.Core.Resources;
using CalmeTor.Core.Services;
using CalmeTor.Core.ViewModels.BaseClasses;
using MelveMex.Sync.AppData;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using SQLite;
using Insurant = CalmeTor.Core.Models.Insurant;
using MedicalCase = CalmeTor.Core.Models.MedicalCase;
using Patient = CalmeTor.Core.Models.Patient;

namespace CalmeTor.Core.ViewModels.Contacts
{
    /// <summary>The patients: new ones entered or read from the health card, each opened on her card.</summary>
    public class PatientsListViewModel : ContactListViewModelBase
    {
        /// <summary>
        /// The full, unfiltered patient table as LoadAsync last read it; ApplyFilter derives
        /// FilteredPatients from it and never changes it.
        /// </summary>
        private List<Patient> _patients = new List<Patient>();
        private IList<PatientWrapper> _filteredPatients = new List<PatientWrapper>();

        public PatientsListViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, ILocationService locationService,
            IOptionsService optionsService, IAlertsService alertsService)
            : base(databaseFactory, locationService, optionsService, alertsService)
        {
            // The row's own Patient instance is handed on, so whatever the card page or its
            // editors change in memory is the object this list holds.
            SelectPatientCommand = new MvxAsyncCommand<PatientWrapper>(wrapper => this.NavigateAndRefresh<ViewPatientViewModel, Patient>(navigationService, wrapper.Patient));
            // Creating and importing both start from a fresh Patient whose Id is still Guid.Empty;
            // it gets its key only when the target page stores it through IdentifyIfNew.
            CreatePatientCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<EditPatientViewModel, Patient>(navigationService, new Patient()));
            ImportEhealthCardCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<ImportEhealthCardViewModel, Patient>(navigationService, new Patient()));
        }

        public IList<PatientWrapper> FilteredPatients
        {
            get => _filteredPatients;
            set => SetProperty(ref _filteredPatients, value);
        }

        public IMvxAsyncCommand SelectPatientCommand { get; }
        public IMvxAsyncCommand CreatePatientCommand { get; }
        public IMvxAsyncCommand ImportEhealthCardCommand { get; }

        /// <summary>
        /// Only replaces _patients, reading the whole table on a worker thread; it builds no rows,
        /// which is left to ApplyFilter.
        /// </summary>
        protected override async Task LoadAsync()
        {
            _patients = await Task.Run(() =>
            {
                using var database = DatabaseFactory();
                return database.Connection.Table<Patient>().ToList();
            });
        }

        /// <summary>
        /// Filter returns items carrying Item and Distance, and the identity selector makes each
        /// patient the value it works on. Each match becomes a wrapper whose detail text is
        /// AddressLine built from that patient and distance, so the list row needs no further
        /// computation.
        /// </summary>
        protected override void ApplyFilter()
            => FilteredPatients = Filter(_patients, p => p).Select(p => new PatientWrapper(p.Item, AddressLine(p.Item, p.Distance))).ToList();

        /// <summary>
        /// A list row: the patient plus the detail text computed once when the filter ran.
        /// </summary>
        public class PatientWrapper
        {
            public PatientWrapper(Patient patient, string detailText)
            {
                Patient = patient;
                DetailText = detailText;
            }

            public Patient Patient { get; }
            public string DetailText { get; }
        }
    }

    /// <summary>A patient's card: her data, care cases and insurance data, with calls, mail and the map.</summary>
    public class ViewPatientViewModel : MvxViewModel<Patient, bool>, IRefreshableViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly Func<DatabaseContext> _databaseFactory;
        private readonly IAlertsService _alertsService;
        /// <summary>
        /// The patient shown; Prepare sets it to the navigation parameter and RefreshAsync replaces
        /// it with the row freshly read under the same Id.
        /// </summary>
        private Patient _patient;
        private IList<MedicalCaseWrapper> _medicalCases = new List<MedicalCaseWrapper>();
        private IList<InsurantWrapper> _insurants = new List<InsurantWrapper>();

        public ViewPatientViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, IAlertsService alertsService,
            IExternalApplicationsService externalApplicationsService, IOptionsService optionsService)
        {
            _navigationService = navigationService;
            _databaseFactory = databaseFactory;
            _alertsService = alertsService;

            // Editing and updating from the card both pass the shown Patient instance, so changes
            // land on this object before RefreshAsync reloads it.
            EditPatientCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<EditPatientViewModel, Patient>(_navigationService, Patient));
            UpdateFromEhealthCardCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<ImportEhealthCardViewModel, Patient>(_navigationService, Patient));
            ShowMapCommand = new MvxAsyncCommand(() => externalApplicationsService.ShowOnMapTaskAsync(Patient));
            CallFirstPhoneNumberCommand = new MvxAsyncCommand(() => externalApplicationsService.DialAsync(Patient.PhoneNumber));
            CallSecondPhoneNumberCommand = new MvxAsyncCommand(() => externalApplicationsService.DialAsync(Patient.SecondPhoneNumber));
            SendMailCommand = new MvxAsyncCommand(() => externalApplicationsService.SendMailWithHintAsync(optionsService, alertsService, Patient.Email));
            // A new case is preset with this patient's Id so the edit page stores it under her;
            // the new insurance entry at the next create is preset to Shi, which
            // EditInsurantViewModel.Prepare needs to find a picker item.
            CreateMedicalCaseCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<EditMedicalCaseViewModel, MedicalCase>(_navigationService, new MedicalCase { PatientId = Patient.Id }));
            EditMedicalCaseCommand = new MvxAsyncCommand<MedicalCase>(medicalCase => this.NavigateAndRefresh<EditMedicalCaseViewModel, MedicalCase>(_navigationService, medicalCase));
            // Each delete command receives the list wrapper and deletes the wrapped model row; the
            // title string is the heading of the confirmation prompt.
            DeleteMedicalCaseCommand = new MvxAsyncCommand<MedicalCaseWrapper>(wrapper => DeleteAsync(wrapper.MedicalCase, "Betreuungsfall löschen"));
            CreateInsurantCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<EditInsurantViewModel, Insurant>(_navigationService, new Insurant { PatientId = Patient.Id, PayingAuthorityType = PayingAuthorityType.Shi }));
            EditInsurantCommand = new MvxAsyncCommand<Insurant>(insurant => this.NavigateAndRefresh<EditInsurantViewModel, Insurant>(_navigationService, insurant));
            DeleteInsurantCommand = new MvxAsyncCommand<InsurantWrapper>(wrapper => DeleteAsync(wrapper.Insurant, "Versichertendaten löschen"));
            // Enabled only while CanDeletePatient holds; RefreshAsync re-evaluates it after each
            // reload by raising CanExecuteChanged.
            DeletePatientCommand = new MvxAsyncCommand(DeletePatientAsync, () => CanDeletePatient);
        }

        public Patient Patient
        {
            get => _patient;
            set
            {
                // PostalCodeAndCity is computed from Patient, so it is raised explicitly with
                // every new patient.
                SetProperty(ref _patient, value);
                RaisePropertyChanged(nameof(PostalCodeAndCity));
            }
        }

        /// <summary>
        /// Example: PostalCode "12345" and City null give "12345 ", trimmed to "12345"; with no
        /// patient or both fields null the result is an empty string, never null.
        /// </summary>
        public string PostalCodeAndCity => $"{Patient?.PostalCode} {Patient?.City}".Trim();

        public IList<MedicalCaseWrapper> MedicalCases
        {
            get => _medicalCases;
            set => SetProperty(ref _medicalCases, value);
        }

        public IList<InsurantWrapper> Insurants
        {
            get => _insurants;
            set => SetProperty(ref _insurants, value);
        }

        /// <summary>A patient who is known to the PC, or has care cases, is kept.</summary>
        public bool CanDeletePatient => string.IsNullOrEmpty(Patient?.MelveMexRechId) && MedicalCases.Count == 0;

        public IMvxAsyncCommand EditPatientCommand { get; }
        public IMvxAsyncCommand UpdateFromEhealthCardCommand { get; }
        public IMvxAsyncCommand ShowMapCommand { get; }
        public IMvxAsyncCommand CallFirstPhoneNumberCommand { get; }
        public IMvxAsyncCommand CallSecondPhoneNumberCommand { get; }
        public IMvxAsyncCommand SendMailCommand { get; }
        public IMvxAsyncCommand CreateMedicalCaseCommand { get; }
        public IMvxAsyncCommand EditMedicalCaseCommand { get; }
        public IMvxAsyncCommand DeleteMedicalCaseCommand { get; }
        public IMvxAsyncCommand CreateInsurantCommand { get; }
        public IMvxAsyncCommand EditInsurantCommand { get; }
        public IMvxAsyncCommand DeleteInsurantCommand { get; }
        public IMvxAsyncCommand DeletePatientCommand { get; }

        public override void Prepare(Patient parameter)
        {
            // Only the field is set and no change is raised; RefreshAsync in Initialize uses this
            // instance's Id and replaces it with the stored row.
            _patient = parameter;
        }

        public override Task Initialize() => RefreshAsync();

        /// <summary>
        /// Reads the patient by Id, her care cases and her insurance entries over one connection on
        /// a worker thread. If the row no longer exists, Find returns null and the page keeps its
        /// current data untouched. Otherwise both lists are sorted newest first by CreatedAt and
        /// wrapped. The patient is assigned after them, and CanDeletePatient is then raised by
        /// hand, because it is computed from MedicalCases and the patient and has no setter of its
        /// own.
        /// </summary>
        public async Task RefreshAsync()
        {
            var (patient, medicalCases, insurants) = await Task.Run(() =>
            {
                using var database = _databaseFactory();
                var connection = database.Connection;
                return (connection.Find<Patient>(Patient.Id),
                    connection.Table<MedicalCase>().Where(m => m.PatientId == Patient.Id).ToList(),
                    connection.Table<Insurant>().Where(i => i.PatientId == Patient.Id).ToList());
            });
            if (patient == null)
            {
                return;
            }
            MedicalCases = medicalCases.OrderByDescending(m => m.CreatedAt).Select(m => new MedicalCaseWrapper(m)).ToList();
            Insurants = insurants.OrderByDescending(i => i.CreatedAt).Select(i => new InsurantWrapper(i)).ToList();
            Patient = patient;
            await RaisePropertyChanged(nameof(CanDeletePatient));
            // The delete button's enabled state is checked against the lists just loaded; without
            // this call it would keep the state from before the reload.
            DeletePatientCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Asks for confirmation under the given title; declining changes nothing. Delete receives
        /// the model as an object, and sqlite-net finds the table and key from its runtime type.
        /// The reload afterwards updates the lists, CanDeletePatient and the delete button, for
        /// example enabling patient deletion once the last case is gone.
        /// </summary>
        private async Task DeleteAsync(object item, string title)
        {
            if (!await _alertsService.DisplayAlertAsync(title, "Wirklich löschen?", General.Yes, General.No))
            {
                return;
            }
            await Task.Run(() =>
            {
                using var database = _databaseFactory();
                database.Connection.Delete(item);
            });
            await RefreshAsync();
        }

        /// <summary>
        /// After confirmation, removes the patient's insurance entries and the patient row in one
        /// transaction, so either both go or neither does. Care cases are not touched here, since
        /// the command is only enabled while the patient has none. The page then closes with true.
        /// </summary>
        private async Task DeletePatientAsync()
        {
            if (!await _alertsService.DisplayAlertAsync("Patientin löschen", $"{Patient.Name} wirklich löschen?", General.Yes, General.No))
            {
                return;
            }
            await Task.Run(() =>
            {
                using var database = _databaseFactory();
                database.Connection.RunInTransaction(() =>
                {
                    database.Connection.Table<Insurant>().Delete(i => i.PatientId == Patient.Id);
                    database.Connection.Delete(Patient);
                });
            });
            await _navigationService.Close(this, true);
        }

        /// <summary>
        /// Display lines for one care case in the patient card; each line is null when its data is
        /// missing, so the view can hide it.
        /// </summary>
        public class MedicalCaseWrapper
        {
            public MedicalCaseWrapper(MedicalCase medicalCase)
            {
                MedicalCase = medicalCase;
            }

            public MedicalCase MedicalCase { get; }
            public string EtLine => MedicalCase.ChildEstimatedDate?.ToString("dd.MM.yyyy");
            public string BirthdayLine => MedicalCase.ChildBirthday?.ToString("dd.MM.yyyy");
            /// <summary>
            /// Example: Gravidity 2 and Parity null give "G2 / P"; only when both are null is the
            /// line null.
            /// </summary>
            public string GravidityParityLine => MedicalCase.Gravidity == null && MedicalCase.Parity == null ? null : $"G{MedicalCase.Gravidity} / P{MedicalCase.Parity}";

            /// <summary>
            /// True only when all three lines are null and both child name and comment are blank;
            /// whitespace-only text counts as blank.
            /// </summary>
            public bool IsEmpty => EtLine == null && BirthdayLine == null && GravidityParityLine == null
                                   && string.IsNullOrWhiteSpace(MedicalCase.ChildName) && string.IsNullOrWhiteSpace(MedicalCase.Comment);
        }
    }

    /// <summary>Insurance data in a list: who pays, and whether it is the chosen entry.</summary>
    public class InsurantWrapper : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Backs IsSelected; in the import page SelectInsurantCommand keeps exactly one wrapper in
        /// the list selected.
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// The title is given only for the entry built from the card ("Neue Versichertendaten");
        /// stored entries leave it null.
        /// </summary>
        public InsurantWrapper(Insurant insurant, string title = null)
        {
            Insurant = insurant;
            Title = title;
        }

        public Insurant Insurant { get; }
        public string Title { get; }

        /// <summary>
        /// Joins the type name, insurance name and "IK " plus CardIk, leaving out null or empty
        /// parts so no stray commas appear. Example: Shi, name null and CardIk "123" give
        /// "Gesetzliche Krankenkasse, IK 123".
        /// </summary>
        public string InsuranceInfo => string.Join(", ", new[] { PayingAuthorityTypeItem.NameOf(Insurant.PayingAuthorityType), Insurant.InsuranceName,
            string.IsNullOrEmpty(Insurant.CardIk) ? null : "IK " + Insurant.CardIk }.Where(p => !string.IsNullOrEmpty(p)));

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }

    /// <summary>A paying authority type as the picker shows it.</summary>
    public class PayingAuthorityTypeItem
    {
        public PayingAuthorityTypeItem(PayingAuthorityType type)
        {
            Type = type;
        }

        public PayingAuthorityType Type { get; }

        /// <summary>
        /// Only Shi and Phi have their own names; any other value, including one outside the
        /// declared members, maps to "Sonstige".
        /// </summary>
        public static string NameOf(PayingAuthorityType type) => type switch
        {
            PayingAuthorityType.Shi => "Gesetzliche Krankenkasse",
            PayingAuthorityType.Phi => "Privat",
            _ => "Sonstige",
        };

        /// <summary>
        /// The picker shows items through ToString, so each entry is labelled with NameOf of its
        /// type.
        /// </summary>
        public override string ToString() => NameOf(Type);
    }

    /// <summary>Edits a model; saving writes it to the database and closes with true.</summary>
    public abstract class EditViewModelBase<T> : MvxViewModel<T, bool> where T : class, IStoredModel, new()
    {
        /// <summary>
        /// The save button asks CanSave for its enabled state. Cancelling closes with false, which
        /// tells the caller that nothing was stored.
        /// </summary>
        protected EditViewModelBase(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory)
        {
            NavigationService = navigationService;
            DatabaseFactory = databaseFactory;
            SaveCommand = new MvxAsyncCommand(SaveAsync, () => CanSave);
            CancelCommand = new MvxAsyncCommand(() => NavigationService.Close(this, false));
        }

        protected IMvxNavigationService NavigationService { get; }
        protected Func<DatabaseContext> DatabaseFactory { get; }
        protected T Item { get; private set; }

        /// <summary>An item not yet stored.</summary>
        protected bool IsNew => Item.Id == Guid.Empty;

        protected virtual bool CanSave => true;

        public IMvxAsyncCommand SaveCommand { get; }
        public IMvxAsyncCommand CancelCommand { get; }

        /// <summary>The item is edited in place: the caller reloads it from the database after the page closes.</summary>
        public override void Prepare(T parameter)
        {
            Item = parameter;
        }

        /// <summary>Checks the input; false keeps the page open.</summary>
        protected virtual Task<bool> ValidateAsync() => Task.FromResult(true);

        /// <summary>Completes the item before it is stored.</summary>
        protected virtual void Complete(T item)
        {
        }

        /// <summary>
        /// InsertOrReplace writes by primary key: an existing row is replaced in full and a new key
        /// is inserted. Subclasses override this to store more rows on the same connection, after
        /// calling this base version.
        /// </summary>
        protected virtual void Store(SQLiteConnection connection) => connection.InsertOrReplace(Item);

        /// <summary>Stores the item; a new one gets its id and creation time.</summary>
        private async Task SaveAsync()
        {
            // The order matters. Validation runs first and may keep the page open, while any
            // changes the bindings made stay on the item. Complete then fills derived fields so
            // they are stored. IdentifyIfNew runs before Store so the row never goes in with an
            // empty key. Only after the write on a worker thread does the page close with true.
            if (!await ValidateAsync())
            {
                return;
            }
            Complete(Item);
            Item.IdentifyIfNew(DateTime.Now);
            await Task.Run(() =>
            {
                using var database = DatabaseFactory();
                Store(database.Connection);
            });
            await NavigationService.Close(this, true);
        }
    }

    /// <summary>
    /// The patient form; saving needs nothing but a last name.
    /// </summary>
    public class EditPatientViewModel : EditViewModelBase<Patient>
    {
        private readonly IAlertsService _alertsService;

        public EditPatientViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, IAlertsService alertsService)
            : base(navigationService, databaseFactory)
        {
            _alertsService = alertsService;
        }

        /// <summary>
        /// The edited patient; the form binds to this same instance that the opening page passed
        /// in.
        /// </summary>
        public Patient Patient => Item;

        protected override async Task<bool> ValidateAsync()
        {
            // A last name of only spaces counts as missing; when it is missing, the alert is shown
            // and false keeps the page open, with nothing written.
            if (!string.IsNullOrWhiteSpace(Patient.LastName))
            {
                return true;
            }
            await _alertsService.DisplayAlertAsync("Patientin", "Bitte geben Sie den Nachnamen ein.", General.Ok);
            return false;
        }

    }

    /// <summary>Insurance data: the paying authority type; IK and insurant number belong to a statutory health insurance only.</summary>
    public class EditInsurantViewModel : EditViewModelBase<Insurant>
    {
        /// <summary>
        /// The picker's current item; Complete copies its Type onto the insurance entry when
        /// saving.
        /// </summary>
        private PayingAuthorityTypeItem _selectedPayingAuthorityType;

        public EditInsurantViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory)
            : base(navigationService, databaseFactory)
        {
        }

        public Insurant Insurant => Item;

        /// <summary>
        /// One item for each member of PayingAuthorityType, built once per page; Prepare selects
        /// one of these same instances, so the picker can match it by reference.
        /// </summary>
        public IList<PayingAuthorityTypeItem> PayingAuthorityTypes { get; } =
            Enum.GetValues(typeof(PayingAuthorityType)).Cast<PayingAuthorityType>().Select(t => new PayingAuthorityTypeItem(t)).ToList();

        public PayingAuthorityTypeItem SelectedPayingAuthorityType
        {
            get => _selectedPayingAuthorityType;
            set => SetProperty(ref _selectedPayingAuthorityType, value);
        }

        /// <summary>
        /// The base Prepare runs first because Insurant reads Item. The selection is set on the
        /// field directly, so no change is raised before the view binds. First finds an item for
        /// any declared enum value.
        /// </summary>
        public override void Prepare(Insurant parameter)
        {
            base.Prepare(parameter);
            _selectedPayingAuthorityType = PayingAuthorityTypes.First(t => t.Type == Insurant.PayingAuthorityType);
        }

        /// <summary>
        /// Takes the type from the picker and clears CardIk and InsurantNumber for every type other
        /// than Shi. Example: switching a stored Shi entry to Phi stores both as null, so the old
        /// statutory numbers do not stay on a private entry.
        /// </summary>
        protected override void Complete(Insurant item)
        {
            item.PayingAuthorityType = SelectedPayingAuthorityType.Type;
            if (item.PayingAuthorityType != PayingAuthorityType.Shi)
            {
                item.CardIk = null;
                item.InsurantNumber = null;
            }
        }
    }

    public class EditMedicalCaseViewModel : EditViewModelBase<MedicalCase>
    {
        public EditMedicalCaseViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory)
            : base(navigationService, databaseFactory)
        {
            // Opens the comment page with the current text. A null result means it was cancelled
            // and leaves the comment unchanged. An empty string is a real result that clears the
            // comment.
            EditCommentCommand = new MvxAsyncCommand(async () =>
            {
                var comment = await NavigationService.Navigate<EditCommentViewModel, string, string>(MedicalCase.Comment);
                if (comment != null)
                {
                    MedicalCase.Comment = comment;
                    // MedicalCase keeps the same instance, so it is raised by hand for the
                    // bindings on its members to read the new comment, and IsCommentEmpty is
                    // raised with it.
                    await RaisePropertyChanged(nameof(MedicalCase));
                    await RaisePropertyChanged(nameof(IsCommentEmpty));
                }
            });
        }

        public MedicalCase MedicalCase => Item;

        /// <summary>The child's name is asked for once the child is born.</summary>
        public bool AskForNameOfChild => MedicalCase.ChildBirthday != null;

        /// <summary>
        /// Whitespace-only comments count as empty.
        /// </summary>
        public bool IsCommentEmpty => string.IsNullOrWhiteSpace(MedicalCase.Comment);

        public IMvxAsyncCommand EditCommentCommand { get; }

        /// <summary>
        /// Item is only set in the base Prepare, so the subscription must follow it. The handler
        /// raises AskForNameOfChild on any property change of the case, so setting or clearing
        /// ChildBirthday shows or hides the name field at once.
        /// </summary>
        public override void Prepare(MedicalCase parameter)
        {
            base.Prepare(parameter);
            MedicalCase.PropertyChanged += (s, e) => RaisePropertyChanged(nameof(AskForNameOfChild));
        }

    }

    /// <summary>Edits a comment; closes with the new text, or null when cancelled.</summary>
    public class EditCommentViewModel : MvxViewModel<string, string>
    {
        private string _comment;

        public EditCommentViewModel(IMvxNavigationService navigationService)
        {
            // Saving closes with the comment, or with an empty string when it is null, so a null
            // result only ever means cancel.
            SaveCommand = new MvxAsyncCommand(() => navigationService.Close(this, Comment ?? string.Empty));
            CancelCommand = new MvxAsyncCommand(() => navigationService.Close(this, null));
        }

        public string Comment
        {
            get => _comment;
            set => SetProperty(ref _comment, value);
        }

        public IMvxAsyncCommand SaveCommand { get; }
        public IMvxAsyncCommand CancelCommand { get; }

        public override void Prepare(string parameter)
        {
            // Set on the field without a change notification, before the view binds.
            _comment = parameter;
        }
    }
}

namespace CalmeTor.Core.ViewModels.Contacts
{
    using MelveMex.SmartCard.Core;
    using MelveMex.SmartCard.Core.Data;
    using MelveMex.SmartCard.Core.Exceptions;

    /// <summary>
    /// The steps of a card read, in order. A failure at any step resets the state to NotAttempted,
    /// and FetchDataSucceeded is reached only after the insurance list is built.
    /// </summary>
    public enum ImportState
    {
        NotAttempted,
        ReadingEgk,
        FetchDataInProgress,
        FetchDataSucceeded,
    }

    /// <summary>
    /// Reads the health card (eGK, or the old KVK) in the card reader: a new patient from the card, or the card's data
    /// for a patient; the user chooses the insurance entry that the card's insurance updates.
    /// </summary>
    public class ImportEhealthCardViewModel : MvxViewModel<Patient, bool>
    {
        private readonly Func<DatabaseContext> _databaseFactory;
        private readonly ICardTerminalService _cardTerminalService;
        private readonly IAlertsService _alertsService;
        /// <summary>
        /// The patient passed in; ReadAsync writes the card data into this instance and Save stores
        /// it.
        /// </summary>
        private Patient _patient;
        /// <summary>
        /// The insurance data read from the card, always a new Insurant; Save copies its fields
        /// onto the entry the user selected.
        /// </summary>
        private Insurant _insurant;
        private EhealthCard _card;
        /// <summary>
        /// The patient's stored entries plus, last, the entry built from the card.
        /// </summary>
        private IList<InsurantWrapper> _insurants = new List<InsurantWrapper>();
        private ImportState _importState;

        public ImportEhealthCardViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, ICardTerminalService cardTerminalService,
            IAlertsService alertsService, IExternalApplicationsService externalApplicationsService)
        {
            _databaseFactory = databaseFactory;
            _cardTerminalService = cardTerminalService;
            _alertsService = alertsService;
            ImportCommand = new MvxAsyncCommand(ImportAsync);
            // Save runs on a worker thread and the page closes with true only after it has written
            // both rows.
            SaveCommand = new MvxAsyncCommand(async () =>
            {
                await Task.Run(Save);
                await navigationService.Close(this, true);
            });
            CancelCommand = new MvxAsyncCommand(() => navigationService.Close(this, false));
            // Marks only the tapped wrapper and clears all others, keeping exactly one selected
            // for Save to find.
            SelectInsurantCommand = new MvxCommand<InsurantWrapper>(selected =>
            {
                foreach (var wrapper in Insurants)
                {
                    wrapper.IsSelected = wrapper == selected;
                }
            });
            ShowMapCommand = new MvxAsyncCommand(() => externalApplicationsService.ShowOnMapTaskAsync(Patient));
        }

        public Patient Patient
        {
            get => _patient;
            set
            {
                SetProperty(ref _patient, value);
                RaisePropertyChanged(nameof(ZipCodeAndCity));
            }
        }

        public string ZipCodeAndCity => $"{Patient?.PostalCode} {Patient?.City}".Trim();

        /// <summary>The insurance data read from the card.</summary>
        public Insurant Insurant
        {
            get => _insurant;
            set => SetProperty(ref _insurant, value);
        }

        /// <summary>The eGK read, or null for a KVK.</summary>
        public EhealthCard Card
        {
            get => _card;
            set => SetProperty(ref _card, value);
        }

        public IList<InsurantWrapper> Insurants
        {
            get => _insurants;
            set => SetProperty(ref _insurants, value);
        }

        public ImportState ImportState
        {
            get => _importState;
            set => SetProperty(ref _importState, value);
        }

        public IMvxAsyncCommand ImportCommand { get; }
        public IMvxAsyncCommand SaveCommand { get; }
        public IMvxAsyncCommand CancelCommand { get; }
        public IMvxCommand SelectInsurantCommand { get; }
        public IMvxAsyncCommand ShowMapCommand { get; }

        public override void Prepare(Patient parameter)
        {
            _patient = parameter;
        }

        private async Task ImportAsync()
        {
            // Every failure below lands in the catch, which shows the exception's message under
            // the card-reading heading and stops before any list is built.
            ImportState = ImportState.ReadingEgk;
            try
            {
                // Getting the terminal runs on a worker thread; the finally that disconnects is
                // entered only once ConnectAsync has succeeded.
                var terminal = await Task.Run(() => _cardTerminalService.GetCardTerminal());
                await terminal.ConnectAsync();
                try
                {
                    await terminal.RequestCardAsync();
                    ImportState = ImportState.FetchDataInProgress;
                    await ReadAsync(terminal);
                }
                finally
                {
                    // Runs whether requesting or reading the card succeeded or threw, so the
                    // terminal is released before the catch shows an error.
                    await terminal.DisconnectAsync(true);
                }
            }
            catch (Exception e)
            {
                ImportState = ImportState.NotAttempted;
                await _alertsService.DisplayAlertAsync(Resources.Contacts.ReadeGK, e.Message, General.Ok);
                return;
            }

            var existing = await Task.Run(() =>
            {
                using var database = _databaseFactory();
                return database.Connection.Table<Insurant>().Where(i => i.PatientId == Patient.Id).ToList();
            });
            var fromCard = new InsurantWrapper(Insurant, "Neue Versichertendaten");
            // Loads the patient's stored entries by her Id and appends the card's entry last. The
            // first stored entry whose InsurantNumber and CardIk both equal the card's is
            // preselected, otherwise the card's own entry. Example: a stored entry with the same
            // number and IK is preselected, so saving updates it instead of adding a second one.
            Insurants = existing.Select(i => new InsurantWrapper(i)).Append(fromCard).ToList();
            (Insurants.FirstOrDefault(i => i.Insurant.InsurantNumber == Insurant.InsurantNumber && i.Insurant.CardIk == Insurant.CardIk) ?? fromCard).IsSelected = true;
            ImportState = ImportState.FetchDataSucceeded;
        }

        /// <summary>Reads an eGK; a card without the eGK application is read as a KVK.</summary>
        private async Task ReadAsync(ICardTerminal terminal)
        {
            // Writes the card data straight into the Patient instance. Only a SmartCardException
            // from SelectEgkAsync switches to the KVK branch; any other exception, or a failure in
            // that branch, reaches ImportAsync. Since the Patient instance stays the same, Patient
            // and ZipCodeAndCity are raised by hand in both branches.
            var patient = Patient;
            // Each card read gives a statutory entry stamped with the time of the read, whichever
            // card type it turns out to be.
            var insurant = new Insurant { PayingAuthorityType = PayingAuthorityType.Shi, CardReadDate = DateTime.Now };
            try
            {
                await terminal.SelectEgkAsync();
            }
            catch (SmartCardException)
            {
                await terminal.SelectKvkAsync();
                var kvk = await terminal.ReadHealthInsuranceCardDataAsync();
                patient.Title = kvk.Title;
                patient.FirstName = kvk.FirstName;
                patient.LastName = kvk.LastName;
                patient.Birthday = kvk.BirthDate;
                patient.Street = kvk.Street;
                patient.PostalCode = kvk.PostalCode;
                patient.City = kvk.City;
                patient.CountryCode = kvk.CountryCode;
                insurant.InsurantNumber = kvk.InsurantNumber;
                // the old card's eight-digit code (tag 81) becomes the nine-digit IK: '10' and its last seven digits
                insurant.CardIk = kvk.InsuranceInstitutionCode?.Length == 8 ? "10" + kvk.InsuranceInstitutionCode.Substring(1) : kvk.InsuranceInstitutionCode;
                insurant.InsuranceName = kvk.InsuranceName;
                insurant.InsuranceEndDate = kvk.ValidUntil;
                // Card is cleared for a KVK, so a card from an earlier read in this page is not
                // kept.
                Card = null;
                Insurant = insurant;
                await RaisePropertyChanged(nameof(Patient));
                await RaisePropertyChanged(nameof(ZipCodeAndCity));
                return;
            }

            var card = await terminal.ReadEhealthCardDataAsync();
            var person = card.PatientData.Insurant.Patient;
            var address = person.StreetAddress;
            patient.Title = person.Title;
            patient.FirstName = person.FirstName;
            // The name prefix goes in front of the last name, and a blank prefix is dropped; for
            // example a prefix "von" and "Berg" give "von Berg", and no prefix gives "Berg".
            patient.LastName = string.Join(" ", new[] { person.Prefix, person.LastName }.Where(p => !string.IsNullOrWhiteSpace(p)));
            patient.Birthday = person.BirthDate;
            // Without a street address on the card, the patient's street, postal code, city and
            // country keep their earlier values.
            if (address != null)
            {
                // House number after the street; when one of them is missing, Trim removes the
                // leftover space.
                patient.Street = $"{address.Street} {address.HouseNumber}".Trim();
                patient.PostalCode = address.PostalCode;
                patient.City = address.City;
                patient.CountryCode = address.Country?.Code;
            }
            var coverage = card.PublicInsuranceData.Insurant.InsuranceCoverage;
            insurant.InsurantNumber = card.PatientData.Insurant.InsurantId;
            // The number is formatted with the invariant culture, so the IK string does not depend
            // on the device's regional settings.
            insurant.CardIk = coverage.PayingAuthority.InstitutionCode.ToString(System.Globalization.CultureInfo.InvariantCulture);
            insurant.InsuranceName = coverage.PayingAuthority.Name;
            insurant.InsuranceEndDate = coverage.End;
            Card = card;
            Insurant = insurant;
            await RaisePropertyChanged(nameof(Patient));
            await RaisePropertyChanged(nameof(ZipCodeAndCity));
        }

        /// <summary>Stores the patient and the card's insurance in the chosen entry.</summary>
        private void Save()
        {
            // The patient is identified first, so a new patient has her key before it is copied
            // into target.PatientId. The selected entry, stored or the card's own, takes every
            // field read from the card. Both are stamped with the same time, and both rows are
            // written in one transaction, so neither is stored without the other.
            var now = DateTime.Now;
            Patient.IdentifyIfNew(now);
            var target = Insurants.First(i => i.IsSelected).Insurant;
            target.PatientId = Patient.Id;
            target.PayingAuthorityType = Insurant.PayingAuthorityType;
            target.InsurantNumber = Insurant.InsurantNumber;
            target.CardIk = Insurant.CardIk;
            target.InsuranceName = Insurant.InsuranceName;
            target.InsuranceEndDate = Insurant.InsuranceEndDate;
            target.CardReadDate = Insurant.CardReadDate;
            target.IdentifyIfNew(now);
            using var database = _databaseFactory();
            database.Connection.RunInTransaction(() =>
            {
                database.Connection.InsertOrReplace(Patient);
                database.Connection.InsertOrReplace(target);
            });
        }
    }
}
