/*
 * Exposes read-only aid state: lock code, side, serial number, unique device ID, and flags for
 * final programming, firmware update, settings reset, branding, demo status and SCIF permission.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.DirectParameterAccess;

public interface IParameterAccessor
{
    bool AidIsFinalProgrammed { get; }

    bool FirmwareUpdateInProgress { get; }

    int HearingAidLockCode { get; }

    bool IsBrandedBySuite { get; }

    bool IsDemoUnit { get; }

    bool IsScifAllowed { get; }

    bool IsResetSettingsInProgress { get; }

    Side HearingAidSide { get; }

    string SerialNumber { get; }

    string UniqueDeviceId { get; }
}
