/*
 * Declares two enums: BLECentralState, the Bluetooth LE central's state with explicit values 0 to
 * 5, and BLEErrorType, a list of error kinds numbered from 0.
 */
namespace Telriria.Programmer
{
    public enum BLECentralState
    {
        UnknownState = 0,
        Unavailable = 1,
        Unsupported = 2,
        Unauthorized = 3,
        PoweredOff = 4,
        PoweredOn = 5
    }

    public enum BLEErrorType
    {
        /// <summary>
        /// Only this member has an explicit value, so the later members count up from 0 in order,
        /// and inserting or reordering a member changes every later number.
        /// </summary>
        UnknownInternalError = 0,
        ManagerNotInitialized,
        ScanIsNotRunning,
        ScanAlreadyRunning,
        CannotInitializeCentral,
        PeerNotAvailable,
        InvalidPeripheral,
        PermissionNotGranted,
        WrongCentralState,
        PeripheralNotFound,
        PeripheralNotConnected,
        InvalidService,
        InvalidCharacteristic,
        InvalidDescriptor,
        CannotWriteCharacteristic,
        CannotWriteDescriptor,
        NoWriteProperty,
        NoReadProperty,
        NoNotifyProperty
    }
}
