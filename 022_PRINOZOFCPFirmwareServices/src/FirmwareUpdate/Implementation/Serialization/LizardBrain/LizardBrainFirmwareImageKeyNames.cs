namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain
{
    // The image keys the lizard brain key provider names: the same keys TargetFirmwareImageKeyProvider gives the
    // RSL10 radio platforms (Cordelia, Arwin) and the Ezairo images; the second radio image's keys follow the first's.

    internal static class CommonValues
    {
        public const string ActiveImagePrefix = "ble-radio-in-use-image";
        public const string ActiveParametersPrefix = "ble-radio-in-use-params";
    }

    internal static class DspKeyNames
    {
        public const string Ezairo = "ezairo-sda";
        public const string Application = "ezairo-application";
        public const string Parameters = "ezairo-parameters";
    }

    internal static class BluetoothRecoveryKeyNames
    {
        public const string Rsl10Image2 = "rsl10Image2";
        public const string Rsl10Image2BootRecord = "rsl10Image2BootRecord";
        public const string Rsl10Image2Activate = "activateImage";
        public const string Rsl10Image1Deactivate = "deactivateImage";
    }
}
