/*
 * Provides two screens for choosing what to document. The patient list counts each patient's open
 * care cases, filters by "in care" or all and by name, and opens the chosen patient's case list.
 * The case list shows that patient's cases newest first, marks the newest open one, and opens the
 * chosen case's encounters. Both load on a background task from a fresh database context and
 * rebuild their lists of wrappers. Creating a patient or a case goes through NavigateAndRefresh,
 * so the list reloads when the edit page closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Models;
using CalmeTor.Core.ViewModels.BaseClasses;
using CalmeTor.Core.ViewModels.Contacts;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace CalmeTor.Core.ViewModels.Documentation.CaseSelection
{
    /// <summary>GarleLix: the patient whose care is documented, chosen by filter and name.</summary>
    public class PatientListViewModel : MvxViewModel, IRefreshableViewModel
    {
        /// <summary>
        /// These filter names are also the texts offered in FilterOptions. ApplyFilter compares
        /// only against InCare, so any other value shows all patients.
        /// </summary>
        public const string AllPatients = "Alle";
        public const string InCare = "In Betreuung";

        private readonly Func<DatabaseContext> _databaseFactory;
        /// <summary>
        /// Keeps each patient with the number of open cases from the last RefreshAsync. Filter and
        /// search changes work on this list without touching the database.
        /// </summary>
        private List<(Patient Patient, int OpenCases)> _patients = new List<(Patient, int)>();
        private IList<PatientGarleLixWrapper> _filteredPatients = new List<PatientGarleLixWrapper>();
        /// <summary>
        /// Starts on InCare, so the first list shows only patients with at least one open case.
        /// </summary>
        private string _currentFilter = InCare;
        private string _searchTerm;

        public PatientListViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory)
        {
            _databaseFactory = databaseFactory;
            // Selecting a patient opens the patient's cases with plain Navigate, so this list is
            // not reloaded on return, unlike create and import.
            SelectPatientCommand = new MvxAsyncCommand<PatientGarleLixWrapper>(wrapper => navigationService.Navigate<MedicalCasesListViewModel, Patient>(wrapper.Patient));
            CreatePatientCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<EditPatientViewModel, Patient>(navigationService, new Patient()));
            ImportEhealthCardCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<ImportEhealthCardViewModel, Patient>(navigationService, new Patient()));
        }

        public IList<string> FilterOptions { get; } = new[] { InCare, AllPatients };

        public string CurrentFilter
        {
            get => _currentFilter;
            set
            {
                // SetProperty returns true only when the value changed, so setting the same filter
                // again doesn't rebuild the list.
                if (SetProperty(ref _currentFilter, value))
                {
                    ApplyFilter();
                }
            }
        }

        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                if (SetProperty(ref _searchTerm, value))
                {
                    ApplyFilter();
                }
            }
        }

        public IList<PatientGarleLixWrapper> FilteredPatients
        {
            get => _filteredPatients;
            set => SetProperty(ref _filteredPatients, value);
        }

        public IMvxAsyncCommand SelectPatientCommand { get; }
        public IMvxAsyncCommand CreatePatientCommand { get; }
        public IMvxAsyncCommand ImportEhealthCardCommand { get; }

        public override Task Initialize() => RefreshAsync();

        public async Task RefreshAsync()
        {
            // The query runs on a background task, and the database context is opened and disposed
            // inside it.
            _patients = await Task.Run(() =>
            {
                using var database = _databaseFactory();
                // Open cases are read once and counted per patient in memory. Example: a patient
                // with two open cases gets 2, and one with only closed cases gets 0.
                var openCases = database.Connection.Table<MedicalCase>().Where(m => m.IsOpen).ToList();
                return database.Connection.Table<Patient>().ToList().Select(p => (p, openCases.Count(m => m.PatientId == p.Id))).ToList();
            });
            ApplyFilter();
        }

        /// <summary>The patients in care (with an open care case), or all; whose names begin with the words searched for.</summary>
        private void ApplyFilter()
            => FilteredPatients = _patients
                .Where(p => (CurrentFilter != InCare || p.OpenCases > 0) && ContactListViewModelBase.MatchesSearch(p.Patient, SearchTerm))
                .OrderBy(p => p.Patient.NameWithComma, StringComparer.CurrentCultureIgnoreCase)
                .Select(p => new PatientGarleLixWrapper(p.Patient, p.OpenCases)).ToList();
    }

    public class PatientGarleLixWrapper
    {
        public PatientGarleLixWrapper(Patient patient, int openCases)
        {
            Patient = patient;
            // Example: 0 gives "Keine laufende Betreuung", 1 gives the singular text, and 3 gives
            // "3 laufende Betreuungen".
            DetailText = openCases == 0 ? "Keine laufende Betreuung" : openCases == 1 ? "1 laufende Betreuung" : $"{openCases} laufende Betreuungen";
        }

        public Patient Patient { get; }
        public string PatientNameWithComma => Patient.NameWithComma;
        public string DetailText { get; }
    }

    /// <summary>The care cases of the patient, the current one marked; the chosen one is documented.</summary>
    public class MedicalCasesListViewModel : MvxViewModel<Patient>, IRefreshableViewModel
    {
        private readonly Func<DatabaseContext> _databaseFactory;
        private Patient _patient;
        private IList<MedicalCaseGarleLixWrapper> _medicalCases = new List<MedicalCaseGarleLixWrapper>();

        public MedicalCasesListViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory)
        {
            _databaseFactory = databaseFactory;
            CancelCommand = new MvxAsyncCommand(() => navigationService.Close(this));
            SelectCaseCommand = new MvxAsyncCommand<MedicalCaseGarleLixWrapper>(wrapper => navigationService.Navigate<EncounterListViewModel, MedicalCase>(wrapper.MedicalCase));
            // PatientId ties the new case to this patient, so _patient must already be set by
            // Prepare.
            CreateNewMedicalCaseCommand = new MvxAsyncCommand(() => this.NavigateAndRefresh<EditMedicalCaseViewModel, MedicalCase>(navigationService, new MedicalCase { PatientId = _patient.Id }));
        }

        /// <summary>
        /// The null-conditional yields "Betreuungen: " if the title is read before Prepare.
        /// </summary>
        public string Title => $"Betreuungen: {_patient?.Name}";

        public IList<MedicalCaseGarleLixWrapper> MedicalCases
        {
            get => _medicalCases;
            set => SetProperty(ref _medicalCases, value);
        }

        public IMvxAsyncCommand CancelCommand { get; }
        public IMvxAsyncCommand SelectCaseCommand { get; }
        public IMvxAsyncCommand CreateNewMedicalCaseCommand { get; }

        /// <summary>
        /// MvvmCross calls Prepare with the navigation parameter before Initialize, so RefreshAsync
        /// can use _patient.
        /// </summary>
        public override void Prepare(Patient parameter) => _patient = parameter;

        public override Task Initialize() => RefreshAsync();

        /// <summary>The cases, newest first, each with its first child; the current case is the newest open one.</summary>
        public async Task RefreshAsync()
        {
            var cases = await Task.Run(() =>
            {
                using var database = _databaseFactory();
                // Each case passes through WithPatient before sorting. Descending CreatedAt puts
                // the newest case first.
                var found = database.Connection.Table<MedicalCase>().Where(m => m.PatientId == _patient.Id).ToList()
                    .Select(database.Connection.WithPatient).OrderByDescending(m => m.CreatedAt).ToList();
                // The first element that Children returns for each case becomes FirstChild, which
                // the wrapper reads for the birth date and the child's name.
                found.ForEach(m => m.FirstChild = database.Connection.Children(m)[0]);
                return found;
            });
            // The list is newest first, so the first open case found is the newest open one. When
            // no case is open, current is null and no row is marked.
            var current = cases.FirstOrDefault(m => m.IsOpen);
            // The comparison is by reference, so only the one instance found above is marked
            // current.
            MedicalCases = cases.Select(m => new MedicalCaseGarleLixWrapper(m, m == current)).ToList();
        }
    }

    public class MedicalCaseGarleLixWrapper
    {
        /// <summary>The birth and the child's name are those of the case's first child as the documentation knows it; without it, those of MelveMex PRO's child.</summary>
        public MedicalCaseGarleLixWrapper(MedicalCase medicalCase, bool isCurrentCase)
        {
            MedicalCase = medicalCase;
            IsCurrentCase = isCurrentCase;
            // FirstChild's DateOfBirth wins. ChildBirthday is used when there is no first child or
            // its date is null.
            Birth = medicalCase.FirstChild?.DateOfBirth ?? medicalCase.ChildBirthday;
            // Unlike Birth, the name falls back only when there is no first child. A first child
            // without a name gives a null name, not the case's ChildName.
            ChildName = medicalCase.FirstChild == null ? medicalCase.ChildName : medicalCase.FirstChild.Name;
        }

        public MedicalCase MedicalCase { get; }
        public bool IsCurrentCase { get; }
        public DateTime? Birth { get; }
        public string ChildName { get; }

        /// <summary>
        /// With a birth, the header shows the dd.MM.yyyy date and, if known, the child's name in
        /// parentheses. Otherwise it shows the estimated date, or plain "Betreuung" when neither
        /// date exists.
        /// </summary>
        public string HeaderText => Birth != null
            ? $"Wochenbett, Geburt am {Birth:dd.MM.yyyy}{(string.IsNullOrEmpty(ChildName) ? "" : " (" + ChildName + ")")}"
            : MedicalCase.ChildEstimatedDate != null ? $"Schwangerschaft, ET {MedicalCase.ChildEstimatedDate:dd.MM.yyyy}" : "Betreuung";

        /// <summary>
        /// Shows the open or closed state and the creation date as dd.MM.yyyy.
        /// </summary>
        public string DetailText => $"{(MedicalCase.IsOpen ? "läuft" : "abgeschlossen")}, angelegt am {MedicalCase.CreatedAt:dd.MM.yyyy}";
    }
}
