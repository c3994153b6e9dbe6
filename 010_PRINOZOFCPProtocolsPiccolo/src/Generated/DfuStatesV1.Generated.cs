namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Update agent states as the device reports them. Terminal outcomes such as UpdateComplete,
    /// UpdateFailed and RollbackComplete are spread through the numbering, so checks must name each
    /// state rather than compare ranges.
    /// </summary>
    public enum DfuStatesV1
    {
        Ready = 0,
        AwaitingTransfer = Ready,
        Inspecting = 1,
        Erasing = 2,
        ReadyToDownload = 3,
        DownloadingImagePackage = 4,
        ValidatingImagePackage = 5,
        ImagePackageValidated = 6,
        RestartingSource = 7,
        ExecutingSourceScript = 8,
        StartingTarget = 9,
        ExecutingTargetScript = 10,
        RestartingTarget = 11,
        ReconnectingTarget = 12,
        FinalizingUpdate = 13,
        UpdateComplete = 14,
        ImagePackageValidationFailed = 15,
        RebootingSource = 16,
        UpdateFailed = 17,
        TestingScript = 18,
        RollingBack = 19,
        DownloadingScriptPackage = 20,
        ValidatingScriptPackage = 21,
        ScriptPackageValidated = 22,
        ScriptPackageValidationFailed = 23,
        RebootingTarget = 24,
        ReconnectingSource = 25,
        FinalizingRollback = 26,
        RollbackFailed = 27,
        RollbackComplete = 28,

        // States of another generation: the rollback states (086) carry their number in their name (hex, then decimal).
        Success_2_2 = 2,
        Repeated_ack_after_rollback_4_4 = 4,
        Live_swap_done_09_09 = 9,
        Rollback_timer_running_0c_12 = 12,
        // The communications' (111) image switch states are the declared states of the switch that they name: the
        // target image awaiting its confirmation is ReconnectingTarget, the state the confirmation (010) confirms from,
        // the update agent (022) waits for and its package writer refuses to reset; confirmed, it finalizes.
        ValidateCrcBootloader = RestartingSource,
        WaitForBootloaderConfirm = ReconnectingSource,
        ValidateCrcApplication = StartingTarget,
        WaitForApplicationConfirm = ReconnectingTarget,
        ApplicationConfirmApplication = FinalizingUpdate,
        MarkAppUpgradeImageComplete = ExecutingTargetScript,
        // 111's two states in which an aid is not fitted: no declared state names them (a guess, never reported)
        DFU_PROGRAM_EEPROM = 35,
        DFU_TRANSFER_ERROR = 36,

        // 065: the firmware update's agent states are the declared states that they name
        DfuResetAgentReset = Ready,
        DfuErase = Erasing,
        DfuTriggerRead = ReadyToDownload,
        DfuWrite = DownloadingImagePackage,
        DfuTransferValidate = ValidatingImagePackage,
        DfuTest = TestingScript,
        DfuConfirm = FinalizingUpdate,
        DfuCopy = ExecutingTargetScript,
        DfuAppChk = ReconnectingTarget,
        DfuConfirmPassed = UpdateComplete,
    }
}
