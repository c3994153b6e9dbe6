namespace PRINOZO.CalteVo.FirmwareControl
{
    /// <summary>
    /// The BLE parameter section a simulated device reports active, as the number
    /// <see cref="SimulationParameterDefinitionStorage"/> takes. Alternating: the parameter section
    /// stands in the image opposite the application image (<see cref="SimulatorDefaultImageSelectSize"/>).
    /// </summary>
    public enum SimulatorDefaultSupportSize
    {
        Alternating = 2,
    }
}
