using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Communications.Interfaces;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.App.HearingAid;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Framework.Communications
{
    /// <summary>
    /// Checks one instrument, fixed at construction, against another for binaural pairing, session
    /// loading and swap fit. Only the configuration and firmware configuration are required; the
    /// rest default to empty or false.
    /// </summary>
    public class CheckHearingAidCompatibility : ICheckHearingAidCompatibility
    {

        private readonly IHearingAidConfiguration _aidConfiguration;

        private readonly FirmwareConfigurationVersion _firmwareConfiguration;

        private readonly FitDepth _fitDepth;

        private readonly bool _isDemoUnit;

        private readonly bool _isScifAllowed;

        /// <summary>
        /// Initializes a new instance of <see cref="CheckHearingAidCompatibility" />.
        /// </summary>
        /// <param name="aidConfiguration">The hearing instrument configuration.</param>
        /// <param name="firmwareConfiguration">Firmware configuration known to the app.</param>
        /// <param name="fitDepth">Ear fit depth for the device. (OPTIONAL)</param>
        /// <param name="isDemoUnit">Indicates if unit is demo unit. (OPTIONAL)</param>
        public CheckHearingAidCompatibility(
            IHearingAidConfiguration aidConfiguration, FirmwareConfigurationVersion firmwareConfiguration,
            FitDepth fitDepth = null, bool isDemoUnit = false, bool isScifAllowed = false)
        {
            // Both required arguments throw here, so every later check may dereference them
            // without a null test.
            _aidConfiguration = aidConfiguration.ThrowIfNull(nameof(aidConfiguration));
            _firmwareConfiguration = firmwareConfiguration.ThrowIfNull(nameof(firmwareConfiguration));
            // May stay null; it is passed as it is into the session compatibility data.
            _fitDepth = fitDepth;
            _isDemoUnit = isDemoUnit;
            _isScifAllowed = isScifAllowed;
        }

        /// <summary>
        /// Determines if this instrument is compatible for a binaural pair with another provided
        /// hearing instrument's configuration.
        /// </summary>
        /// <param name="otherHearingAidConfig">Configuration of hearing instrument to compare with.</param>
        /// <param name="otherFirmwareConfig">Firmware configuration on the hearing instrument to compare with.</param>
        /// <param name="result">Result indicating why binaural pairing is not permittetd.</param>
        /// <param name="otherIsDemoUnit">Indicates if the other unit is demo unit. (OPTIONAL)</param>
        /// <param name="otherIsScifAllowed">Indicates if SCIF is allowed? </param>
        /// <returns><b>true</b> if instruments are compatible for binaural pairing, <b>false</b> otherwise.</returns>
        public bool IsBinauralPairCompatible(
            IHearingAidConfiguration otherHearingAidConfig, FirmwareConfigurationVersion otherFirmwareConfig, 
            out BinauralCompatibilityResult result, bool otherIsDemoUnit = false, bool otherIsScifAllowed = false)
        {
            // The whole decision rests on the rule set; this class only adds its own demo and SCIF
            // flags next to the other unit's.
            result = ReadabilityRules.IsBinauralCompatible(_aidConfiguration,
                _firmwareConfiguration, otherHearingAidConfig, otherFirmwareConfig, _isDemoUnit, otherIsDemoUnit, _isScifAllowed, otherIsScifAllowed);

            // Any result other than OK means not compatible; the out value tells the caller why.
            return result == BinauralCompatibilityResult.Compatible;
        }

        /// <summary>
        /// Determines if the known instrument configuration is compatible for loading a session file
        /// created from a provided hearing instrument's configuration.
        /// </summary>
        /// <param name="sessionCompatibilityData">Zenrovio object to compare with.</param>
        /// <returns><b>true</b> if specified DORMEREX is compatible for session load, <b>false</b> otherwise.</returns>
        public bool IsSessionConnectCompatibleWith(IVirtualHearingAidCompatibilityData sessionCompatibilityData)
        {
            // Hearing aid configurations have different CROS wiring, thus, sessions may not be suitable for this unit.
            if (_aidConfiguration.CrosDeviceType != sessionCompatibilityData.HearingAidConfiguration.CrosDeviceType)
                return false;

            // This unit's own data is wrapped in a new compatibility object on every call, so the
            // rules always see the current fit depth and SCIF flag.
            return CompatibilityRulesForSessionLoading.IsEligibleForSessionConnect(new VirtualHearingAidCompatibilityData(_aidConfiguration, _firmwareConfiguration, _fitDepth, _isScifAllowed), sessionCompatibilityData);
        }

        /// <summary>
        /// Determines if the known instrument configuration is compatible for swap fit with a
        /// provided hearing instrument's configuration.
        /// </summary>
        /// <param name="sessionCompatibilityData">Zenrovio object to compare with.</param>
        /// <param name="includeSessionConnectCompatible">Include checking versus the more relaxed session connect criteria as a subset. (OPTIONAL)</param>
        /// <returns><b>true</b> if instruments are compatible for swap fit, <b>false</b> otherwise.</returns>
        public bool IsSwapFitCompatibleWith(IVirtualHearingAidCompatibilityData sessionCompatibilityData, bool includeSessionConnectCompatible = true)
        {
            // Without both configurations no swap fit is possible, whatever the session connect
            // setting.
            if ((sessionCompatibilityData.HearingAidConfiguration == null) || (sessionCompatibilityData.FirmwareConfigurationVersion == null))
            {
                return false; 
            }
            // With the default true this returns true for any session that has both
            // configurations. With false it returns true only when the session is not session
            // connect compatible, so the two sets stay apart.
            return includeSessionConnectCompatible || !IsSessionConnectCompatibleWith(sessionCompatibilityData);
        }
    }
}
