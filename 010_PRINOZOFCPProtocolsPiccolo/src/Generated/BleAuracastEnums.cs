/*
 * Auracast broadcast states, scan and synchronization statuses, and two address-type enums with
 * identical members and values, so an int cast from one to the other keeps the same member name.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum AuracastBroadcastStates : int
    {
        NoPaSync = 0x0,
        PaSyncNoBigAvailable = 0x1,
        PaSyncWithBigAvailable = 0x2,
        PaSyncWithBisSync = 0x3,
    }

    public enum AuracastStatuses : int
    {
        ScanStopped = 0x0,
        ScanStarted = 0x1,
        InvalidBroadcastCode = 0x2,
        SynchronizationFailed = 0x3,
        SynchronizationInProgress = 0x4,
        SynchronizationSuccessful = 0x5,
    }

    public enum AuracastTransmitterAddressTypeDefaultSet : int
    {
        Public = 0x0,
        Random = 0x1,
        PublicId = 0x2,
        RandomId = 0x3,
        /// <summary>
        /// None sits at 0xFF, apart from the contiguous 0–3 range.
        /// </summary>
        None = 0xFF,
    }

    public enum AuracastAddressTypes : int
    {
        Public = 0x0,
        Random = 0x1,
        PublicId = 0x2,
        RandomId = 0x3,
        None = 0xFF,
    }
}
