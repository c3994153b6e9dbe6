using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// Enables or disable the E2E Contextual Ui Setting based on CrosDevicetype and if aid is paired.
    /// </summary>
    public class PrivateE2EContextualUiSyncRule
    {
        private readonly IWirelessConfiguration _wirelessConfiguration;
        private readonly CrosDeviceType _crosDeviceType;

        private IAdjustment<bool> _privateE2EContextualUiSyncAdjustment;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrivateE2EContextualUiSyncRule"/> class.
        /// </summary>
        public PrivateE2EContextualUiSyncRule(
            IWirelessConfiguration wirelessConfiguration,
            CrosDeviceType crosDeviceType,
            IAdjustment<bool> privateE2EContextualUiSyncAdjustment)
        {
            _wirelessConfiguration = wirelessConfiguration.ThrowIfNull("wirelessConfiguration");
            _privateE2EContextualUiSyncAdjustment = privateE2EContextualUiSyncAdjustment.ThrowIfNull("privateE2EContextualUiSyncAdjustment");
            _crosDeviceType = crosDeviceType;
        }

        /// <summary>
        /// Applies the rule.
        /// </summary>
        public void Apply()
        {
            // True only for a paired aid that is not part of a CROS system; any other setup forces
            // it false.
            _privateE2EContextualUiSyncAdjustment.Position = !_crosDeviceType.IsPartOfCrosSystem() && _wirelessConfiguration.IsAidPaired();
        }
    }
}
