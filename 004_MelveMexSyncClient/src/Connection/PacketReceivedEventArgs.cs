/*
 * Carries one received string payload for a connection's PacketReceived event.
 */
using System;

namespace MelveMex.Sync.Client.Connection
{
    public class PacketReceivedEventArgs : EventArgs
    {
        public PacketReceivedEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }
}
