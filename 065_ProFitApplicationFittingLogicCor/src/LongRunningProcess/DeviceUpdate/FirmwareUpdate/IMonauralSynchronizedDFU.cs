namespace ProFit.Application.FittingLogicCore.LongRunningProcess.DeviceUpdate.FirmwareUpdate
{
    /// <summary>
    /// One ear's firmware update, kept in step with the other ear through sync status events.
    /// </summary>
    public interface IMonauralSynchronizedDFU : IMonauralLongRunningProcess
    {
        /// <summary>
        /// The current status to which this instance is synchronized.
        /// </summary>
        FirmwareUpdateSyncStatus FirmwareUpdateSyncStatus { get; }

        /// <summary>
        /// Event that is raised when the synchronization status is changed.
        /// </summary>
        event EventHandler<FirmwareUpdateSyncStatus>? FirmwareUpdateSyncStatusChanged;

        /// <summary>
        /// Instructs this instance of monaural DFU type to listen for updates on the referenced
        /// other side's monaural DFU type to ensure syncronicity.
        /// </summary>
        /// <param name="otherSideMonauralDFU">The other side monaural DFU type to syncronize with.</param>
        void ListenToOtherSideStatusUpdates(IMonauralSynchronizedDFU otherSideMonauralDFU);
    }
}
