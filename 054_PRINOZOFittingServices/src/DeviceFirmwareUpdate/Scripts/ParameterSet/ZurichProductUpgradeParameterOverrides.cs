namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
    using PRINOZO.Fitting.HearingAid;
    using PRINOZO.VirtualFitting.Services.CustomPresetUpgrading;

    /// <summary>
    /// An implementation that returns a list of device parameter overrides for the Zurich product upgrade path.
    /// </summary>
    public class ZurichProductUpgradeParameterOverrides : IFirmwareUpgradePathSpecificParameterOverrides
    {
        /// <summary>
        /// Used for preserving Adaptive Tuning, Concert, External Audio Streaming, and Auto settings.
        /// </summary>
        private readonly IPerProgramFeatureParameterUpgrade _activityBasedAdaptationUpgrader;

        /// <summary>
        /// Used for logging messages.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        /// <summary>Initializes a new instance of the <see cref="ZurichProductUpgradeParameterOverrides"/> class.</summary>
        /// <param name="activityBasedAdaptationUpgrader">
        /// Used for preserving Adaptive Tuning, Concert, External Audio Streaming, and Auto settings.
        /// </param>
        /// <param name="logger">Used for logging messages.</param>
        public ZurichProductUpgradeParameterOverrides(
            IPerProgramFeatureParameterUpgrade activityBasedAdaptationUpgrader,
            ICategorizedLogger logger)
        {
            // Both dependencies are checked for null here, so the methods below can use them
            // without checking again.
            this._activityBasedAdaptationUpgrader =
                activityBasedAdaptationUpgrader.ThrowIfNull(nameof(activityBasedAdaptationUpgrader));
            this._logger = logger.ThrowIfNull(nameof(logger));
        }

        /// <inheritdoc />
        /// <remarks>No change is implemented at this time. This allows us to properly add requirements in the future.</remarks>
        public DigitalInstrumentValues GetRequiredTargetDeviceParameterValues(
            DigitalInstrumentValues targetDeviceFactorySettingsValues)
        {
            // An empty set means this path asks for no target parameter values beyond what the
            // general upgrade flow already sets.
            return new DigitalInstrumentValues();
        }

        /// <summary>
        /// Gets a list of device parameter overrides for the Zurich product upgrade path.
        /// </summary>
        /// <param name="targetFactorySettingsDeviceValues">
        /// Parameter factory default values of the target device.
        /// </param>
        /// <param name="sourceDeviceValues">
        /// Parameter values of the source device.
        /// </param>
        /// <param name="preservationSet">
        /// Provides a high-level interface for code that uses preservation meta-data (i.e. <see cref="ContextPreservationSet"/>) to determine how to preserve parameter values.
        /// </param>
        /// <param name="simulatedTargetHac">
        /// Used to interrogate the target device (after it has been deployed) to get the current value, derived from
        /// the Processing array.
        /// </param>
        /// <returns>
        /// Parameter overrides that get applied after the device is deployed.
        /// </returns>
        public DigitalInstrumentValues GetPathSpecificParameterOverrides(DigitalInstrumentValues targetFactorySettingsDeviceValues, DigitalInstrumentValues sourceDeviceValues, ILogicalEntityPreservationSet preservationSet, IHearingAidController simulatedTargetHac)
        {
            // The overrides come only from the source values; the target factory values, the
            // preservation set and the simulated target are not used on this path, and the result
            // is exactly what the upgrader returns.
            return this._activityBasedAdaptationUpgrader.GetFeatureUpgradeParameterValues(sourceDeviceValues);
        }
    }
}
