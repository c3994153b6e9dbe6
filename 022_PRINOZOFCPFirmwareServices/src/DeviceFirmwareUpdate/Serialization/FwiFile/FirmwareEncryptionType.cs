/*
 * Marks firmware as encrypted or not; Unencrypted, being 0, is the default.
 */
namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;

public enum FirmwareEncryptionType
{
    Unencrypted,
    Encrypted
}
