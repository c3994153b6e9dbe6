namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Requests sent to the update agent. Value 8 is not assigned.
    /// </summary>
    public enum DfuRequestsV1
    {
        NoRequest = 0,
        Prepare = 1,
        DownloadImagePackage = 2,
        ValidateImagePackage = 3,
        UpdateFirmware = 4,
        AcknowledgeUpdate = 5,
        Reset = 6,
        TestScript = 7,
        /// <summary>
        /// RollbackV2 is 12, a separate code from this one, so both stay distinct on the wire.
        /// </summary>
        Rollback = 9,
        DownloadScriptPackage = 10,
        ValidateScriptPackage = 11,
        RollbackV2 = 12,
        ScanImagePackage = 13,

        // Requests the firmware update tasks (111) name: the package transfer they mean and the functional-state check.
        TransferApplicationPackageV1 = DownloadImagePackage,
        DfuCheckFunctionalState = 14,
    }
}
