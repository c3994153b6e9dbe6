namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// The result byte of a programmer reply; anything but success is a failure.
    /// </summary>
    public enum CommandResult : byte
    {
        USB_CMD_SUCCESS = 0,
        USB_CMD_NACK = 1,
        USB_CMD_BUS_ERROR = 2,
        USB_CMD_NOT_DONE = 3,
        USB_CMD_EXCEEDED_MAX_PAGE = 4,
        USB_CMD_WRITE_TIMEOUT = 5,
        USB_CMD_READ_TIMEOUT = 6,
        USB_CMD_EEPROM_WRITE_TO_FAILED = 7,
        USB_CMD_EEPROM_READ_FROM_FAILED = 8,
        USB_CMD_EEPROM_COMPARE_FAILED = 9,
        USB_CMD_FIRMWARE_PRESERVE_FAILED = 10,
        USB_CMD_INVALID_PASSWORD = 11,
        USB_CMD_NO_VALID_ROLLBACK = 12,
        USB_CMD_INVALID_SLAVE_ADDRESS_48H = 13,
        USB_CMD_UNCLASSIFIED_FAILURE = 0xFF
    }
}
