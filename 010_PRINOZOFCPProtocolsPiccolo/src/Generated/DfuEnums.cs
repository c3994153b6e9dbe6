/*
 * Firmware-update parcel kinds and error codes with gapped explicit values, plus aliases that give
 * a second name to an existing error number.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Values are not contiguous: 0x4, 0x6, 0x7 and others have no member. Enum.IsDefined returns
    /// false for them, while a plain cast still succeeds.
    /// </summary>
    public enum DfuControlParcelsV1 : int
    {
        Empty = 0x0,
        BeginImagePackage = 0x1,
        EndImagePackage = 0x2,
        BeginNvmBlock = 0x3,
        EndNvmBlock = 0x5,
        BeginNvmBlockCopy = 0x8,
        BeginNvmBlockDiff = 0x9,
        EndNvmBlockCopy = 0xD,
        EndNvmBlockDiff = 0xE,
        Bookmark = 0xF,
        BeginScriptPackage = 0x11,
        EndScriptPackage = 0x12,
        BeginScript = 0x13,
        EndScript = 0x15,
        BeginFile = 0x18,
        EndFile = 0x1D,
    }

    public enum DfuErrors : int
    {
        None = 0x0,
        /// <summary>
        /// NoError and None share 0, so ToString on 0 may print either name; compare by value, not
        /// by name.
        /// </summary>
        NoError = None,
        NotReady = 0x1,
        BadParcelSequenceNumber = 0x2,
        WrongModeForParcelDelivery = 0x3,
        ParcelDataError = 0x4,
        NvmDataValidationFailed = 0x6,
        BadNvmTargetId = 0x7,
        ScriptDataValidationFailed = 0x8,
        BadScriptFileId = 0x9,
        SourceScriptExecutionError = 0xA,
        WrongParcelType = 0xB,
        TargetScriptExecutionError = 0xD,
        TargetImageFailedToBoot = 0xE,
        TargetImageFailedToInit = 0xF,
        FailedToReconnect = 0x10,
        BatteryTooLow = 0x11,
        RequestDenied = 0x12,
        BadDfuId = 0x13,
        BadNvmAddress = 0x14,
        BadPackageCrc = 0x15,
        SourceImageDfuModeFailed = 0x18,
        UnsupportedPackageVersion = 0x19,
        UncommittedSource = 0x1A,
        PackageIntegrityFailed = 0x1B,
        NotReadyForParcel = 0x1C,
        SourceImageFailedToBoot = 0x1D,
        BadBitstream = 0x1E,
        ImageNotScanned = 0x1F,

        // Spellings of the firmware update tasks (111): the validation failure they name and the functional-state error.
        NvmDataValidationError = NvmDataValidationFailed,
        /// <summary>
        /// This is a new number, not an alias, and follows ImageNotScanned at 0x1F.
        /// </summary>
        SendTwoArgFailed = 0x20,
    }
}
