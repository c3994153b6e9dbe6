using PRINOZO.App.HearingAid;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Utils;

namespace ProFit.Framework.Communications
{
    /// Information needed to test compatibility with a session.
    public class SessionCompatibilityChecker : ISessionCompatibilityChecker
    {
        private readonly IHearingAidConfiguration _aidConfiguration;
        private readonly FirmwareConfigurationVersion _firmwareConfiguration;
        private readonly PRINOZO.VirtualFitting.ComponentFramework.Data.FitDepth _fitDepth;
        private readonly bool _isScifAllowed;

        /// <summary>
        /// isDemoUnit and isReceiverIfm are accepted but not stored, so they have no effect on any
        /// compatibility result.
        /// </summary>
        public SessionCompatibilityChecker(
            IHearingAidConfiguration aidConfiguration,
            FirmwareConfigurationVersion firmwareConfiguration,
            PRINOZO.VirtualFitting.ComponentFramework.Data.FitDepth fitDepth = null,
            bool isDemoUnit = false,
            bool isScifAllowed = false,
            bool isReceiverIfm = false)
        {
            // Both configurations are required; fitDepth may stay null and is passed on as is.
            _aidConfiguration = aidConfiguration.ThrowIfNull(nameof(aidConfiguration));
            _firmwareConfiguration = firmwareConfiguration.ThrowIfNull(nameof(firmwareConfiguration));
            _fitDepth = fitDepth;
            _isScifAllowed = isScifAllowed;
        }

        /// <summary> Returns true if the session data is eligible for connect the aid to an existing session. </summary>
        public bool IsSessionConnectCompatibleWith(IVirtualHearingAidCompatibilityData sessionCompatibilityData)
        {
            // A different CROS device type rules out session connect before the shared rules run,
            // so those rules never see such a pair.
            if (_aidConfiguration.CrosDeviceType != sessionCompatibilityData.HearingAidConfiguration.CrosDeviceType)
            {
                return false;
            }

            // A fresh compatibility record is built on every call from this aid's stored values
            // and compared against the session's record.
            return CompatibilityRulesForSessionLoading.IsEligibleForSessionConnect(
                new VirtualHearingAidCompatibilityData(_aidConfiguration, _firmwareConfiguration, _fitDepth, _isScifAllowed),
                sessionCompatibilityData);
        }

        /// <summary> Returns true if the session data is compatible to swap the fitting with. 
        /// Set the includeSessionConnectCompatible to false to limit the search only to swap fit. </summary>
        public bool IsSwapFitCompatibleWith(IVirtualHearingAidCompatibilityData sessionCompatibilityData, bool includeSessionConnectCompatible = true)
        {
            // Session data without a hearing aid configuration or firmware configuration can never
            // be a swap fit target.
            if (sessionCompatibilityData.HearingAidConfiguration == null || sessionCompatibilityData.FirmwareConfigurationVersion == null)
            {
                return false;
            }
            // With includeSessionConnectCompatible true, any session holding both configurations
            // counts as swap compatible. With false, only sessions that fail the session connect
            // test are returned.
            return includeSessionConnectCompatible || !IsSessionConnectCompatibleWith(sessionCompatibilityData);
        }
    }
}
