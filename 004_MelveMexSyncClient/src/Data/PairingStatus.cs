/*
 * Steps of a pairing run, reported through the pairing services' Status property.
 */
namespace MelveMex.Sync.Client.Data
{
    public enum PairingStatus
    {
        GeneratingKeys,
        WaitingForKey,
        SendingConfirm,
        WaitingForConfirm,
        Done
    }
}
