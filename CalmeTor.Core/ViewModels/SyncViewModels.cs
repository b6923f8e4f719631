/*
 * Pairs the app with a PC and then transfers data with it. PairAsync sends the customer id, the
 * pairing code and device details, stores the returned keys and connection id as the pairing
 * option and, on success, calls TransferAsync at once. TransferAsync collects the app's data from
 * the database and sends it with the stored keys. It then marks the sent data and stores the PC's
 * answer in one database step before advancing the sync number. Both share IsBusy, which disables
 * both commands while either runs, and Status, which is cleared and replaced by an alert when a
 * call fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Models;
using CalmeTor.Core.Services;
using CalmeTor.Core.ViewModels.BaseClasses;
using MelveMex.Sync.AppData;
using MelveMex.Sync.Client.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace CalmeTor.Core.ViewModels.Sync
{
    /// <summary>
    /// The data transfer with MelveMex PC: the first time the user pairs the app with the customer id and the code
    /// that the PC shows; the app keeps the pairing and transfers with it, then and later.
    /// </summary>
    public class PairingCodeViewModel : MvxViewModel, IRefreshableViewModel
    {
        /// <summary>
        /// Each pairing and each transfer creates its own token source with this limit and passes
        /// the token to the service call; an OperationCanceledException from that call is shown as
        /// the PC not answering.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(2);

        private readonly Func<DatabaseContext> _databaseFactory;
        private readonly IOptionsService _optionsService;
        private readonly IDeviceService _deviceService;
        private readonly IVersionService _versionService;
        private readonly IAlertsService _alertsService;
        private string _customerId;
        private string _pairingCode;
        private bool _isBusy;
        private string _status;

        public PairingCodeViewModel(Func<DatabaseContext> databaseFactory, IOptionsService optionsService, IDeviceService deviceService, IVersionService versionService, IAlertsService alertsService)
        {
            _databaseFactory = databaseFactory;
            _optionsService = optionsService;
            _deviceService = deviceService;
            _versionService = versionService;
            _alertsService = alertsService;
            PairCommand = new MvxAsyncCommand(PairAsync, () => !IsBusy);
            TransferCommand = new MvxAsyncCommand(TransferAsync, () => !IsBusy);
        }

        public string CustomerId
        {
            get => _customerId;
            set => SetProperty(ref _customerId, value);
        }

        public string PairingCode
        {
            get => _pairingCode;
            set => SetProperty(ref _pairingCode, value);
        }

        /// <summary>
        /// Read from the options on every access, with no cached copy; null means no pairing, and
        /// IsPaired, IsNotPaired and PairedText are all derived from it.
        /// </summary>
        public PcPairing Pairing => _optionsService.GetOption(OptionIdentifiers.PcPairing);

        public bool IsPaired => Pairing != null;

        public bool IsNotPaired => !IsPaired;

        /// <summary>
        /// Falls back to a generic PC name when the pairing carries none, for example when the PC
        /// sent no customerName string during pairing.
        /// </summary>
        public string PairedText => IsPaired ? $"Gekoppelt mit {Pairing.PcName ?? "MelveMex PC"} (Kunde {Pairing.CustomerId})" : null;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // The CanExecute of both commands reads IsBusy, so each change is announced to
                // both; while a pairing or a transfer runs, neither command can start.
                SetProperty(ref _isBusy, value);
                PairCommand.RaiseCanExecuteChanged();
                TransferCommand.RaiseCanExecuteChanged();
            }
        }

        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public IMvxAsyncCommand PairCommand { get; }
        public IMvxAsyncCommand TransferCommand { get; }

        /// <summary>The pairing may have been deleted in the settings meanwhile.</summary>
        public Task RefreshAsync() => RaiseAllPropertiesChanged();

        private async Task PairAsync()
        {
            IsBusy = true;
            Status = "Kopplung mit MelveMex PC …";
            try
            {
                using var timeout = new CancellationTokenSource(Timeout);
                // a pairing service pairs once: each attempt takes a new one
                var result = await Mvx.IoCProvider.Resolve<IAppPairingService>().PairAsync(CustomerId?.Trim(), PairingCode?.Trim(), (await _deviceService.GetDeviceId()).ToString(),
                    _deviceService.GetDeviceType(), _deviceService.GetOSInfo(), new Dictionary<string, object> { { "appVersion", _versionService.VersionString } },
                    data => Task.CompletedTask, timeout.Token);
                // A missing key, or a value that isn't a string, leaves PcName null.
                result.ApplicationSpecificData.TryGetValue("customerName", out var pcName);
                _optionsService.SetOption(OptionIdentifiers.PcPairing, new PcPairing
                {
                    CustomerId = CustomerId.Trim(), TransferConnectionId = result.TransferConnectionId, PcPublicKey = result.PcPublicKey,
                    AppPrivateKey = result.AppPrivateKey, PcName = pcName as string,
                });
                // Announces every property, so IsPaired, IsNotPaired and PairedText re-read the
                // option just stored.
                await RaiseAllPropertiesChanged();
            }
            catch (Exception e)
            {
                Status = null;
                await _alertsService.DisplayAlertAsync("Kopplung fehlgeschlagen", e is OperationCanceledException ? "MelveMex PC hat nicht geantwortet." : e.Message, "OK");
                // The return still runs the finally block, so IsBusy is reset, but the transfer
                // below is skipped after a failed pairing.
                return;
            }
            finally
            {
                IsBusy = false;
            }
            // Runs after the finally block has cleared IsBusy; TransferAsync sets it again itself.
            await TransferAsync();
        }

        /// <summary>Sends the app's data and stores the PC's answer.</summary>
        private async Task TransferAsync()
        {
            // The pairing is read once here, and this local is used for the whole transfer.
            var pairing = Pairing;
            IsBusy = true;
            Status = "Datenübertragung …";
            try
            {
                // The incremented number is stored only after the transfer and database step
                // succeed, so a failed transfer resends the same number: with 4 stored, this sends
                // 5, and 5 is kept only on success.
                var syncId = _optionsService.GetOption(OptionIdentifiers.SyncId) + 1;
                // Collecting runs on the thread pool with its own database context, which is
                // disposed when the lambda returns.
                var data = await Task.Run(() =>
                {
                    using var database = _databaseFactory();
                    return TransferData.Collect(database.Connection);
                });
                data.SyncId = syncId;
                data.AppDataSetId = (await _deviceService.GetDeviceId()).ToString();
                data.AppVersion = _versionService.VersionString;
                data.DataVersionIn = _optionsService.GetOption(OptionIdentifiers.PcDataVersion);
                // Stays null when the PC sends no answer; then the sent data is only marked, and
                // nothing is stored or counted as received.
                PcTransferData received = null;
                using var timeout = new CancellationTokenSource(Timeout);
                await Mvx.IoCProvider.Resolve<IAppTransferService>().TransferAsync(pairing.CustomerId, pairing.TransferConnectionId, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data)),
                    pairing.PcPublicKey, pairing.AppPrivateKey, (answer, token) =>
                    {
                        received = JsonConvert.DeserializeObject<PcTransferData>(Encoding.UTF8.GetString(answer));
                        return Task.CompletedTask;
                    }, timeout.Token);
                // Reached only when the transfer call returned without an exception, so data is
                // marked as transferred only after the call completed.
                await Task.Run(() =>
                {
                    using var database = _databaseFactory();
                    TransferData.MarkTransferred(database.Connection, data);
                    if (received != null)
                    {
                        TransferData.Store(database.Connection, received);
                    }
                });
                // Options are written after the database step; if that step throws, neither the
                // sync number nor the PC data version advances.
                _optionsService.SetOption(OptionIdentifiers.SyncId, syncId);
                if (received != null)
                {
                    // This version is sent back as DataVersionIn on the next transfer.
                    _optionsService.SetOption(OptionIdentifiers.PcDataVersion, received.DataVersion);
                }
                Status = $"Übertragung abgeschlossen: {data.Patients.Count} Patientinnen, {data.Tours.Count} Touren gesendet; {received?.Patients.Count ?? 0} Patientinnen empfangen.";
            }
            catch (Exception e)
            {
                Status = null;
                await _alertsService.DisplayAlertAsync("Übertragung fehlgeschlagen", e is OperationCanceledException ? "MelveMex PC hat nicht geantwortet." : e.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
