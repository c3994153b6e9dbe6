using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    /// <summary>
    /// This class defines the interface for obtaining a <see cref="ScriptParameterSet"/> for parameter migration.
    /// </summary>
    public interface IGetMigrationParameterSet
    {
        /// <summary>
        /// Gets the <see cref="ScriptParameterSet"/> that drives parameter migration from the source device values and target
        /// device simulated factory values.
        /// </summary>
        /// <param name="sourceDeviceValues">The source device values.</param>
        /// <param name="targetFirmwareDefaults">The target device firmware defaults.</param>
        /// <returns>The <see cref="ScriptParameterSet"/> to be used for migration.</returns>
        ScriptParameterSet GetDfuMigrationParameterSet(DigitalInstrumentValues sourceDeviceValues, DigitalInstrumentValues targetFirmwareDefaults);

        /// <summary>
        /// Gets the target image parameter set style that may override the source parameter set style for the update.
        /// </summary>
        /// <param name="sourceDeviceParameterSetStyle">The source parameter set style.</param>
        string GetTargetImageParameterSetStyleOverrideIfRequired(string sourceDeviceParameterSetStyle);
    }
}
