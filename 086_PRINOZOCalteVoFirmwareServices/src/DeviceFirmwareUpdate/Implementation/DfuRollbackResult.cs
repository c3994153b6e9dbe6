using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

// ReSharper disable StringLiteralTypo

namespace PRINOZO.CalteVo.FirmwareServices.DeviceFirmwareUpdate.Implementation
{
    /// <summary>
    ///     This is a record for the results of a DFU rollback.
    ///     There's a use case (CCP) where specifically it is important to be able to know if the
    ///     process "got far enough" to know that the device "could" rollback, meaning it's
    ///     not in all-flat storage, but "some ready-to-go firmware image is present".
    ///     Used for reporting that feedback up.
    /// </summary>
    public record DfuRollbackResult(bool GotFarEnoughToKnowIfCanRollback, FirmwareVersion? SourceVersion,
        RebootPartitionsV1? ActivePartition, FirmwareVersion? InactivePartitionVersion,
        bool WasPossibleToRollback, bool WasRollbackAttempted, bool RollbackSucceeded,
        bool UsedDfuAgentRollbackFeature,
        string Feedback);
}
