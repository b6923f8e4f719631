/*
 * Handles PIN entry for an encrypted local database on two screens: one logs in with a PIN, the
 * other sets a new PIN by asking for it twice. Both start their work from the Pin setter once the
 * bound text reaches PinLength characters. Each runs the database call on a worker thread through
 * the injected factory and then navigates to the start selection. The login screen keeps a
 * failed-attempt count in a file, so the count and its hint survive restarts until a successful
 * login.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Resources;
using CalmeTor.Core.Services;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace CalmeTor.Core.ViewModels
{
    /// <summary>Logs in with the PIN: the PIN opens the encrypted database; a wrong PIN is counted.</summary>
    public class PinInputViewModel : MvxViewModel
    {
        /// <summary>
        /// Both screens trigger on exactly this length, and the reset screen reads it from here, so
        /// a PIN set there always fits the login screen.
        /// </summary>
        public const int PinLength = 4;

        private readonly IMvxNavigationService _navigationService;
        private readonly Func<DatabaseContext> _databaseFactory;
        private readonly IPathsService _pathsService;
        private string _hint;
        private string _pin;
        private bool _isLoggingIn;

        public PinInputViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory, IPathsService pathsService)
        {
            _navigationService = navigationService;
            _databaseFactory = databaseFactory;
            _pathsService = pathsService;
            // The hint comes from the stored count. For example, after two wrong PINs and a
            // restart, the screen opens with the wrong-PIN hint formatted with 2.
            var failed = FailedLoginAttempts;
            _hint = failed == 0 ? General.PinHintLogin : string.Format(CultureInfo.CurrentCulture, General.PinHintWrong, failed);
        }

        public string Hint
        {
            get => _hint;
            set => SetProperty(ref _hint, value);
        }

        public string Pin
        {
            get => _pin;
            set
            {
                // SetProperty returns false for an unchanged value, so setting the same text again
                // starts nothing. A complete PIN typed while a login is running is stored but
                // starts no second login.
                if (SetProperty(ref _pin, value) && value?.Length == PinLength && !IsLoggingIn)
                {
                    _ = LoginAsync(value);
                }
            }
        }

        public bool IsLoggingIn
        {
            get => _isLoggingIn;
            set => SetProperty(ref _isLoggingIn, value);
        }

        /// <summary>Wrong PINs entered since the last login.</summary>
        public int FailedLoginAttempts
        {
            get
            {
                var path = _pathsService.GetFailedLoginAttemptsPath();
                // A missing file, or text that does not parse as an int, counts as zero attempts.
                return File.Exists(path) && int.TryParse(File.ReadAllText(path), out var count) ? count : 0;
            }
            private set
            {
                var path = _pathsService.GetFailedLoginAttemptsPath();
                // WriteAllText needs the folder to exist, and CreateDirectory does nothing when it
                // already does.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        private async Task LoginAsync(string pin)
        {
            IsLoggingIn = true;
            try
            {
                var loggedIn = await Task.Run(() =>
                {
                    using var database = _databaseFactory();
                    return database.Login(pin);
                });
                if (loggedIn)
                {
                    FailedLoginAttempts = 0;
                    await _navigationService.Navigate<AppStartSelectionViewModel>();
                    return;
                }
                // Reads the file, adds one and writes it back: a stored 2 becomes 3, and the hint
                // then shows 3.
                var failed = FailedLoginAttempts + 1;
                FailedLoginAttempts = failed;
                Hint = string.Format(CultureInfo.CurrentCulture, General.PinHintWrong, failed);
                // Clearing the field lets the user type again. The empty value is shorter than
                // PinLength, so it starts no login.
                Pin = string.Empty;
            }
            finally
            {
                // Also runs on the success path, after the navigation has been awaited.
                IsLoggingIn = false;
            }
        }
    }

    /// <summary>Sets the PIN: entered twice; on the first start it creates the encrypted database.</summary>
    public class PinResetViewModel : MvxViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly Func<DatabaseContext> _databaseFactory;
        private string _hint = General.PinHintFirstStart;
        private string _pin;
        private string _firstPin;

        public PinResetViewModel(IMvxNavigationService navigationService, Func<DatabaseContext> databaseFactory)
        {
            _navigationService = navigationService;
            _databaseFactory = databaseFactory;
        }

        public string Hint
        {
            get => _hint;
            set => SetProperty(ref _hint, value);
        }

        public string Pin
        {
            get => _pin;
            set
            {
                if (SetProperty(ref _pin, value) && value?.Length == PinInputViewModel.PinLength)
                {
                    _ = EnterAsync(value);
                }
            }
        }

        private async Task EnterAsync(string pin)
        {
            // Each entry starts from an empty field, and the empty value does not call this method
            // again. The first PIN is held, and the second is compared with it; a mismatch returns
            // to the first step.
            Pin = string.Empty;
            if (_firstPin == null)
            {
                _firstPin = pin;
                Hint = General.PinHintConfirm;
                return;
            }
            if (_firstPin != pin)
            {
                _firstPin = null;
                Hint = General.PinHintMismatch;
                return;
            }
            await Task.Run(() =>
            {
                using var database = _databaseFactory();
                database.SetPin(pin);
            });
            await _navigationService.Navigate<AppStartSelectionViewModel>();
        }
    }
}
