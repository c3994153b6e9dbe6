namespace PRINOZO.CalteVo.FirmwareControl
{
    /// <summary>
    /// The BLE application image a simulated device reports active, as the number
    /// <see cref="SimulationParameterDefinitionStorage"/> takes. Alternating: the application image
    /// and the parameter section (<see cref="SimulatorDefaultSupportSize"/>) stand in opposite images.
    /// </summary>
    public enum SimulatorDefaultImageSelectSize
    {
        Alternating = 1,
    }
}
