namespace PRINOZO.FCP.Protocols.Piccolo.Devices.Firmware
{
    /// <summary>
    /// Names the device presets that firmware support is stated for.
    /// </summary>
    public static class FirmwareSupportManager
    {
        /// <summary>
        /// The preset id that stands for every device.
        /// </summary>
        public const string AllDevicePresetId = "*";
    }
}
