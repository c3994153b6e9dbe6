namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public enum PhysicalVolumeControlType
    {
        /// <summary>
        /// Unknown is zero, so an unset value is distinct from None, which means the device has no
        /// control.
        /// </summary>
        Unknown = 0,

        None = 1,

        DigitalRotary = 2,

        // The control the pre-Napa indicators factory (123) tests.
        ManualAndVolumeSwitch = 3,

        // 065: a kind it compares with
        VolumePotentiometer = 4,

        // 097: the product selection's name for the digital control
        Digital = DigitalRotary,
    }
}
