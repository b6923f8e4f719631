/*
 * Stages a transfer reports through Status: compressing and encrypting, waiting, decrypting and
 * decompressing, plus completion and confirmation states.
 */
namespace MelveMex.Sync.Client.Data
{
    public enum TransferStatus
    {
        Compressing,
        Encrypting,
        WaitingForData,
        Decrypting,
        Decompressing,
        ReceiveComplete,
        Done,
        WaitingForConfirm
    }
}
