/*
 * Builds a parameter set for the Queen variant of the mobile catch-all feature that depends on the
 * firmware configuration version. The constructor stores the version, and it is read only later,
 * when OnDependenciesResolved runs. There, a series of independent version checks decides which
 * named parameters and parameter groups go to the base class's Add and AddAllParameters. Many
 * groups are static members of MobileCatchAllFeatureForQuail, so the Queen and Quail features draw
 * on the same lists. The checks are separate if statements rather than an else-if chain, so a
 * version that passes a higher lower bound also collects every lower tier it passes.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.MobileCatchAll.Implementation
{
    /// <summary>
    /// The constructor adds no parameters itself; the version-dependent additions happen only once
    /// OnDependenciesResolved is called through IDependencyResolutionListener.
    /// </summary>
    public class MobileCatchAllFeatureForQueen : MobileCatchAllFeatureBase, IDependencyResolutionListener
    {
        /// <summary>
        /// Set once at construction; every version test in OnDependenciesResolved compares against
        /// this single value.
        /// </summary>
        private readonly FirmwareConfigurationVersion _currentFirmwareConfigurationVersion;

        /// <summary>
        /// Hands the factory straight to the base and stores the version without checking or
        /// comparing it.
        /// </summary>
        public MobileCatchAllFeatureForQueen(IParameterValueProviderFactory parameterValueProviderFactory, FirmwareConfigurationVersion firmwareConfigurationVersion) :
            base(parameterValueProviderFactory) =>
            _currentFirmwareConfigurationVersion = firmwareConfigurationVersion;

        /// <summary>
        /// Tiers are tested from the highest lower bound, 10.1.6.9.1, downward, followed by an
        /// unconditional tail. For example, a version at or above 10.1.6.6.0 but below 10.1.6.6.2
        /// enters the IpEight, IpSix, IpFour and 10.1.6.3.0 blocks and skips the first two.
        /// </summary>
        public void OnDependenciesResolved()
        {
            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(10, 1, 6, 9, 1))
            {
                AddAllParameters(MobileCatchAllFeatureForQuail.CommonParametersInQueenAndQuailFromQuebecExtensionTwoFirmware);
            }

            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(10, 1, 6, 6, 2))
            {
                AddAllParameters(MobileCatchAllFeatureForQuail.CommonParametersInQueenAndQuailFromIpNine);
            }

            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(10, 1, 6, 6, 0))
            {
                AddAllParameters(MobileCatchAllFeatureForQuail.CommonParametersInQueenAndQuailFromIpEight);
            }

            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(10, 1, 6, 4, 0))
            {
                AddAllParameters(MobileCatchAllFeatureForQuail.CommonParametersInQueenAndQuailFromIpSix);
            }

            // Adds the IpFour common group and NrModeParameters, then applies two nested upper
            // bounds, so the capped parameters inside need the version to lie in a closed range
            // starting at 10.1.6.3.1.
            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(10, 1, 6, 3, 1))
            {
                AddAllParameters(MobileCatchAllFeatureForQuail.CommonParametersInQueenAndQuailFromIpFour);

                AddAllParameters(MobileCatchAllFeatureForQuail.NrModeParameters);

                // Applies only for versions from 10.1.6.3.1 up to and including 10.1.6.7.0.
                // OCLGainReleaseTC is added six times, once for each integer argument from 0
                // through 5.
                if (_currentFirmwareConfigurationVersion <= new FirmwareConfigurationVersion(10, 1, 6, 7, 0))
                {
                    Add("OCLGainReleaseTC", 0);
                    Add("OCLGainReleaseTC", 1);
                    Add("OCLGainReleaseTC", 2);
                    Add("OCLGainReleaseTC", 3);
                    Add("OCLGainReleaseTC", 4);
                    Add("OCLGainReleaseTC", 5);
                }

                // Follows the same closed-range pattern with an upper end of 10.1.6.5.0. A version
                // of 10.1.6.6.0 passes the outer check but not this one, so it gets no
                // TnrThreshodEnvelopeShiftParameters.
                if (_currentFirmwareConfigurationVersion <= new FirmwareConfigurationVersion(10, 1, 6, 5, 0))
                {
                    AddAllParameters(MobileCatchAllFeatureForQuail.TnrThreshodEnvelopeShiftParameters);
                }
            }

            // This lower bound sits just under the IpFour block's 10.1.6.3.1, so a version at or
            // above 10.1.6.3.0 but below 10.1.6.3.1 gets these parameters without the IpFour and
            // NrMode groups.
            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(10, 1, 6, 3, 0))
            {
                // Covers versions from 10.1.6.3.0 to 10.1.6.5.0 inclusive, so the single
                // TNRThreshodEnvelopeShift parameter starts below the 10.1.6.3.1 lower end that
                // gates the TnrThreshodEnvelopeShiftParameters group.
                if (_currentFirmwareConfigurationVersion <= new FirmwareConfigurationVersion(10, 1, 6, 5, 0))
                {
                    Add("TNRThreshodEnvelopeShift");
                }

                Add("ActiveBalancePosition");
                Add("BalanceControlGain");
                Add("OROCLEnable");
                Add("TDOCLGainReleaseTC");
                Add("TDOCLTK");
                Add("TNRAttenMax");
                Add("TNREnable");
                Add("TNRFdmalLimitHigh");
                Add("TNRFdmalLimitLow");
                Add("TNRGainFallRate");
                Add("TNRGainGate");
                Add("TNRGainRiseRate");
                Add("TNRGainTargetShift");
                Add("TNRHpfA1");
                Add("TNRHpfB0");
                Add("TNRIreFallRate");
                Add("TNRIreOffset");
                Add("TNRIreRiseRate");
                Add("TNRIreScale");
                Add("TNRThresholdEnvelopeAttack");
                Add("TNRThresholdEnvelopeRelease");
                Add("TNRTransientDetectorMax");
                Add("TNRTransientDetectorMin");

                AddAllParameters(MobileCatchAllFeatureForQuail.QuebecIndicatorParameters);

                // Each of the four indicator prefixes below gets the same ten sub-fields after the
                // colon, added by name on top of the shared QuebecIndicatorParameters group.
                Add("EEPROM_Indicator_TxPowerOff:CueLevelTone");
                Add("EEPROM_Indicator_TxPowerOff:IndicatorEnable");
                Add("EEPROM_Indicator_TxPowerOff:IndicatorTone");
                Add("EEPROM_Indicator_TxPowerOff:PlayAsTone");
                Add("EEPROM_Indicator_TxPowerOff:PostCueEnable");
                Add("EEPROM_Indicator_TxPowerOff:PreCueEnable");
                Add("EEPROM_Indicator_TxPowerOff:RepeatCount");
                Add("EEPROM_Indicator_TxPowerOff:RepeatDelay");
                Add("EEPROM_Indicator_TxPowerOff:SpeechIndex");
                Add("EEPROM_Indicator_TxPowerOff:SpeechLevel");

                Add("EEPROM_Indicator_BalanceIntermediate:CueLevelTone");
                Add("EEPROM_Indicator_BalanceIntermediate:IndicatorEnable");
                Add("EEPROM_Indicator_BalanceIntermediate:IndicatorTone");
                Add("EEPROM_Indicator_BalanceIntermediate:PlayAsTone");
                Add("EEPROM_Indicator_BalanceIntermediate:PostCueEnable");
                Add("EEPROM_Indicator_BalanceIntermediate:PreCueEnable");
                Add("EEPROM_Indicator_BalanceIntermediate:RepeatCount");
                Add("EEPROM_Indicator_BalanceIntermediate:RepeatDelay");
                Add("EEPROM_Indicator_BalanceIntermediate:SpeechIndex");
                Add("EEPROM_Indicator_BalanceIntermediate:SpeechLevel");

                Add("EEPROM_Indicator_TxLowBatteryWarning:CueLevelTone");
                Add("EEPROM_Indicator_TxLowBatteryWarning:IndicatorEnable");
                Add("EEPROM_Indicator_TxLowBatteryWarning:IndicatorTone");
                Add("EEPROM_Indicator_TxLowBatteryWarning:PlayAsTone");
                Add("EEPROM_Indicator_TxLowBatteryWarning:PostCueEnable");
                Add("EEPROM_Indicator_TxLowBatteryWarning:PreCueEnable");
                Add("EEPROM_Indicator_TxLowBatteryWarning:RepeatCount");
                Add("EEPROM_Indicator_TxLowBatteryWarning:RepeatDelay");
                Add("EEPROM_Indicator_TxLowBatteryWarning:SpeechIndex");
                Add("EEPROM_Indicator_TxLowBatteryWarning:SpeechLevel");

                Add("EEPROM_Indicator_TxLowBatteryShutdown:CueLevelTone");
                Add("EEPROM_Indicator_TxLowBatteryShutdown:IndicatorEnable");
                Add("EEPROM_Indicator_TxLowBatteryShutdown:IndicatorTone");
                Add("EEPROM_Indicator_TxLowBatteryShutdown:PlayAsTone");
                Add("EEPROM_Indicator_TxLowBatteryShutdown:PostCueEnable");
                Add("EEPROM_Indicator_TxLowBatteryShutdown:PreCueEnable");
                Add("EEPROM_Indicator_TxLowBatteryShutdown:RepeatCount");
                Add("EEPROM_Indicator_TxLowBatteryShutdown:RepeatDelay");
                Add("EEPROM_Indicator_TxLowBatteryShutdown:SpeechIndex");
                Add("EEPROM_Indicator_TxLowBatteryShutdown:SpeechLevel");
            }

            // Everything from here to the end runs for every firmware version, including ones
            // below all the tiers above.
            AddAllParameters(MobileCatchAllFeatureForQuail.CommonParametersInQueenAndQuail);

            Add("BalanceControlStepSize");
            Add("BalanceControlTable");
            Add("BalanceControlTableMaxIndex");
            Add("BalanceControlTableMinIndex");

            // StrmE2EXStreamingMicMode is added once for each integer argument from 0 through 5,
            // in the order written, and StrmE2EXStreamingMode follows without an argument.
            Add("StrmE2EXStreamingMicMode", 3);
            Add("StrmE2EXStreamingMicMode", 4);
            Add("StrmE2EXStreamingMicMode", 1);
            Add("StrmE2EXStreamingMicMode", 5);
            Add("StrmE2EXStreamingMicMode", 0);
            Add("StrmE2EXStreamingMicMode", 2);
            Add("StrmE2EXStreamingMode");

            // Runs unconditionally, but the list itself lives on MobileCatchAllFeatureForQuail
            // rather than in this class.
            AddAllParameters(MobileCatchAllFeatureForQuail.QueenParametersAddedToQuailInIpEight);
        }
    }
}
