namespace ValriRen.NVR.Networking.FileTransfer
{
    public delegate void TransferProgressDelegate(object sender, TransferProgressEventArgs e);
    public delegate void TransferCompletedDelegate(object sender, TransferCompleteEventArgs e);

    /// <summary>
    /// A file upload or download that FileTransferManager starts (QueueStart), watches and cancels.
    /// </summary>
    public interface ITransfer
    {
        string ReferenceID { get; set; }

        event TransferProgressDelegate TransferProgress;

        event TransferCompletedDelegate TransferComplete;

        void Cancel();

        void QueueStart();

        bool IsTransferring();
    }
}
