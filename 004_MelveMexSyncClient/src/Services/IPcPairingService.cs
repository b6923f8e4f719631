/*
 * PC-side pairing from a customer id and pairing code, with application-specific data and a
 * caller-supplied verify callback; it returns a PcPairingResult while Status and StatusChanged
 * report progress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.Client.Data;

namespace MelveMex.Sync.Client.Services
{
    public interface IPcPairingService
    {
        event EventHandler<EventArgs> StatusChanged;
        PairingStatus Status { get; }

        Task<PcPairingResult> PairAsync(string customerId, string pairingCode, Dictionary<string, object> applicationSpecificData, Func<Dictionary<string, object>, Task> verifyApplicationSpecificData, CancellationToken cancellationToken = default(CancellationToken));
    }
}
