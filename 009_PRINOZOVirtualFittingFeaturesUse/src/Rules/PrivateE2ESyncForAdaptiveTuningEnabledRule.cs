using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// If the aid is not part of a CROS system and the aid is paired, privateE2ESyncForAdaptiveTuningEnabled is set to true.
    /// In other situations it is set to false.
    /// </summary>
    public class PrivateE2ESyncForAdaptiveTuningEnabledRule
    {
        private readonly IWirelessConfiguration _wirelessConfiguration;
        private readonly IAdjustment<bool> _privateE2ESyncForAdaptiveTuningEnabled;
        private readonly CrosDeviceType _crosDeviceType;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrivateE2ESyncForAdaptiveTuningEnabledRule"/> class.
        /// </summary>
        public PrivateE2ESyncForAdaptiveTuningEnabledRule(IWirelessConfiguration wirelessConfiguration, CrosDeviceType crosDeviceType, IAdjustment<bool> privateE2ESyncForAdaptiveTuningEnabled)
        {
            _wirelessConfiguration = wirelessConfiguration.ThrowIfNull("wirelessConfiguration");
            _privateE2ESyncForAdaptiveTuningEnabled = privateE2ESyncForAdaptiveTuningEnabled.ThrowIfNull("privateE2ESyncForAdaptiveTuningEnabled");
            _crosDeviceType = crosDeviceType;
        }

        /// <summary>
        /// Applies the rule.
        /// </summary>
        public void Apply()
        {
            // True only for a paired aid that is not part of a CROS system; any other setup sets
            // it false, overwriting the previous value on every call.
            _privateE2ESyncForAdaptiveTuningEnabled.Position = !_crosDeviceType.IsPartOfCrosSystem() && _wirelessConfiguration.IsAidPaired();
        }
    }
}
