/*
 * App-side pairing: pairs using a customer id, a pairing code, device details and
 * application-specific data. The caller supplies a callback to verify application data, and the
 * call returns an AppPairingResult while Status and StatusChanged report progress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.Client.Data;

namespace MelveMex.Sync.Client.Services
{
    public interface IAppPairingService
    {
        event EventHandler<EventArgs> StatusChanged;
        PairingStatus Status { get; }

        Task<AppPairingResult> PairAsync(string customerId, string pairingCode, string deviceUuid, string deviceModel, string devicePlatform, Dictionary<string, object> applicationSpecificData, Func<Dictionary<string, object>, Task> verifyApplicationSpecificData, CancellationToken cancellationToken = default(CancellationToken));
    }
}
