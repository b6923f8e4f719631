/*
 * Contract for a message channel: Open starts receiving, SendDataAsync sends string or object
 * payloads to a named peer, PacketReceived delivers incoming strings, and Close ends the channel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MelveMex.Sync.Client.Connection
{
    public interface IConnection
    {
        Task Open();

        Task SendDataAsync(string to, object data);
        
        Task SendDataAsync(string to, object data, CancellationToken cancellationToken);
        
        Task SendDataAsync(string to, string data);
        
        Task SendDataAsync(string to, string data, CancellationToken cancellationToken);
        
        Task Close();

        event EventHandler<PacketReceivedEventArgs> PacketReceived;
    }
}
