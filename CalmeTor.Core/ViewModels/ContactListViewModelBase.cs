/*
 * Base for contact lists. It loads care cases (open ones unless LoadAsync is overridden) and
 * narrows them by a name search and by a filter. The All filter sorts contacts by name, and Nearby
 * keeps those within the GPS radius option, sorted by distance. RefreshAsync loads and then
 * filters. Choosing a filter refetches the phone's position when Nearby is chosen, while a search
 * change only filters the kept data again. The generic Filter works for any item type given a way
 * to reach its patient. The static helpers for name matching, distance and address lines are also
 * used outside this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Models;
using CalmeTor.Core.Services;
using CalmeTor.Core.Services.Exceptions;
using MvvmCross.ViewModels;

namespace CalmeTor.Core.ViewModels.BaseClasses
{
    /// <summary>A filter of a contacts list.</summary>
    public sealed class ContactFilter
    {
        /// <summary>
        /// The constructor is private and these two fields are the only instances, so filters are
        /// compared by reference.
        /// </summary>
        public static readonly ContactFilter All = new ContactFilter("Alle");
        public static readonly ContactFilter Nearby = new ContactFilter("In der Nähe");

        private ContactFilter(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// ToString returns the name, for example as the text shown in a picker.
        /// </summary>
        public override string ToString() => Name;
    }

    /// <summary>
    /// A list of contacts (the open care cases, unless a list loads other ones) that the user filters: all of them, or those nearby (within the search radius of the settings,
    /// nearest first), and searches by name.
    /// </summary>
    public abstract class ContactListViewModelBase : MvxViewModel, IRefreshableViewModel
    {
        private readonly ILocationService _locationService;
        private readonly IOptionsService _optionsService;
        private readonly IAlertsService _alertsService;
        private ContactFilter _contactFilter = ContactFilter.All;
        private string _searchTerm;
        private bool _isLoading;
        /// <summary>
        /// Holds the last position found for Nearby. When it is null, DistanceInKm gives null for
        /// every item.
        /// </summary>
        private Location _currentLocation;
        private List<MedicalCase> _medicalCases = new List<MedicalCase>();
        private IList<ContactWrapper> _filteredContacts = new List<ContactWrapper>();

        protected ContactListViewModelBase(Func<DatabaseContext> databaseFactory, ILocationService locationService, IOptionsService optionsService, IAlertsService alertsService)
        {
            DatabaseFactory = databaseFactory;
            _locationService = locationService;
            _optionsService = optionsService;
            _alertsService = alertsService;
        }

        protected Func<DatabaseContext> DatabaseFactory { get; }

        public IList<ContactFilter> AllContactFilters { get; } = new[] { ContactFilter.All, ContactFilter.Nearby };

        public ContactFilter ContactFilter
        {
            get => _contactFilter;
            set
            {
                // A null value becomes All, so ContactFilter is never null.
                if (SetProperty(ref _contactFilter, value ?? ContactFilter.All))
                {
                    // A setter can't await, so the discard starts FilterAsync without waiting for
                    // the location lookup.
                    _ = FilterAsync();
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
                    // A search change filters again but doesn't fetch the location anew.
                    ApplyFilter();
                }
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public IList<ContactWrapper> FilteredContacts
        {
            get => _filteredContacts;
            set => SetProperty(ref _filteredContacts, value);
        }

        public override Task Initialize() => RefreshAsync();

        /// <summary>Loads the contacts anew and filters them.</summary>
        public async Task RefreshAsync()
        {
            // Loading has to finish before filtering, because FilterAsync works on _medicalCases.
            await LoadAsync();
            await FilterAsync();
        }

        /// <summary>Filters the loaded contacts; for "nearby" it first finds the phone's position.</summary>
        private async Task FilterAsync()
        {
            if (ContactFilter == ContactFilter.Nearby)
            {
                // IsLoading is true only during the location lookup, and the finally block resets
                // it even if the lookup throws.
                IsLoading = true;
                try
                {
                    _currentLocation = await _locationService.GetCurrentLocation();
                    // The Nearby filter stays chosen after a null location. With no position every
                    // distance is null, so the list comes out empty.
                    if (_currentLocation == null)
                    {
                        await _alertsService.DisplayAlertAsync("Standort", "Der Standort konnte nicht ermittelt werden.", "OK");
                    }
                }
                catch (LocationServiceDisabledException e)
                {
                    _currentLocation = null;
                    await _alertsService.DisplayAlertAsync("Standort", e.Message, "OK");
                }
                finally
                {
                    IsLoading = false;
                }
            }
            // Runs for both filters and after a failed lookup, so the list is rebuilt in every
            // case.
            ApplyFilter();
        }

        /// <summary>Reads the contacts from the database.</summary>
        protected virtual async Task LoadAsync()
        {
            _medicalCases = await Task.Run(() =>
            {
                using var database = DatabaseFactory();
                return database.Connection.OpenMedicalCases();
            });
        }

        /// <summary>Shows the loaded contacts that pass the filter and the search.</summary>
        protected virtual void ApplyFilter()
            => FilteredContacts = Filter(_medicalCases, m => m.Patient).Select(m => new ContactWrapper(m.Item, m.Distance)).ToList();

        /// <summary>The items whose patient passes the filter and the search, in the list's order, with the distance when nearby.</summary>
        protected IEnumerable<(T Item, double? Distance)> Filter<T>(IEnumerable<T> items, Func<T, Patient> patientOf)
        {
            // The search is applied first, so a distance is computed only for items that match it.
            var found = items.Where(i => MatchesSearch(patientOf(i), SearchTerm));
            if (ContactFilter != ContactFilter.Nearby)
            {
                // Under All, items carry no distance and sort by NameWithComma, ignoring case in
                // the current culture.
                return found.Select(i => (Item: i, Distance: (double?)null)).OrderBy(i => patientOf(i.Item).NameWithComma, StringComparer.CurrentCultureIgnoreCase);
            }
            // The radius is read on each filtering, so a changed setting applies the next time. It
            // is compared with kilometres.
            var radius = _optionsService.GetOption(OptionIdentifiers.GpsRadius);
            // Example: with radius 10 and distances 3.2, 12.0 and 7.5, the list keeps 3.2 then
            // 7.5. A null distance fails the <= test and drops out.
            return found
                .Select(i => (Item: i, Distance: DistanceInKm(_currentLocation, patientOf(i).Location)))
                .Where(i => i.Distance <= radius)
                .OrderBy(i => i.Distance)
                .Select(i => (i.Item, i.Distance));
        }

        /// <summary>Whether each word of the search term begins a part of the patient's name.</summary>
        public static bool MatchesSearch(Patient patient, string searchTerm)
        {
            // The name is split on spaces and hyphens. Example: first name "A-B" and last name "C"
            // give the parts A, B and C.
            var nameParts = $"{patient.FirstName} {patient.LastName}".Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);
            // Each search word must start some name part, in any order, and one part may serve
            // several words. A null or blank term has no words, so All is true and every patient
            // matches.
            return (searchTerm ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .All(word => nameParts.Any(p => p.StartsWith(word, StringComparison.CurrentCultureIgnoreCase)));
        }

        /// <summary>The great-circle distance between two positions, or null if one is unknown.</summary>
        public static double? DistanceInKm(Location from, Location to)
        {
            if (from == null || to == null)
            {
                return null;
            }
            // This is the mean earth radius in kilometres, which makes the result kilometres.
            const double earthRadius = 6371;
            double Radians(double degrees) => degrees * Math.PI / 180;
            var latitudeDelta = Radians(to.Latitude - from.Latitude);
            var longitudeDelta = Radians(to.Longitude - from.Longitude);
            // This is the haversine formula: a is the squared half-chord, and atan2 turns it into
            // the central angle. Example: one degree of latitude apart gives about 111.2 km.
            var a = Math.Pow(Math.Sin(latitudeDelta / 2), 2)
                    + Math.Cos(Radians(from.Latitude)) * Math.Cos(Radians(to.Latitude)) * Math.Pow(Math.Sin(longitudeDelta / 2), 2);
            return earthRadius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>The address line of a patient, with the distance when known.</summary>
        protected static string AddressLine(Patient patient, double? distance)
        {
            // Joins the street and "postcode city" with a comma, leaving out empty parts. With
            // only a city there is no stray comma or leading space.
            var address = string.Join(", ", new[] { patient.Street, $"{patient.PostalCode} {patient.City}".Trim() }.Where(p => !string.IsNullOrWhiteSpace(p)));
            // A known distance adds one decimal in the current culture, such as "(4.3 km)".
            // TrimStart removes the leading space when the address is empty.
            return distance == null ? address : $"{address} ({distance:0.0} km)".TrimStart();
        }

        /// <summary>A care case in a contacts list.</summary>
        public class ContactWrapper
        {
            public ContactWrapper(MedicalCase medicalCase, double? distance)
            {
                MedicalCase = medicalCase;
                // The detail line is built once, when the wrapper is created, from the case's
                // patient and the distance.
                DetailText = AddressLine(medicalCase.Patient, distance);
            }

            public MedicalCase MedicalCase { get; }
            public string DetailText { get; }
        }
    }
}
