/*
 * Sets up the app's top-level navigation. After login, AppStartSelectionViewModel offers either
 * the main menu or the patient list. MainMenuViewModel turns each menu button into a navigation
 * command, and for tours it checks the database for a running tour before choosing which tour page
 * to open. Menu captions come from the General resources. The file also declares an interface for
 * sync server demo data: lists of ids, tokens and key pairs, with one method that serializes them
 * to a path and one that deserializes them.
 */
using System;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Models;
using CalmeTor.Core.Resources;
using CalmeTor.Core.ViewModels.Contacts;
using CalmeTor.Core.ViewModels.Documentation.CaseSelection;
using CalmeTor.Core.ViewModels.Sync;
using CalmeTor.Core.ViewModels.TelephoneConsultation;
using CalmeTor.Core.ViewModels.Tours;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace CalmeTor.Core.ViewModels
{
    /// <summary>After login: open the MelveMex app (main menu) or GarleLix (documentation).</summary>
    public class AppStartSelectionViewModel : MvxViewModel
    {
        /// <summary>
        /// Both commands only navigate and the constructor keeps no other state, so the two choices
        /// lead to MainMenuViewModel and PatientListViewModel.
        /// </summary>
        public AppStartSelectionViewModel(IMvxNavigationService navigationService)
        {
            OpenAppCommand = new MvxAsyncCommand(() => navigationService.Navigate<MainMenuViewModel>());
            OpenGarleLixCommand = new MvxAsyncCommand(() => navigationService.Navigate<PatientListViewModel>());
        }

        public IMvxAsyncCommand OpenAppCommand { get; }
        public IMvxAsyncCommand OpenGarleLixCommand { get; }
    }

    public class MainMenuViewModel : MvxViewModel
    {
        public MainMenuViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory)
        {
            // a running tour goes on; else a new one starts
            ToursCommand = new MvxAsyncCommand(async () =>
            {
                // A fresh context comes from the factory on each tap and is disposed when the
                // block ends, so it is opened only for the running-tour check.
                using (var database = databaseFactory())
                {
                    // When a running tour is found, the continue page opens and the return skips
                    // the new-tour navigation below.
                    if (TourListViewModelBase.RunningTour(database) != null)
                    {
                        await navigationService.Navigate<ContinueTourViewModel>();
                        return;
                    }
                }
                // Reached only when no running tour was found.
                await navigationService.Navigate<NewTourViewModel>();
            });
            ContactsCommand = new MvxAsyncCommand(() => navigationService.Navigate<PatientsListViewModel>());
            TelephoneConsultationCommand = new MvxAsyncCommand(() => navigationService.Navigate<SelectContactViewModel>());
            TransferCommand = new MvxAsyncCommand(() => navigationService.Navigate<PairingCodeViewModel>());
            // Same target as the start selection page, so the patient list for documentation is
            // reachable from both places.
            OpenGarleLixCommand = new MvxAsyncCommand(() => navigationService.Navigate<PatientListViewModel>());
        }

        /// <summary>
        /// Captions are read from the General resources on each get, not stored in the view model.
        /// </summary>
        public string Title => General.MainMenu;
        public string ServiceRecording => General.ServiceRecording;
        public string PatientContact => General.PatientContact;
        public string TelefonConsultation => General.TelefonConsultation;
        public string DataTransfert => General.DataTransfer;
        public string GarleLix => General.GarleLix;
        public string SyncSuggestionMessage => General.SyncSuggestion;

        public IMvxAsyncCommand ToursCommand { get; }
        public IMvxAsyncCommand ContactsCommand { get; }
        public IMvxAsyncCommand TelephoneConsultationCommand { get; }
        public IMvxAsyncCommand TransferCommand { get; }
        public IMvxAsyncCommand OpenGarleLixCommand { get; }

        /// <summary>Set by the page: rebuilds its toolbar menu.</summary>
        public Action RefreshToolbarMenuCallback { get; set; }
    }

}

namespace CalmeTor.Core.ViewModels.Documentation
{
    using System.Collections.Generic;
    using SyncServer.Contracts.Models;

    /// <summary>
    /// Holds lists of user ids, patient ids, registration tokens, RSA key pairs and documentation
    /// ids; SerializeDemoData takes a target file path while DeserializeDemoData takes none.
    /// </summary>
    public interface ISyncServerDemoDatenService
    {
        List<Guid> UserIds { get; set; }
        List<Guid> PatientIds { get; set; }
        List<string> RegistrationTokens { get; set; }
        List<RsaKeys> RsaKeysList { get; set; }
        List<Guid> DokumentationIds { get; set; }
        void SerializeDemoData(string filePath);
        void DeserializeDemoData();
    }
}
