using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    /// <summary>
    /// Updates private E2E indications adjustment for phone left behind
    /// </summary>
    public class PrivateE2ESyncForPhoneLeftBehindRule
    {
        /// <summary>Wireless configuration</summary>
        private readonly IWirelessConfiguration _wirelessConfiguration;

        /// <summary>Private E2E Sync For Phone Left Behind Enabled adjustment</summary>
        private readonly IAdjustment<bool> _privateE2ESyncForPhoneLeftBehindEnabled;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="wirelessConfiguration">Wireless configuration</param>
        /// <param name="privateE2ESyncForPhoneLeftBehindEnabled">Private E2E Sync For Phone Left Behind Enabled adjustment</param>
        public PrivateE2ESyncForPhoneLeftBehindRule(IWirelessConfiguration wirelessConfiguration, IAdjustment<bool> privateE2ESyncForPhoneLeftBehindEnabled)
        {
            _wirelessConfiguration = wirelessConfiguration.ThrowIfNull("wirelessConfiguration");
            _privateE2ESyncForPhoneLeftBehindEnabled = privateE2ESyncForPhoneLeftBehindEnabled.ThrowIfNull("privateE2ESyncForPhoneLeftBehindEnabled");
        }

        /// <summary>
        /// Applies the rule.
        /// </summary>
        public void Apply()
        {
            // The position follows the current pairing state, both when it becomes true and when
            // it becomes false.
            _privateE2ESyncForPhoneLeftBehindEnabled.Position = _wirelessConfiguration.IsAidPaired();
        }
    }
}
