/*
 * States whether a firmware image is encrypted or unencrypted.
 */
namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    public enum FirmwareEncryptionType
    {
        Unencrypted,
        Encrypted
    }
}
