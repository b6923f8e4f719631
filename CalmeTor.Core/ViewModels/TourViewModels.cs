/*
 * View models for tours, their visits, and the services and medicines recorded at a visit, plus a
 * telephone consultation that records a service with no tour. A page passes a Tour, Visit, Service
 * or Medicine to the next page as its parameter. Pages that return bool close with true when
 * something was saved, finished or deleted, and callers use that result to close themselves. Each
 * database step opens its own context from the factory on the thread pool and disposes it there. A
 * tour's IsLocked and IsFinished decide whether visits, services and medicines can still be added,
 * edited or deleted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Models;
using CalmeTor.Core.Resources;
using CalmeTor.Core.Services;
using CalmeTor.Core.ViewModels.BaseClasses;
using CalmeTor.Core.ViewModels.Contacts;
using CalmeTor.Core.ViewModels.Documentation;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace CalmeTor.Core.Util
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Drops the seconds and everything below them and keeps Kind: 14:37:52.5 becomes 14:37:00.
        /// </summary>
        public static DateTime WithoutSeconds(this DateTime dateTime)
            => new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0, dateTime.Kind);
    }
}

namespace CalmeTor.Core.ViewModels.Tours
{
    /// <summary>An entry of a list: a title, a detail and what a tap opens.</summary>
    public class ListItem
    {
        public ListItem(string title, string detail, IMvxCommand showCommand)
        {
            Title = title;
            Detail = detail;
            ShowCommand = showCommand;
        }

        public string Title { get; }
        public string Detail { get; }
        public IMvxCommand ShowCommand { get; }

        /// <summary>
        /// These return the same values as Title and ShowCommand, so a binding to either pair of
        /// names gets the same entry.
        /// </summary>
        public string Text => Title;
        public IMvxCommand SelectCommand => ShowCommand;
    }

    /// <summary>Entries of a list under a title.</summary>
    public class ListGroup : List<ListItem>
    {
        /// <summary>
        /// The group is itself the list of its items, so a grouped view gets both the entries and
        /// the Title from one object; Name returns the same title.
        /// </summary>
        public ListGroup(string title, IEnumerable<ListItem> items) : base(items)
        {
            Title = title;
        }

        public string Title { get; }
        public string Name => Title;
    }

    /// <summary>A page of tours: the earlier tours by month, each opened with its visits.</summary>
    public abstract class TourListViewModelBase : MvxViewModel, IRefreshableViewModel
    {
        /// <summary>
        /// Starts empty rather than null, so bindings made before the first refresh see no groups.
        /// </summary>
        private IList<ListGroup> _tourGroups = new List<ListGroup>();

        protected TourListViewModelBase(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory)
        {
            NavigationService = navigationService;
            DatabaseFactory = databaseFactory;
        }

        protected IMvxNavigationService NavigationService { get; }
        protected Func<DatabaseContext> DatabaseFactory { get; }

        public IList<ListGroup> TourGroups
        {
            get => _tourGroups;
            set => SetProperty(ref _tourGroups, value);
        }

        public override Task Initialize() => RefreshAsync();

        public virtual async Task RefreshAsync()
        {
            var tours = await Task.Run(() =>
            {
                using var database = DatabaseFactory();
                // Lists only finished tours, those with an EndDate; the running tour is found by
                // RunningTour instead. The filter is applied in the database query, and sorting by
                // newest start happens in memory.
                return database.Connection.Table<Tour>().Where(t => t.EndDate != null).ToList().OrderByDescending(t => t.StartDate).ToList();
            });
            var german = CultureInfo.GetCultureInfo("de-DE");
            // GroupBy keeps the order in which keys first occur, so with tours sorted newest
            // first, the newest month leads and each month's tours stay newest first. The key is
            // the German month name and year. The detail uses German number format with at most
            // one decimal, so 12.34 km shows as 12,3 and 15 as 15; transferred tours get an extra
            // note.
            TourGroups = tours.GroupBy(t => t.StartDate.ToString("MMMM yyyy", german))
                .Select(g => new ListGroup(g.Key, g.Select(tour => new ListItem(
                    string.Format(CultureInfo.InvariantCulture, "Tour vom {0:dd.MM.yyyy HH:mm}", tour.StartDate),
                    string.Format(german, "{0:0.#} km ohne, {1:0.#} km mit Zuschlag{2}", tour.DayKm, tour.NightKm, tour.IsTransferred ? ", übertragen" : string.Empty),
                    new MvxAsyncCommand(() => NavigationService.Navigate<TourViewModel, Tour, bool>(tour))))))
                .ToList();
        }

        /// <summary>The tour that is started and not finished, if there is one.</summary>
        public static Tour RunningTour(DatabaseContext database)
            => database.Connection.Table<Tour>().Where(t => t.EndDate == null).ToList().OrderByDescending(t => t.StartDate).FirstOrDefault();
    }

    /// <summary>Starts a tour in one of its modes: with the speedometer at start and end, with the total distance at the end, or without toll.</summary>
    public class NewTourViewModel : TourListViewModelBase
    {
        public NewTourViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, INumberPickerService numberPickerService)
            : base(navigationService, databaseFactory)
        {
            // Offers as the starting value the end reading of the most recently started tour that
            // has one, or 0 when none has; a null result from the picker starts no tour.
            StartStartEndKmCommand = new MvxAsyncCommand(async () =>
            {
                var lastEndKm = await Task.Run(() =>
                {
                    using var database = DatabaseFactory();
                    return database.Connection.Table<Tour>().Where(t => t.EndKm != null).ToList().OrderByDescending(t => t.StartDate).FirstOrDefault()?.EndKm;
                });
                var startKm = await numberPickerService.ShowNumberPicker(lastEndKm ?? 0, 6, 0, "Kilometerstand bei Tourbeginn");
                if (startKm != null)
                {
                    await StartAsync(TourMode.StartEndKm, startKm);
                }
            });
            // These modes start without a reading; Distance mode asks for the kilometres only when
            // the tour is finished.
            StartDistanceCommand = new MvxAsyncCommand(() => StartAsync(TourMode.Distance, null));
            StartNoTrackCommand = new MvxAsyncCommand(() => StartAsync(TourMode.NoTrack, null));
        }

        public IMvxAsyncCommand StartStartEndKmCommand { get; }
        public IMvxAsyncCommand StartDistanceCommand { get; }
        public IMvxAsyncCommand StartNoTrackCommand { get; }

        private async Task StartAsync(TourMode mode, decimal? startKm)
        {
            // The tour is stored before any page opens, so it already exists when the tour page
            // reloads it by Id.
            var tour = new Tour { Id = Guid.NewGuid(), Mode = mode, StartDate = DateTime.Now, StartKm = startKm };
            await Task.Run(() =>
            {
                using var database = DatabaseFactory();
                database.Connection.Insert(tour);
            });
            // This page is closed first, and then the new tour's page is opened.
            await NavigationService.Close(this);
            await NavigationService.Navigate<TourViewModel, Tour, bool>(tour);
        }
    }

    /// <summary>The running tour: go on with it, or finish it.</summary>
    public class ContinueTourViewModel : TourListViewModelBase
    {
        private Tour _tour;

        public ContinueTourViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory)
            : base(navigationService, databaseFactory)
        {
            // the tour finished on the tour page or here closes the continue page
            IMvxAsyncCommand ClosingWhenFinished<TViewModel>() where TViewModel : IMvxViewModel<Tour, bool> => new MvxAsyncCommand(async () =>
            {
                // Closes only on a true result, which FinishTourViewModel returns after saving and
                // TourViewModel returns after finishing through its own finish command.
                if (await NavigationService.Navigate<TViewModel, Tour, bool>(Tour))
                {
                    await NavigationService.Close(this);
                }
            });
            ShowTourCommand = ClosingWhenFinished<TourViewModel>();
            FinishTourCommand = ClosingWhenFinished<FinishTourViewModel>();
        }

        public Tour Tour
        {
            get => _tour;
            set => SetProperty(ref _tour, value);
        }

        public string FinishTourText => "Tour beenden";

        public IMvxAsyncCommand ShowTourCommand { get; }
        public IMvxAsyncCommand FinishTourCommand { get; }

        public override async Task RefreshAsync()
        {
            // Tour becomes null when no tour is running; the finished tours are then loaded by the
            // base list.
            Tour = await Task.Run(() =>
            {
                using var database = DatabaseFactory();
                return RunningTour(database);
            });
            await base.RefreshAsync();
        }
    }

    /// <summary>A tour with its visits; while it runs, visits are added and it is finished here.</summary>
    public class TourViewModel : MvxViewModel<Tour, bool>, IRefreshableViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly Func<DatabaseContext> _databaseFactory;
        private Tour _tour;
        private IList<ListItem> _visits = new List<ListItem>();

        public TourViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory)
        {
            _navigationService = navigationService;
            _databaseFactory = databaseFactory;
            // Both CanExecute lambdas dereference Tour, so Prepare must have set it before the
            // commands are queried. New visits are allowed until the tour is locked, and finishing
            // is offered until the tour is finished.
            NewVisitCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<NewVisitViewModel, Tour>(_navigationService, Tour), () => !Tour.IsLocked);
            FinishTourCommand = new MvxAsyncCommand(async () =>
            {
                if (await _navigationService.Navigate<FinishTourViewModel, Tour, bool>(Tour))
                {
                    // Returns true so that a continue page which opened this one closes as well.
                    await _navigationService.Close(this, true);
                }
            }, () => !Tour.IsFinished);
        }

        public Tour Tour
        {
            get => _tour;
            set
            {
                SetProperty(ref _tour, value);
                // IsLocked is derived from Tour, so it is announced together with it.
                RaisePropertyChanged(nameof(IsLocked));
            }
        }

        public bool IsLocked => Tour?.IsLocked == true;

        public IList<ListItem> Visits
        {
            get => _visits;
            set => SetProperty(ref _visits, value);
        }

        public IMvxAsyncCommand NewVisitCommand { get; }
        public IMvxAsyncCommand FinishTourCommand { get; }

        public override void Prepare(Tour parameter)
        {
            // Sets the field without notification; Prepare runs before Initialize, whose refresh
            // then assigns Tour through the property.
            _tour = parameter;
        }

        public override Task Initialize() => RefreshAsync();

        public async Task RefreshAsync()
        {
            var (tour, visits) = await Task.Run(() =>
            {
                using var database = _databaseFactory();
                var connection = database.Connection;
                // The tour is reloaded by Id, so a finish or lock done on another page shows here;
                // the object passed in only supplies the Id.
                var found = connection.Find<Tour>(Tour.Id);
                // Each visit gets its tour and case attached, plus two count queries, one for
                // services and one for medicines; the list is then sorted by creation time.
                return (found, connection.Table<Visit>().Where(v => v.TourId == found.Id).ToList()
                    .Select(v => (Visit: connection.WithTourAndCase(v),
                        Services: connection.Table<Service>().Count(s => s.VisitId == v.Id),
                        Medicines: connection.Table<Medicine>().Count(m => m.VisitId == v.Id)))
                    .OrderBy(v => v.Visit.CreatedAt).ToList());
            });
            Tour = tour;
            // The patient's name is the title; it is null when the visit has no case or the case
            // has no patient.
            Visits = visits.Select(v => new ListItem(v.Visit.MedicalCase?.Patient?.NameWithComma,
                $"{v.Services} Leistungen, {v.Medicines} Medikamente",
                new MvxAsyncCommand(() => this.NavigateAndRefresh<VisitViewModel, Visit>(_navigationService, v.Visit)))).ToList();
            // A reload can change IsLocked and IsFinished, so both commands re-check whether they
            // can run.
            NewVisitCommand.RaiseCanExecuteChanged();
            FinishTourCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>Finishes a tour: the kilometres driven, without and with surcharge, and their total.</summary>
    public class FinishTourViewModel : MvxViewModel<Tour, bool>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly Func<DatabaseContext> _databaseFactory;
        private readonly INumberPickerService _numberPickerService;
        private readonly IAlertsService _alertsService;
        /// <summary>
        /// Null in NoTrack mode and when a picker returns null; SaveAsync then skips both checks
        /// that use it.
        /// </summary>
        private decimal? _initialTotalKm;
        private decimal? _dayKm;
        private decimal? _nightKm;
        private decimal? _endKm;

        public FinishTourViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, INumberPickerService numberPickerService,
            IAlertsService alertsService)
        {
            _navigationService = navigationService;
            _databaseFactory = databaseFactory;
            _numberPickerService = numberPickerService;
            _alertsService = alertsService;
            SaveTourCommand = new MvxAsyncCommand(SaveAsync);
        }

        public string PageTitle => "Tour beenden";

        public Tour Tour { get; private set; }

        /// <summary>The kilometres driven as the speedometer or the total distance gives them.</summary>
        public decimal? InitialTotalKm
        {
            get => _initialTotalKm;
            set => SetProperty(ref _initialTotalKm, value);
        }

        public decimal? DayKm
        {
            get => _dayKm;
            set
            {
                // TotalKm is announced only when DayKm actually changed.
                if (SetProperty(ref _dayKm, value))
                {
                    RaisePropertyChanged(nameof(TotalKm));
                }
            }
        }

        /// <summary>The kilometres with surcharge are taken from those without, as far as these go.</summary>
        public decimal? NightKm
        {
            get => _nightKm;
            set
            {
                // The total before the change is kept. With 85 km without surcharge, setting 20 km
                // with surcharge gives 65 without and still 85 in all. Setting 100 gives 0 without
                // and a total of 100, since DayKm can't go below zero.
                var total = TotalKm ?? 0;
                if (SetProperty(ref _nightKm, value))
                {
                    DayKm = Math.Max(0, total - (value ?? 0));
                    RaisePropertyChanged(nameof(TotalKm));
                }
            }
        }

        /// <summary>The sum of both; a new total keeps the kilometres with surcharge and sets those without.</summary>
        public decimal? TotalKm
        {
            // Not stored but computed from the two parts; their setters announce its changes.
            get => (DayKm ?? 0) + (NightKm ?? 0);
            set
            {
                var total = value ?? 0;
                // Surcharge kilometres are cut to the new total before the rest goes to DayKm.
                // With 65 and 20, a total of 15 sets NightKm to 15 and then DayKm to 0. A total of
                // 100 keeps 20 and sets DayKm to 80.
                NightKm = Math.Min(NightKm ?? 0, total);
                DayKm = total - NightKm;
            }
        }

        public IMvxAsyncCommand SaveTourCommand { get; }

        public override void Prepare(Tour parameter)
        {
            Tour = parameter;
        }

        public override async Task Initialize()
        {
            switch (Tour.Mode)
            {
                case TourMode.StartEndKm:
                    // Asks for the end reading, starting from the start reading. The driven
                    // kilometres are end minus start, for example 12085 − 12000 = 85, and stay
                    // null when either reading is null.
                    _endKm = await _numberPickerService.ShowNumberPicker(Tour.StartKm ?? 0, 6, 0, "Kilometerstand bei Tourende");
                    InitialTotalKm = _endKm - Tour.StartKm;
                    break;
                case TourMode.Distance:
                    // Distance mode asks for the driven kilometres directly; NoTrack mode asks
                    // nothing and leaves InitialTotalKm null.
                    InitialTotalKm = await _numberPickerService.ShowNumberPicker(0, 3, 1, "Gefahrene Kilometer");
                    break;
            }
            // All kilometres start without surcharge. NightKm is assigned after DayKm, so its
            // setter recomputes DayKm from the total just set: with 85 km the result is 85 and 0.
            DayKm = InitialTotalKm ?? 0;
            NightKm = 0;
        }

        private async Task SaveAsync()
        {
            // A negative value comes only from an end reading below the start reading; a null
            // value compares false and passes.
            if (InitialTotalKm < 0)
            {
                await _alertsService.DisplayAlertAsync(PageTitle, "Der Kilometerstand bei Tourende liegt unter dem bei Tourbeginn.", General.Ok);
                return;
            }
            // Saving a sum that differs from the driven kilometres needs a yes; a no keeps the
            // page open.
            if (InitialTotalKm != null && TotalKm != InitialTotalKm
                && !await _alertsService.DisplayAlertAsync(PageTitle, string.Format(CultureInfo.CurrentCulture, "Die Summe weicht von den gefahrenen {0} km ab. Trotzdem speichern?", InitialTotalKm), General.Yes, General.No))
            {
                return;
            }
            Tour.EndDate = DateTime.Now;
            // EndKm is set only in StartEndKm mode, where it is the entered end reading, which a
            // later tour offers as its start.
            Tour.EndKm = _endKm;
            Tour.DayKm = DayKm ?? 0;
            Tour.NightKm = NightKm ?? 0;
            await Task.Run(() =>
            {
                using var database = _databaseFactory();
                database.Connection.Update(Tour);
            });
            // True tells the opening page that the tour was finished.
            await _navigationService.Close(this, true);
        }
    }

    /// <summary>The care cases to visit on a tour: a choice makes the visit and opens it.</summary>
    public class NewVisitViewModel : ContactListViewModelBase, IMvxViewModel<Tour, bool>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly ILocationService _locationService;
        private Tour _tour;

        public NewVisitViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, ILocationService locationService,
            IOptionsService optionsService, IAlertsService alertsService)
            : base(databaseFactory, locationService, optionsService, alertsService)
        {
            _navigationService = navigationService;
            _locationService = locationService;
            SelectContactCommand = new MvxAsyncCommand<ContactWrapper>(SelectAsync);
        }

        public IMvxAsyncCommand SelectContactCommand { get; }

        /// <summary>
        /// Belongs to the result interface this class implements alongside the contact list base;
        /// the class itself only holds it.
        /// </summary>
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        public void Prepare(Tour parameter) => _tour = parameter;

        /// <summary>The visit at the care case; the patient's position becomes the phone's, where it is known.</summary>
        private async Task SelectAsync(ContactWrapper contact)
        {
            Location location = null;
            try
            {
                location = await _locationService.GetCurrentLocation();
            }
            catch (Exception)
            {
                // the visit is made without a position
            }
            // The creation time orders the visits on the tour page.
            var visit = new Visit { Id = Guid.NewGuid(), TourId = _tour.Id, MedicalCaseId = contact.MedicalCase.Id, CreatedAt = DateTime.Now };
            await Task.Run(() =>
            {
                using var database = DatabaseFactory();
                database.Connection.Insert(visit);
                // The patient's stored position is replaced only when the phone gave one; a failed
                // lookup leaves it as it was.
                if (location != null)
                {
                    contact.MedicalCase.Patient.Location = location;
                    database.Connection.Update(contact.MedicalCase.Patient);
                }
                database.Connection.WithTourAndCase(visit);
            });
            // The selection page closes with true before the new visit's page opens.
            await _navigationService.Close(this, true);
            await _navigationService.Navigate<VisitViewModel, Visit, bool>(visit);
        }
    }

    /// <summary>A visit: its services and the medicines handed over.</summary>
    public class VisitViewModel : MvxViewModel<Visit, bool>, IRefreshableViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly Func<DatabaseContext> _databaseFactory;
        private IList<ListItem> _services = new List<ListItem>();
        private IList<ListItem> _medicines = new List<ListItem>();

        public VisitViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory)
        {
            _navigationService = navigationService;
            _databaseFactory = databaseFactory;
            // Both add commands check IsEditable, so a locked tour disables them.
            AddServiceCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<SelectServiceTypeViewModel, Visit>(_navigationService, Visit), () => IsEditable);
            AddMedicineCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<SelectMedicineTypeCategoryViewModel, Visit>(_navigationService, Visit), () => IsEditable);
            ShowContactInfoCommand = new MvxAsyncCommand(() => _navigationService.Navigate<ViewPatientViewModel, Patient, bool>(Visit.MedicalCase.Patient));
        }

        public Visit Visit { get; private set; }

        /// <summary>
        /// A visit without a loaded Tour, as for a telephone consultation, counts as editable; only
        /// a locked tour blocks changes.
        /// </summary>
        public bool IsEditable => Visit.Tour?.IsLocked != true;

        public IList<ListItem> Services
        {
            get => _services;
            set => SetProperty(ref _services, value);
        }

        public IList<ListItem> Medicines
        {
            get => _medicines;
            set => SetProperty(ref _medicines, value);
        }

        public IMvxAsyncCommand AddServiceCommand { get; }
        public IMvxAsyncCommand AddMedicineCommand { get; }
        public IMvxAsyncCommand ShowContactInfoCommand { get; }

        public override void Prepare(Visit parameter)
        {
            Visit = parameter;
        }

        public override Task Initialize() => RefreshAsync();

        public async Task RefreshAsync()
        {
            var (services, medicines) = await Task.Run(() =>
            {
                using var database = _databaseFactory();
                var connection = database.Connection;
                // All medicine types are loaded once and matched in memory by id, so there is no
                // query per medicine; a medicine whose type id matches none gets a null type and a
                // null title.
                var medicineTypes = connection.Table<MedicineType>().ToList();
                return (connection.Table<Service>().Where(s => s.VisitId == Visit.Id).ToList(),
                    connection.Table<Medicine>().Where(m => m.VisitId == Visit.Id).ToList()
                        .Select(m =>
                        {
                            m.MedicineType = medicineTypes.FirstOrDefault(t => t.MelveMexId == m.MedicineTypeId);
                            return m;
                        }).ToList());
            });
            // Sorted in memory by date, then start time. Each service and medicine is given this
            // page's Visit, so its edit page can reach the tour for the lock check and the patient
            // for the contact command.
            Services = services.OrderBy(s => s.Date).ThenBy(s => s.StartTime).Select(service =>
            {
                service.Visit = Visit;
                return new ListItem(service.ServiceType?.Name, EditServiceViewModel.Describe(service),
                    new MvxAsyncCommand(() => this.NavigateAndRefresh<EditServiceViewModel, Service>(_navigationService, service)));
            }).ToList();
            Medicines = medicines.Select(medicine =>
            {
                medicine.Visit = Visit;
                // The detail is the quantity followed by the handover date as dd.MM.yyyy,
                // formatted the same in every culture.
                return new ListItem(medicine.MedicineType?.Name, string.Format(CultureInfo.InvariantCulture, "{0} × am {1:dd.MM.yyyy}", medicine.Quantity, medicine.HandoverDate),
                    new MvxAsyncCommand(() => this.NavigateAndRefresh<EditMedicineViewModel, Medicine>(_navigationService, medicine)));
            }).ToList();
        }
    }

    /// <summary>The service types by category; the choice opens the new service.</summary>
    public class SelectServiceTypeViewModel : MvxViewModel<Visit, bool>
    {
        private readonly IMvxNavigationService _navigationService;

        public SelectServiceTypeViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public IList<ListGroup> ServiceTypeGroups { get; private set; }

        public override void Prepare(Visit parameter)
        {
            // The groups are built in Prepare from ServiceType.All; GroupBy keeps the order in
            // which each category first occurs.
            ServiceTypeGroups = ServiceType.All.GroupBy(t => t.Category)
                .Select(g => new ListGroup(g.Key, g.Select(type => new ListItem(type.Name, null, new MvxAsyncCommand(async () =>
                {
                    // The new service keeps Guid.Empty as its Id, which marks it as new in
                    // EditServiceViewModel, and gets today's date; this page closes with true once
                    // the edit page returns, whether the service was saved or not.
                    await _navigationService.Navigate<EditServiceViewModel, Service, bool>(
                        new Service { VisitId = parameter.Id, Visit = parameter, ServiceTypeId = type.Id, Date = DateTime.Today });
                    await _navigationService.Close(this, true);
                }))))).ToList();
        }
    }

    /// <summary>A time of a service, as its type requires it.</summary>
    public class TimeInputWrapper : MvxNotifyPropertyChanged
    {
        private TimeSpan? _value;

        /// <summary>
        /// Holds the edited time apart from the Service until saving; Store writes it into the
        /// matching Service property.
        /// </summary>
        public TimeInputWrapper(string text, TimeSpan? value, FieldRequirementState fieldRequirementState, Action<Service, TimeSpan?> store)
        {
            Text = text;
            _value = value;
            FieldRequirementState = fieldRequirementState;
            Store = store;
        }

        public string Text { get; }
        public FieldRequirementState FieldRequirementState { get; }
        public Action<Service, TimeSpan?> Store { get; }

        public TimeSpan? Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }
    }

    /// <summary>A service of a visit: its date and the times its type needs.</summary>
    public class EditServiceViewModel : MvxViewModel<Service, bool>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly Func<DatabaseContext> _databaseFactory;
        private readonly IAlertsService _alertsService;
        private bool _isNew;

        public EditServiceViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, IAlertsService alertsService)
        {
            _navigationService = navigationService;
            _databaseFactory = databaseFactory;
            _alertsService = alertsService;
            CancelCommand = new MvxAsyncCommand(() => _navigationService.Close(this, false));
            SaveCommand = new MvxAsyncCommand(async () =>
            {
                if (await SaveAsync())
                {
                    await _navigationService.Close(this, true);
                }
            }, () => IsEditable);
            SaveAndDocumentCommand = new MvxAsyncCommand(async () =>
            {
                if (await SaveAsync())
                {
                    await _navigationService.Close(this, true);
                    // The service page is closed before the case's documentation list opens.
                    await _navigationService.Navigate<EncounterListViewModel, MedicalCase>(Service.Visit.MedicalCase);
                }
            }, () => IsEditable);
            DeleteCommand = new MvxAsyncCommand(async () =>
            {
                // Deleting asks first; answering no leaves the service and the page as they are.
                if (!await _alertsService.DisplayAlertAsync(Service.ServiceType.Name, "Leistung wirklich löschen?", General.Yes, General.No))
                {
                    return;
                }
                await Task.Run(() =>
                {
                    using var database = _databaseFactory();
                    database.Connection.Delete(Service);
                });
                await _navigationService.Close(this, true);
            }, () => CanDelete);
            ShowContactInfoCommand = new MvxAsyncCommand(() => _navigationService.Navigate<ViewPatientViewModel, Patient, bool>(Service.Visit.MedicalCase.Patient));
        }

        public Service Service { get; private set; }

        public IList<TimeInputWrapper> VisibleTimeInputWrappers { get; private set; }

        /// <summary>Services of a finished or transferred tour stay as they are.</summary>
        public bool IsEditable => Service.Visit?.Tour?.IsLocked != true;

        public bool CanDelete => !_isNew && IsEditable;

        /// <summary>A service of a tour is not dated before the tour.</summary>
        public DateTime MinimumServiceDate => Service.Visit?.Tour?.StartDate.Date ?? new DateTime(1900, 1, 1);

        public IMvxAsyncCommand CancelCommand { get; }
        public IMvxAsyncCommand SaveCommand { get; }
        public IMvxAsyncCommand SaveAndDocumentCommand { get; }
        public IMvxAsyncCommand DeleteCommand { get; }
        public IMvxAsyncCommand ShowContactInfoCommand { get; }

        public override void Prepare(Service parameter)
        {
            Service = parameter;
            // A service not yet stored has an empty Guid, and only stored services can be deleted.
            _isNew = parameter.Id == Guid.Empty;
            var type = parameter.ServiceType;
            // The service type must be set, because each time field's requirement comes from it.
            // Hidden fields get no input, and the remaining fields keep the order start, end,
            // birth, abort.
            VisibleTimeInputWrappers = new[]
            {
                new TimeInputWrapper("Beginn", parameter.StartTime, type.StartTime, (s, t) => s.StartTime = t),
                new TimeInputWrapper("Ende", parameter.EndTime, type.EndTime, (s, t) => s.EndTime = t),
                new TimeInputWrapper("Geburt", parameter.BirthTime, type.BirthTime, (s, t) => s.BirthTime = t),
                new TimeInputWrapper("Abbruch", parameter.AbortTime, type.AbortTime, (s, t) => s.AbortTime = t),
            }.Where(w => w.FieldRequirementState != FieldRequirementState.Hidden).ToList();
        }

        /// <summary>The date and times of a service, as a list shows them.</summary>
        public static string Describe(Service service)
            => string.Join(", ", new[] { service.Date?.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) }
                .Concat(new[] { service.StartTime, service.EndTime }.Where(t => t != null).Select(t => t.Value.ToString(@"hh\:mm", CultureInfo.InvariantCulture))));

        /// <summary>Stores the service when its date and each required time are given.</summary>
        private async Task<bool> SaveAsync()
        {
            // Both checks block saving, but the message asks for the first missing required time
            // when there is one, and for the date only when no time is missing. A service with no
            // date and an empty required start time therefore gets the start-time message first.
            var missing = VisibleTimeInputWrappers.FirstOrDefault(w => w.FieldRequirementState == FieldRequirementState.Required && w.Value == null);
            if (Service.Date == null || missing != null)
            {
                await _alertsService.DisplayAlertAsync(Service.ServiceType.Name, $"Bitte geben Sie {(missing == null ? "das Datum" : "die Uhrzeit „" + missing.Text + "“")} ein.", General.Ok);
                return false;
            }
            // Every visible value is written back, including empty optional ones, which clear the
            // stored time.
            foreach (var wrapper in VisibleTimeInputWrappers)
            {
                wrapper.Store(Service, wrapper.Value);
            }
            Service.IdentifyIfNew(DateTime.Now);
            await Task.Run(() =>
            {
                using var database = _databaseFactory();
                // a telephone consultation's visit is stored with its service
                database.Connection.Insert(Service.Visit, "OR IGNORE");
                // InsertOrReplace stores new and edited services alike by their key.
                database.Connection.InsertOrReplace(Service);
            });
            return true;
        }
    }

    /// <summary>The medicine types from the PC: the favourites, then each category.</summary>
    public class SelectMedicineTypeCategoryViewModel : MvxViewModel<Visit, bool>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly Func<DatabaseContext> _databaseFactory;
        private IList<ListGroup> _medicineTypeCategories = new List<ListGroup>();

        public SelectMedicineTypeCategoryViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory)
        {
            _navigationService = navigationService;
            _databaseFactory = databaseFactory;
            CancelCommand = new MvxAsyncCommand(() => _navigationService.Close(this, false));
            ShowContactInfoCommand = new MvxAsyncCommand(() => _navigationService.Navigate<ViewPatientViewModel, Patient, bool>(Visit.MedicalCase.Patient));
        }

        public Visit Visit { get; private set; }

        public IList<ListGroup> MedicineTypeCategories
        {
            get => _medicineTypeCategories;
            set => SetProperty(ref _medicineTypeCategories, value);
        }

        public IMvxAsyncCommand CancelCommand { get; }
        public IMvxAsyncCommand ShowContactInfoCommand { get; }

        public override void Prepare(Visit parameter)
        {
            Visit = parameter;
        }

        public override async Task Initialize()
        {
            var types = await Task.Run(() =>
            {
                using var database = _databaseFactory();
                // Sorted by name, so each group below lists its types alphabetically.
                return database.Connection.Table<MedicineType>().ToList().OrderBy(t => t.Name).ToList();
            });
            ListItem Item(MedicineType type) => new ListItem(type.Name, type.PackageSize, new MvxAsyncCommand(async () =>
            {
                // Opens a new medicine with the chosen type and today's date; this page closes
                // with true after the edit page returns.
                await _navigationService.Navigate<EditMedicineViewModel, Medicine, bool>(
                    new Medicine { VisitId = Visit.Id, Visit = Visit, MedicineTypeId = type.MelveMexId, MedicineType = type, HandoverDate = DateTime.Today });
                await _navigationService.Close(this, true);
            }));
            // Favourites come first, then one group per category id in ascending order, so a
            // favourite also appears in its category. Empty groups are dropped, so with no
            // favourites the list starts with the first category.
            MedicineTypeCategories = new[] { new ListGroup("Favoriten", types.Where(t => t.IsFavorite).Select(Item)) }
                .Concat(types.GroupBy(t => t.CategoryId).OrderBy(g => g.Key).Select(g => new ListGroup("Kategorie " + g.Key, g.Select(Item))))
                .Where(g => g.Count > 0).ToList();
        }
    }

    /// <summary>A medicine handed over at a visit: date and quantity.</summary>
    public class EditMedicineViewModel : EditViewModelBase<Medicine>
    {
        private readonly IAlertsService _alertsService;

        public EditMedicineViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, IAlertsService alertsService)
            : base(navigationService, databaseFactory)
        {
            _alertsService = alertsService;
            DeleteCommand = new MvxAsyncCommand(async () =>
            {
                await Task.Run(() =>
                {
                    using var database = DatabaseFactory();
                    database.Connection.Delete(Medicine);
                });
                await NavigationService.Close(this, true);
            }, () => CanDelete);
            ShowContactInfoCommand = new MvxAsyncCommand(() => NavigationService.Navigate<ViewPatientViewModel, Patient, bool>(Medicine.Visit.MedicalCase.Patient));
        }

        public Medicine Medicine => Item;

        /// <summary>
        /// Follows the same lock rule as a visit: only a locked tour blocks changes, and CanDelete
        /// also needs a stored medicine.
        /// </summary>
        public bool IsEditable => Medicine.Visit?.Tour?.IsLocked != true;

        public bool CanDelete => !IsNew && IsEditable;

        public IMvxAsyncCommand DeleteCommand { get; }
        public IMvxAsyncCommand ShowContactInfoCommand { get; }

        protected override bool CanSave => IsEditable;

        protected override async Task<bool> ValidateAsync()
        {
            // Saving needs both a quantity above zero and a handover date; otherwise the alert is
            // shown and false is returned.
            if (Medicine.Quantity > 0 && Medicine.HandoverDate != null)
            {
                return true;
            }
            await _alertsService.DisplayAlertAsync(Medicine.MedicineType?.Name, "Bitte geben Sie das Datum und eine Menge über 0 ein.", General.Ok);
            return false;
        }
    }
}

namespace CalmeTor.Core.ViewModels.TelephoneConsultation
{
    using CalmeTor.Core.ViewModels.Tours;

    /// <summary>The telephone consultation: the contact is chosen and the consultation recorded as her service.</summary>
    public class SelectContactViewModel : ContactListViewModelBase
    {
        private readonly IMvxNavigationService _navigationService;

        public SelectContactViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, ILocationService locationService,
            IOptionsService optionsService, IAlertsService alertsService)
            : base(databaseFactory, locationService, optionsService, alertsService)
        {
            _navigationService = navigationService;
            SelectContactCommand = new MvxAsyncCommand<ContactWrapper>(async contact =>
            {
                // The visit has no TourId and isn't stored here; EditServiceViewModel inserts it
                // with the service on save, so cancelling there leaves nothing in the database.
                var visit = new Visit { Id = Guid.NewGuid(), MedicalCaseId = contact.MedicalCase.Id, CreatedAt = DateTime.Now, MedicalCase = contact.MedicalCase };
                // One reading of the clock gives both the date and the start time, cut to the
                // minute: 09:41:30 gives 09:41.
                var now = DateTime.Now;
                // This page closes before the service page opens.
                await _navigationService.Close(this);
                await _navigationService.Navigate<EditServiceViewModel, Service, bool>(new Service
                {
                    VisitId = visit.Id, Visit = visit, ServiceTypeId = ServiceType.TelephoneConsultationId, Date = now.Date,
                    StartTime = new TimeSpan(now.Hour, now.Minute, 0),
                });
            });
        }

        public IMvxAsyncCommand SelectContactCommand { get; }
    }
}
