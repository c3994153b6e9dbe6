/*
 * Collects the parameter identifiers that a mobile catch-all feature covers for one product
 * family, choosing them by the firmware configuration version handed to the constructor. The
 * constructor only stores that version and forwards the provider factory to the base class. The
 * work happens later, in the dependency-resolution callback. That callback tests the stored
 * version against a series of thresholds, newest first, and for each threshold the version meets
 * it passes single names, indexed names or whole static lists to the inherited Add and
 * AddAllParameters. A final block runs for every version. The static lists are shared by all
 * instances and are only read by the code shown here.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.MobileCatchAll.Implementation
{
    /// <summary>
    /// Extends the base feature with a version-gated parameter set and implements
    /// IDependencyResolutionListener, so the set is built in that callback rather than in the
    /// constructor. The only instance state is the stored firmware configuration version.
    /// Everything else it passes on comes from literal names or static lists. So two instances
    /// built with the same version pass the same identifiers to the base class in the same order,
    /// as long as nothing has altered the static lists in between.
    /// </summary>
    public class MobileCatchAllFeatureForQuail : MobileCatchAllFeatureBase, IDependencyResolutionListener
    {
        /// <summary>
        /// Firmware configuration version fixed at construction, and the only input that decides
        /// which blocks of OnDependenciesResolved run. Because the field is readonly, it cannot
        /// change between construction and the callback. The parameter choice for an instance is
        /// therefore settled the moment it is created; a different version needs a new instance.
        /// </summary>
        private readonly FirmwareConfigurationVersion _currentFirmwareConfigurationVersion;

        /// <summary>
        /// Takes the provider factory only to forward it to the base constructor; nothing in this
        /// class reads it afterwards. No parameters are added here, so until OnDependenciesResolved
        /// has run, this class has contributed nothing to the base class's parameters.
        /// </summary>
        public MobileCatchAllFeatureForQuail(IParameterValueProviderFactory parameterValueProviderFactory, FirmwareConfigurationVersion firmwareConfigurationVersion) : 
            base(parameterValueProviderFactory)
        {
            // Stored as given, with no range check. Every comparison in OnDependenciesResolved
            // uses the FirmwareConfigurationVersion comparison operators against this value, so
            // that type's ordering decides which thresholds count as met and which upper bounds
            // are exceeded.
            _currentFirmwareConfigurationVersion = firmwareConfigurationVersion;
        }

        /// <summary>
        /// Builds the parameter set by testing the stored version against fixed five-part
        /// thresholds. Each block is a separate if, not an else-if chain, so a version collects
        /// every block whose lower bound it meets. Three inner checks add upper bounds. Worked
        /// through for a version at or above 11.0.0.8.1, which is also past 11.0.0.6.0 and
        /// 11.0.0.4.0: it gets every lower-bound block and the final block, but skips the
        /// OCLGainReleaseTC indices, both TNRThreshodEnvelopeShift groups and NR_Mode. A second
        /// call repeats every Add; whether repeats are merged is up to the inherited methods.
        /// </summary>
        public void OnDependenciesResolved()
        {
            // BEGIN added in VF quail (LHL, RHL, CHL)
            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(11, 0, 0, 8, 1))
            {
                // Newest threshold. The list holds five unindexed identifiers: LEAP_E2E_Enable,
                // Max_Rx_Window_Size, Skin_Contact_Timeout, Slave_Latency and
                // MDA_IsHeartRateReceiver. A version that meets 11.0.0.8.1 also meets every lower
                // threshold below. In order, it collects this list, the IpNine list, the whole
                // 11.0.0.5.0 block, the IpSix list, PowerOffDelay with the IpFour list, the 21
                // unindexed names of the 11.0.0.2.1 block, and finally the unconditional list plus
                // the four Pushbutton2 names.
                AddAllParameters(CommonParametersInQueenAndQuailFromQuebecExtensionTwoFirmware); 
            }
            
            // Tested on its own, not nested inside the check above. A version that meets
            // 11.0.0.5.2 but not 11.0.0.8.1 therefore gets this block and every older one, but not
            // the five identifiers above.
            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(11, 0, 0, 5, 2))
            {
                // Adds three unindexed identifiers: AutoOff_Timer, Strm_MicFrequencyShaping and
                // MDA_IsDemoUnit. The list is a single static instance used by every object of
                // this class. Changing its contents anywhere changes what each later call of this
                // method passes on, for all instances alike.
                AddAllParameters(CommonParametersInQueenAndQuailFromIpNine);
            }
            // END added in VF quail

            // BEGIN added in VF queen
            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(11, 0, 0, 5, 0))
            {
                // Start of the 11.0.0.5.0 block. Worked through for 11.0.0.5.0 itself: it fails
                // 11.0.0.8.1 and 11.0.0.5.2, so it collects this block first, then every older
                // block. Names given as bare strings go to the string overload of the inherited
                // Add. The four Other_HA_ names here carry no index.
                Add("Other_HA_Bluetooth_Address");
                Add("Other_HA_EDIV");
                Add("Other_HA_LongTermKey");
                Add("Other_HA_RandomNumber");
                // The four BalanceControl names here are unindexed and need 11.0.0.5.0. The
                // unconditional list at the end of the method separately carries
                // BalanceControlPosition for indices 0 through 5. So every version gets the
                // position entries, but only versions meeting this threshold get these four.
                Add("BalanceControlStepSize");
                Add("BalanceControlTable");
                Add("BalanceControlTableMaxIndex");
                Add("BalanceControlTableMinIndex");
                // Only the unindexed form of Disable_StrmE2EXStreamingMode is added. Unlike the
                // two names that follow, no indexed variant of it appears anywhere in this class.
                Add("Disable_StrmE2EXStreamingMode");
                // Indexed entries are built as ParameterIdentifier objects and passed to the
                // identifier overload of Add, one call per index from 0 through 5, six in all.
                // Nothing here loops over a range. Changing the span means adding or removing
                // explicit calls, and keeping the phone-mode and mic-mode groups in step by hand.
                Add(new ParameterIdentifier("Disable_StrmE2EPhoneStreamingMode", 0));
                Add(new ParameterIdentifier("Disable_StrmE2EPhoneStreamingMode", 1));
                Add(new ParameterIdentifier("Disable_StrmE2EPhoneStreamingMode", 2));
                Add(new ParameterIdentifier("Disable_StrmE2EPhoneStreamingMode", 3));
                Add(new ParameterIdentifier("Disable_StrmE2EPhoneStreamingMode", 4));
                Add(new ParameterIdentifier("Disable_StrmE2EPhoneStreamingMode", 5));
                // Same six-index pattern as the phone streaming mode, written as separate calls in
                // ascending order from 0 to 5.
                Add(new ParameterIdentifier("Disable_StrmE2EXStreamingMicMode", 0));
                Add(new ParameterIdentifier("Disable_StrmE2EXStreamingMicMode", 1));
                Add(new ParameterIdentifier("Disable_StrmE2EXStreamingMicMode", 2));
                Add(new ParameterIdentifier("Disable_StrmE2EXStreamingMicMode", 3));
                Add(new ParameterIdentifier("Disable_StrmE2EXStreamingMicMode", 4));
                // Index 5 closes the mic-mode range. From here the block hands whole static lists
                // to AddAllParameters, one call per list.
                Add(new ParameterIdentifier("Disable_StrmE2EXStreamingMicMode", 5));
                // Adds 50 unindexed identifiers: ten sub-fields for each of five EEPROM_Indicator_
                // groups. The sub-fields are CueLevelTone, IndicatorEnable, IndicatorTone,
                // PlayAsTone, PostCueEnable, PreCueEnable, RepeatCount, RepeatDelay, SpeechIndex
                // and SpeechLevel. The groups are BalanceDefault, BalanceMax, BalanceMin,
                // StartXStrm and StopXStrm. Group and sub-field are joined by a colon inside one
                // name string rather than passed as an index, so 5 groups by 10 sub-fields gives
                // 50 separate names.
                AddAllParameters(QuebecIndicatorParameters);
                // Adds TNRThresholdEnvelopeShift at indices 0 through 5. This spelling is a
                // different name from TNRThreshodEnvelopeShift in the older blocks, which are
                // capped at 11.0.0.4.0. So a version meeting 11.0.0.5.0 fails that cap and
                // receives only this spelling, while a version between 11.0.0.2.1 and 11.0.0.4.0
                // receives only the other.
                AddAllParameters(CommonParametersInQueenAndQuailFromIpEight);
                // Adds 19 unindexed UI_Tx names. There are three FeatureIDRotate names (analog
                // rotary switch and digital rotary switches 1 and 2) and three GMR names.
                // Pushbutton1, Pushbutton2 and Pushbutton3 each get four press names. One
                // double-tap name completes the list. The untransmitted UI_ counterparts come from
                // the unconditional list and the four Pushbutton2 calls at the end, so these Tx
                // forms are the only part tied to 11.0.0.5.0.
                AddAllParameters(QueenParametersAddedToQuailInIpEight);
            }
            // END added in VF queen

            // BEGIN added in VF CHL
            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(11, 0, 0, 3, 1))
            {
                // Adds seven FBCOPMARPlusEnable identifiers: the unindexed name plus indices 0
                // through 5. A version meeting 11.0.0.3.1 therefore has this name both as a scalar
                // and as six indexed entries. The unconditional list treats
                // FBCOPMArtifactReduction the same way, giving it to every version.
                AddAllParameters(CommonParametersInQueenAndQuailFromIpSix); 
            }
            // END added in VF CHL changes

            // BEGIN added in VF quail firmware 11.0.0.3 (LHL, RHL, CHL)
            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(11, 0, 0, 3, 0))
            {
                // Start of the 11.0.0.3.0 block, which any version meeting a newer threshold also
                // meets. Worked through for 11.0.0.3.0 itself: it fails 11.0.0.3.1 and above,
                // passes this check and both inner upper bounds, then meets 11.0.0.2.1 and its
                // 11.0.0.4.0 cap, and ends with the unconditional list. PowerOffDelay goes in
                // unindexed. The list on the next line carries the EEPROM_Indicator_PowerOff
                // sub-fields.
                Add("PowerOffDelay");
                // Adds 138 identifiers. They are MDA_WirelessRemoteStyle and
                // MDA_WirelessRemoteType, then indices 0 through 5 for each of the 21 names the
                // 11.0.0.2.1 block adds unindexed (OROCLEnable, TDOCLGainReleaseTC, TDOCLTK and
                // eighteen TNR names), then ten EEPROM_Indicator_PowerOff sub-fields. That is 2 +
                // 21 × 6 + 10 = 138. From 11.0.0.3.0 on, each of those 21 names is present as a
                // scalar and as six indexed entries. Between 11.0.0.2.1 and this threshold only
                // the scalar is present.
                AddAllParameters(CommonParametersInQueenAndQuailFromIpFour);
                // Inner upper bound: the OCLGainReleaseTC indices are added only while the version
                // is also at or below 11.0.0.6.0. Worked through: 11.0.0.5.2 meets 11.0.0.3.0 and
                // stays under 11.0.0.6.0, so it gets all six. 11.0.0.8.1 passes the outer check
                // but fails this one and gets none. The two checks together bound the range from
                // 11.0.0.3.0 through 11.0.0.6.0.
                if (_currentFirmwareConfigurationVersion <= new FirmwareConfigurationVersion(11, 0, 0, 6, 0))
                {
                    // Uses the string-and-int overload of Add rather than building a
                    // ParameterIdentifier as the 11.0.0.5.0 block does. The six calls cover
                    // indices 0 through 5 in ascending order.
                    Add("OCLGainReleaseTC", 0);
                    Add("OCLGainReleaseTC", 1);
                    Add("OCLGainReleaseTC", 2);
                    Add("OCLGainReleaseTC", 3);
                    Add("OCLGainReleaseTC", 4);
                    // Index 5 is the last call, so no index above 5 is added for this name.
                    Add("OCLGainReleaseTC", 5);
                }

                // Second inner upper bound, tighter than the one above. The
                // TnrThreshodEnvelopeShift list is added only for versions from 11.0.0.3.0 through
                // 11.0.0.4.0. A version such as 11.0.0.5.2 therefore gets the OCLGainReleaseTC
                // indices but not this list, and picks up the TNRThresholdEnvelopeShift spelling
                // from the 11.0.0.5.0 block instead.
                if (_currentFirmwareConfigurationVersion <= new FirmwareConfigurationVersion(11, 0, 0, 4, 0))
                {                   
                    // Six indexed TNRThreshodEnvelopeShift identifiers. The 11.0.0.2.1 block adds
                    // the unindexed form of the same name under the same 11.0.0.4.0 cap. Within
                    // 11.0.0.3.0 to 11.0.0.4.0 both forms are present. From 11.0.0.2.1 up to
                    // 11.0.0.3.0 only the scalar is present.
                    AddAllParameters(TnrThreshodEnvelopeShiftParameters);
                }
            }
            // END added in VF quail firmware 11.0.0.3

            // BEGIN added in VF CHL CHL and HNH first int firmware
            if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(11, 0, 0, 2, 1))
            {
                // Upper bound inside the 11.0.0.2.1 block. NR_Mode and the unindexed
                // TNRThreshodEnvelopeShift are kept only up to 11.0.0.4.0. For 11.0.0.2.1 itself
                // both apply. For 11.0.0.5.0 neither does, and the IpEight list supplies the
                // TNRThresholdEnvelopeShift spelling. The 21 names after this inner block are not
                // under the cap and apply to every version meeting 11.0.0.2.1.
                if (_currentFirmwareConfigurationVersion <= new FirmwareConfigurationVersion(11, 0, 0, 4, 0))
                { 
                    // Six NR_Mode identifiers, indices 0 through 5. This is the only place NR_Mode
                    // is added, so versions past 11.0.0.4.0 carry no NR_Mode entry at all.
                    AddAllParameters(NrModeParameters);
                    // Unindexed form only. Its indexed counterparts come from
                    // TnrThreshodEnvelopeShiftParameters, and only once the version also reaches
                    // 11.0.0.3.0.
                    Add("TNRThreshodEnvelopeShift");
                }

                // The 21 unindexed names from here to the end of the block are added for any
                // version at or past 11.0.0.2.1, with no upper bound. Their indexed forms arrive
                // in CommonParametersInQueenAndQuailFromIpFour at 11.0.0.3.0 under the same
                // spellings. Renaming one here without renaming it in that list would leave the
                // scalar and indexed entries under different names.
                Add("OROCLEnable");
                // TDOCLGainReleaseTC is a different name from OCLGainReleaseTC in the 11.0.0.3.0
                // block. This one has no upper bound, while the OCLGainReleaseTC indices stop at
                // 11.0.0.6.0.
                Add("TDOCLGainReleaseTC");
                Add("TDOCLTK");
                // First of the eighteen TNR names in this run. Each has six indexed partners in
                // the IpFour list, written there in mixed index order.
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
                // The transient-detector maximum and minimum are separate names, each added once
                // here and six times more from 11.0.0.3.0 through the IpFour list.
                Add("TNRTransientDetectorMax");
                Add("TNRTransientDetectorMin");
            }
            // END added in VF CHL CHL and HNH

            // BEGIN VF HAX2.0 RHL, CHL, LHL resolved here
            AddAllParameters(CommonParametersInQueenAndQuail);
            // The list added just above runs for every version with no threshold. Even a version
            // that meets none of the checks ends with that list plus these four names. Most of its
            // indexed groups cover indices 0 through 5, but a few cover only some.
            // AutoAcclimatizationEnable has index 4 only, Memory_Name and MemoryEnable have 4 and
            // 5, and MemoryInWirelessBitmaskEnable has 3, 4 and 5.
            Add("UI_Pushbutton2_FeatureIDExtendedPress");
            // Pushbutton2 press names are added one by one here, while the Pushbutton3 names sit
            // in the shared unconditional list. The UI_Tx forms for Pushbutton1 through 3 come in
            // only at 11.0.0.5.0.
            Add("UI_Pushbutton2_FeatureIDExtendedPressHold");
            Add("UI_Pushbutton2_FeatureIDExtendedPressRelease");
            // Last Add of the method. Because this block is unconditional and comes last, its
            // entries are always the final ones passed to the base class, after every
            // version-gated block.
            Add("UI_Pushbutton2_FeatureIDShortPressRelease");
            // END VF HAX2.0 RHL, CHL, LHL resolved here
        }

        // added in quebec_extension_two firmware - quail(LHL, RHL, CHL)
        public static List<ParameterIdentifier> CommonParametersInQueenAndQuailFromQuebecExtensionTwoFirmware = new List<ParameterIdentifier>(4)
        {
            new ParameterIdentifier("LEAP_E2E_Enable"),
            new ParameterIdentifier("Max_Rx_Window_Size"),
            new ParameterIdentifier("Skin_Contact_Timeout"),
            new ParameterIdentifier("Slave_Latency"),
            new ParameterIdentifier("MDA_IsHeartRateReceiver")
        };

        // added in queen and quail in IP nine - CHL
        public static List<ParameterIdentifier> CommonParametersInQueenAndQuailFromIpNine = new List<ParameterIdentifier>(6)
        {
            new ParameterIdentifier("AutoOff_Timer"),
            new ParameterIdentifier("Strm_MicFrequencyShaping"),
            new ParameterIdentifier("MDA_IsDemoUnit")
        };

        // added in CHL only queen and quail in IP eight - CHL
        public static List<ParameterIdentifier> CommonParametersInQueenAndQuailFromIpEight = new List<ParameterIdentifier>(6)
        {
            new ParameterIdentifier("TNRThresholdEnvelopeShift", 0),
            new ParameterIdentifier("TNRThresholdEnvelopeShift", 1),
            new ParameterIdentifier("TNRThresholdEnvelopeShift", 2),
            new ParameterIdentifier("TNRThresholdEnvelopeShift", 3),
            new ParameterIdentifier("TNRThresholdEnvelopeShift", 4),
            new ParameterIdentifier("TNRThresholdEnvelopeShift", 5)
        };

        // quebec indicator parameters added in queen and quail in IP eight - CHL
        public static List<ParameterIdentifier> QuebecIndicatorParameters = new List<ParameterIdentifier>
        {
            new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:IndicatorEnable"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:IndicatorTone"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:PlayAsTone"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMax:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMax:IndicatorEnable"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMax:IndicatorTone"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMax:PlayAsTone"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMax:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMax:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMax:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMax:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMax:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMax:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMin:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMin:IndicatorEnable"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMin:IndicatorTone"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMin:PlayAsTone"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMin:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMin:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMin:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMin:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMin:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_BalanceMin:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_StartXStrm:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_StartXStrm:IndicatorEnable"),
            new ParameterIdentifier("EEPROM_Indicator_StartXStrm:IndicatorTone"),
            new ParameterIdentifier("EEPROM_Indicator_StartXStrm:PlayAsTone"),
            new ParameterIdentifier("EEPROM_Indicator_StartXStrm:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_StartXStrm:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_StartXStrm:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_StartXStrm:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_StartXStrm:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_StartXStrm:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_StopXStrm:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_StopXStrm:IndicatorEnable"),
            new ParameterIdentifier("EEPROM_Indicator_StopXStrm:IndicatorTone"),
            new ParameterIdentifier("EEPROM_Indicator_StopXStrm:PlayAsTone"),
            new ParameterIdentifier("EEPROM_Indicator_StopXStrm:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_StopXStrm:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_StopXStrm:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_StopXStrm:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_StopXStrm:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_StopXStrm:SpeechLevel"),
        };

        /// <summary>
        /// Static list read by OnDependenciesResolved only within the 11.0.0.3.0 to 11.0.0.4.0
        /// range. It holds indices 0 through 5 of TNRThreshodEnvelopeShift once each, written in
        /// the order 2, 4, 3, 0, 1, 5; that written order is the list's order, and nothing in this
        /// class sorts it. The list is set up when the type is initialized, before any instance
        /// callback can read it, and one instance is shared by every object of this class.
        /// </summary>
        public static List<ParameterIdentifier> TnrThreshodEnvelopeShiftParameters = new List<ParameterIdentifier>(6)
        {
            new ParameterIdentifier("TNRThreshodEnvelopeShift", 2),
            new ParameterIdentifier("TNRThreshodEnvelopeShift", 4),
            new ParameterIdentifier("TNRThreshodEnvelopeShift", 3),
            new ParameterIdentifier("TNRThreshodEnvelopeShift", 0),
            new ParameterIdentifier("TNRThreshodEnvelopeShift", 1),
            new ParameterIdentifier("TNRThreshodEnvelopeShift", 5)
        };

        // added in queen and quail in IP six - CHL
        public static List<ParameterIdentifier> CommonParametersInQueenAndQuailFromIpSix = new List<ParameterIdentifier>(6)
        {
            new ParameterIdentifier("FBCOPMARPlusEnable"),
            new ParameterIdentifier("FBCOPMARPlusEnable", 0),
            new ParameterIdentifier("FBCOPMARPlusEnable", 1),
            new ParameterIdentifier("FBCOPMARPlusEnable", 2),
            new ParameterIdentifier("FBCOPMARPlusEnable", 3),
            new ParameterIdentifier("FBCOPMARPlusEnable", 4),
            new ParameterIdentifier("FBCOPMARPlusEnable", 5)
        };

        /// <summary>
        /// Static list used only inside the 11.0.0.2.1 block under its 11.0.0.4.0 cap. Indices 0
        /// through 5 of NR_Mode appear once each, in the written order 3, 2, 0, 4, 1, 5. No code
        /// generates the range, so adding or dropping an index means editing this list directly.
        /// </summary>
        public static List<ParameterIdentifier> NrModeParameters = new List<ParameterIdentifier>(6)
        {
            new ParameterIdentifier("NR_Mode", 3),
            new ParameterIdentifier("NR_Mode", 2),
            new ParameterIdentifier("NR_Mode", 0),
            new ParameterIdentifier("NR_Mode", 4),
            new ParameterIdentifier("NR_Mode", 1),
            new ParameterIdentifier("NR_Mode", 5)
        };

        // Queen parameters added in to quail in inspire IP eight - Queen, Quail (LHL, RHL, CHL)
        public static List<ParameterIdentifier> QueenParametersAddedToQuailInIpEight = new List<ParameterIdentifier>(19)
        {
            new ParameterIdentifier("UI_TxAnalogRotarySwitch_FeatureIDRotate"),
            new ParameterIdentifier("UI_TxDigitalRotarySwitch1_FeatureIDRotate"),
            new ParameterIdentifier("UI_TxDigitalRotarySwitch2_FeatureIDRotate"),
            new ParameterIdentifier("UI_TxGMR_FeatureIDExtendedGMR"),
            new ParameterIdentifier("UI_TxGMR_FeatureIDGMRActive"),
            new ParameterIdentifier("UI_TxGMR_FeatureIDGMRInactive"),
            new ParameterIdentifier("UI_TxPushbutton1_FeatureIDExtendedPress"),
            new ParameterIdentifier("UI_TxPushbutton1_FeatureIDExtendedPressHold"),
            new ParameterIdentifier("UI_TxPushbutton1_FeatureIDExtendedPressRelease"),
            new ParameterIdentifier("UI_TxPushbutton1_FeatureIDShortPressRelease"),
            new ParameterIdentifier("UI_TxPushbutton2_FeatureIDExtendedPress"),
            new ParameterIdentifier("UI_TxPushbutton2_FeatureIDExtendedPressHold"),
            new ParameterIdentifier("UI_TxPushbutton2_FeatureIDExtendedPressRelease"),
            new ParameterIdentifier("UI_TxPushbutton2_FeatureIDShortPressRelease"),
            new ParameterIdentifier("UI_TxPushbutton3_FeatureIDExtendedPress"),
            new ParameterIdentifier("UI_TxPushbutton3_FeatureIDExtendedPressHold"),
            new ParameterIdentifier("UI_TxPushbutton3_FeatureIDExtendedPressRelease"),
            new ParameterIdentifier("UI_TxPushbutton3_FeatureIDShortPressRelease"),
            new ParameterIdentifier("UI_TxTap_FeatureIDDoubleTap")
        };

        // added in common queen and quail in IP four - Queen, Quail (LHL, RHL, CHL)
        public static List<ParameterIdentifier> CommonParametersInQueenAndQuailFromIpFour = new List<ParameterIdentifier>
        {
           new ParameterIdentifier("MDA_WirelessRemoteStyle"),
           new ParameterIdentifier("MDA_WirelessRemoteType"),
           new ParameterIdentifier("OROCLEnable", 3),
           new ParameterIdentifier("OROCLEnable", 1),
           new ParameterIdentifier("OROCLEnable", 4),
           new ParameterIdentifier("OROCLEnable", 5),
           new ParameterIdentifier("OROCLEnable", 2),
           new ParameterIdentifier("OROCLEnable", 0),
           new ParameterIdentifier("TDOCLGainReleaseTC", 5),
           new ParameterIdentifier("TDOCLGainReleaseTC", 0),
           new ParameterIdentifier("TDOCLGainReleaseTC", 3),
           new ParameterIdentifier("TDOCLGainReleaseTC", 2),
           new ParameterIdentifier("TDOCLGainReleaseTC", 4),
           new ParameterIdentifier("TDOCLGainReleaseTC", 1),
           new ParameterIdentifier("TDOCLTK", 1),
           new ParameterIdentifier("TDOCLTK", 4),
           new ParameterIdentifier("TDOCLTK", 3),
           new ParameterIdentifier("TDOCLTK", 0),
           new ParameterIdentifier("TDOCLTK", 2),
           new ParameterIdentifier("TDOCLTK", 5),
           new ParameterIdentifier("TNRAttenMax", 4),
           new ParameterIdentifier("TNRAttenMax", 2),
           new ParameterIdentifier("TNRAttenMax", 5),
           new ParameterIdentifier("TNRAttenMax", 3),
           new ParameterIdentifier("TNRAttenMax", 1),
           new ParameterIdentifier("TNRAttenMax", 0),
           new ParameterIdentifier("TNREnable", 5),
           new ParameterIdentifier("TNREnable", 3),
           new ParameterIdentifier("TNREnable", 1),
           new ParameterIdentifier("TNREnable", 0),
           new ParameterIdentifier("TNREnable", 2),
           new ParameterIdentifier("TNREnable", 4),
           new ParameterIdentifier("TNRFdmalLimitHigh", 4),
           new ParameterIdentifier("TNRFdmalLimitHigh", 0),
           new ParameterIdentifier("TNRFdmalLimitHigh", 5),
           new ParameterIdentifier("TNRFdmalLimitHigh", 3),
           new ParameterIdentifier("TNRFdmalLimitHigh", 1),
           new ParameterIdentifier("TNRFdmalLimitHigh", 2),
           new ParameterIdentifier("TNRFdmalLimitLow", 5),
           new ParameterIdentifier("TNRFdmalLimitLow", 4),
           new ParameterIdentifier("TNRFdmalLimitLow", 0),
           new ParameterIdentifier("TNRFdmalLimitLow", 2),
           new ParameterIdentifier("TNRFdmalLimitLow", 3),
           new ParameterIdentifier("TNRFdmalLimitLow", 1),
           new ParameterIdentifier("TNRGainFallRate", 4),
           new ParameterIdentifier("TNRGainFallRate", 0),
           new ParameterIdentifier("TNRGainFallRate", 5),
           new ParameterIdentifier("TNRGainFallRate", 3),
           new ParameterIdentifier("TNRGainFallRate", 2),
           new ParameterIdentifier("TNRGainFallRate", 1),
           new ParameterIdentifier("TNRGainGate", 4),
           new ParameterIdentifier("TNRGainGate", 2),
           new ParameterIdentifier("TNRGainGate", 0),
           new ParameterIdentifier("TNRGainGate", 5),
           new ParameterIdentifier("TNRGainGate", 3),
           new ParameterIdentifier("TNRGainGate", 1),
           new ParameterIdentifier("TNRGainRiseRate", 2),
           new ParameterIdentifier("TNRGainRiseRate", 0),
           new ParameterIdentifier("TNRGainRiseRate", 3),
           new ParameterIdentifier("TNRGainRiseRate", 5),
           new ParameterIdentifier("TNRGainRiseRate", 1),
           new ParameterIdentifier("TNRGainRiseRate", 4),
           new ParameterIdentifier("TNRGainTargetShift", 5),
           new ParameterIdentifier("TNRGainTargetShift", 3),
           new ParameterIdentifier("TNRGainTargetShift", 1),
           new ParameterIdentifier("TNRGainTargetShift", 0),
           new ParameterIdentifier("TNRGainTargetShift", 2),
           new ParameterIdentifier("TNRGainTargetShift", 4),
           new ParameterIdentifier("TNRHpfA1", 1),
           new ParameterIdentifier("TNRHpfA1", 3),
           new ParameterIdentifier("TNRHpfA1", 5),
           new ParameterIdentifier("TNRHpfA1", 4),
           new ParameterIdentifier("TNRHpfA1", 2),
           new ParameterIdentifier("TNRHpfA1", 0),
           new ParameterIdentifier("TNRHpfB0", 1),
           new ParameterIdentifier("TNRHpfB0", 4),
           new ParameterIdentifier("TNRHpfB0", 5),
           new ParameterIdentifier("TNRHpfB0", 3),
           new ParameterIdentifier("TNRHpfB0", 0),
           new ParameterIdentifier("TNRHpfB0", 2),
           new ParameterIdentifier("TNRIreFallRate", 3),
           new ParameterIdentifier("TNRIreFallRate", 0),
           new ParameterIdentifier("TNRIreFallRate", 4),
           new ParameterIdentifier("TNRIreFallRate", 1),
           new ParameterIdentifier("TNRIreFallRate", 2),
           new ParameterIdentifier("TNRIreFallRate", 5),
           new ParameterIdentifier("TNRIreOffset", 0),
           new ParameterIdentifier("TNRIreOffset", 5),
           new ParameterIdentifier("TNRIreOffset", 3),
           new ParameterIdentifier("TNRIreOffset", 2),
           new ParameterIdentifier("TNRIreOffset", 4),
           new ParameterIdentifier("TNRIreOffset", 1),
           new ParameterIdentifier("TNRIreRiseRate", 1),
           new ParameterIdentifier("TNRIreRiseRate", 4),
           new ParameterIdentifier("TNRIreRiseRate", 3),
           new ParameterIdentifier("TNRIreRiseRate", 0),
           new ParameterIdentifier("TNRIreRiseRate", 5),
           new ParameterIdentifier("TNRIreRiseRate", 2),
           new ParameterIdentifier("TNRIreScale", 3),
           new ParameterIdentifier("TNRIreScale", 5),
           new ParameterIdentifier("TNRIreScale", 1),
           new ParameterIdentifier("TNRIreScale", 0),
           new ParameterIdentifier("TNRIreScale", 2),
           new ParameterIdentifier("TNRIreScale", 4),
           new ParameterIdentifier("TNRThresholdEnvelopeAttack", 0),
           new ParameterIdentifier("TNRThresholdEnvelopeAttack", 5),
           new ParameterIdentifier("TNRThresholdEnvelopeAttack", 4),
           new ParameterIdentifier("TNRThresholdEnvelopeAttack", 1),
           new ParameterIdentifier("TNRThresholdEnvelopeAttack", 2),
           new ParameterIdentifier("TNRThresholdEnvelopeAttack", 3),
           new ParameterIdentifier("TNRThresholdEnvelopeRelease", 5),
           new ParameterIdentifier("TNRThresholdEnvelopeRelease", 2),
           new ParameterIdentifier("TNRThresholdEnvelopeRelease", 0),
           new ParameterIdentifier("TNRThresholdEnvelopeRelease", 4),
           new ParameterIdentifier("TNRThresholdEnvelopeRelease", 1),
           new ParameterIdentifier("TNRThresholdEnvelopeRelease", 3),
           new ParameterIdentifier("TNRTransientDetectorMax", 2),
           new ParameterIdentifier("TNRTransientDetectorMax", 3),
           new ParameterIdentifier("TNRTransientDetectorMax", 5),
           new ParameterIdentifier("TNRTransientDetectorMax", 1),
           new ParameterIdentifier("TNRTransientDetectorMax", 4),
           new ParameterIdentifier("TNRTransientDetectorMax", 0),
           new ParameterIdentifier("TNRTransientDetectorMin", 5),
           new ParameterIdentifier("TNRTransientDetectorMin", 0),
           new ParameterIdentifier("TNRTransientDetectorMin", 1),
           new ParameterIdentifier("TNRTransientDetectorMin", 4),
           new ParameterIdentifier("TNRTransientDetectorMin", 2),
           new ParameterIdentifier("TNRTransientDetectorMin", 3),
           new ParameterIdentifier("EEPROM_Indicator_PowerOff:CueLevelTone"),
           new ParameterIdentifier("EEPROM_Indicator_PowerOff:IndicatorEnable"),
           new ParameterIdentifier("EEPROM_Indicator_PowerOff:IndicatorTone"),
           new ParameterIdentifier("EEPROM_Indicator_PowerOff:PlayAsTone"),
           new ParameterIdentifier("EEPROM_Indicator_PowerOff:PostCueEnable"),
           new ParameterIdentifier("EEPROM_Indicator_PowerOff:PreCueEnable"),
           new ParameterIdentifier("EEPROM_Indicator_PowerOff:RepeatCount"),
           new ParameterIdentifier("EEPROM_Indicator_PowerOff:RepeatDelay"),
           new ParameterIdentifier("EEPROM_Indicator_PowerOff:SpeechIndex"),
           new ParameterIdentifier("EEPROM_Indicator_PowerOff:SpeechLevel"),
        };

        // added in common queen and quail - Queen, Quail (LHL, RHL, CHL)
        public static List<ParameterIdentifier> CommonParametersInQueenAndQuail = new List<ParameterIdentifier>(720)
        {
            new ParameterIdentifier("MDA_AdaptiveExpansionApplied"),
            new ParameterIdentifier("MDA_BestFitParameterSetVersion"),
            new ParameterIdentifier("MDA_BrandTime"),
            new ParameterIdentifier("MDA_CircuitFeaturePackageId"),
            new ParameterIdentifier("MDA_DesignGroupId"),
            new ParameterIdentifier("MDA_FirstTargetMatchAppliedToMemorySix"),
            new ParameterIdentifier("MDA_FitDepth"),
            new ParameterIdentifier("MDA_FittingTime"),
            new ParameterIdentifier("MDA_HardwareConfiguration"),
            new ParameterIdentifier("MDA_InUserTestMode"),
            new ParameterIdentifier("MDA_IsAidInTestMode"),
            new ParameterIdentifier("MDA_IsFittedAsBinaural"),
            new ParameterIdentifier("MDA_IsPushButtonMixed"),
            new ParameterIdentifier("MDA_IsRealEarCapable"),
            new ParameterIdentifier("MDA_IsRealEarMeasurementTestToneLevelSetToPediatric"),
            new ParameterIdentifier("MDA_IsVentSetByInspire"),
            new ParameterIdentifier("MDA_ManufacturerId"),
            new ParameterIdentifier("MDA_MatrixGain"),
            new ParameterIdentifier("MDA_MatrixPeakOutput"),
            new ParameterIdentifier("MDA_MiniMobileEnabled"),
            new ParameterIdentifier("MDA_PairedAidAddress"),
            new ParameterIdentifier("MDA_ProcessedAutoPathCondition"),
            new ParameterIdentifier("MDA_ProductFamilyId"),
            new ParameterIdentifier("MDA_ProductLineId"),
            new ParameterIdentifier("MDA_AidState"),
            new ParameterIdentifier("MDA_IsBrandedBySuite"),
            new ParameterIdentifier("MDA_RemoteMicrophoneEnabled"),
            new ParameterIdentifier("MDA_ShellCode"),
            new ParameterIdentifier("MDA_StyleId"),
            new ParameterIdentifier("MDA_GaltetoTelephoneBackCompatHasBeenRun"),
            new ParameterIdentifier("MDA_GaltetoTelephoneBeepTonesEnabled"),
            new ParameterIdentifier("MDA_GaltetoTelephoneBeepTonesLevelOffsetFrom60dB"),
            new ParameterIdentifier("MDA_UncomfortableLoudnessLevelSource"),
            new ParameterIdentifier("MDA_UseAdvancedRealEarModelError"),
            new ParameterIdentifier("MDA_UseMeasuredRealEarToCouplerDifference"),
            new ParameterIdentifier("MDA_CROS/BiCROSDeviceType"),
            new ParameterIdentifier("MDA_MeasuredRealEarUnaidedGain"),
            new ParameterIdentifier("MDA_MeasuredModelError"),
            new ParameterIdentifier("MDA_UseAutoRemModelError"),
            new ParameterIdentifier("ADCInputSource", 2),
            new ParameterIdentifier("ADCInputSource", 0),
            new ParameterIdentifier("ADCInputSource", 3),
            new ParameterIdentifier("ADCInputSource", 5),
            new ParameterIdentifier("ADCInputSource", 4),
            new ParameterIdentifier("ADCInputSource", 1),
            new ParameterIdentifier("ADCMute", 4),
            new ParameterIdentifier("ADCMute", 0),
            new ParameterIdentifier("ADCMute", 5),
            new ParameterIdentifier("ADCMute", 2),
            new ParameterIdentifier("ADCMute", 1),
            new ParameterIdentifier("ADCMute", 3),
            new ParameterIdentifier("ADP_BNR_AHL_MaxAttnAboveTk"),
            new ParameterIdentifier("ADP_BNR_AHL_SlopeAboveTk"),
            new ParameterIdentifier("ADP_BNR_GainRuleMaxAttendB"),
            new ParameterIdentifier("ADP_BNR_GainTaylorSlope"),
            new ParameterIdentifier("ADP_BNR_SNROffsetdB"),
            new ParameterIdentifier("ADP_MNR_AHL_MaxAttnAboveTk"),
            new ParameterIdentifier("ADP_MNR_AHL_SlopeAboveTk"),
            new ParameterIdentifier("ADP_MNR_GainRuleMaxAttendB"),
            new ParameterIdentifier("ADP_MNR_GainTaylorSlope"),
            new ParameterIdentifier("ADP_MNR_SNROffsetdB"),
            new ParameterIdentifier("AecMachineNoiseDetectionProbability", 4),
            new ParameterIdentifier("AecMachineNoiseDetectionProbability", 1),
            new ParameterIdentifier("AecMachineNoiseDetectionProbability", 5),
            new ParameterIdentifier("AecMachineNoiseDetectionProbability", 0),
            new ParameterIdentifier("AecMachineNoiseDetectionProbability", 2),
            new ParameterIdentifier("AecMachineNoiseDetectionProbability", 3),
            new ParameterIdentifier("AecMusicDetectionProbability", 1),
            new ParameterIdentifier("AecMusicDetectionProbability", 3),
            new ParameterIdentifier("AecMusicDetectionProbability", 4),
            new ParameterIdentifier("AecMusicDetectionProbability", 0),
            new ParameterIdentifier("AecMusicDetectionProbability", 2),
            new ParameterIdentifier("AecMusicDetectionProbability", 5),
            new ParameterIdentifier("AecNonMachineNoiseDetectionProbability", 2),
            new ParameterIdentifier("AecNonMachineNoiseDetectionProbability", 0),
            new ParameterIdentifier("AecNonMachineNoiseDetectionProbability", 4),
            new ParameterIdentifier("AecNonMachineNoiseDetectionProbability", 5),
            new ParameterIdentifier("AecNonMachineNoiseDetectionProbability", 3),
            new ParameterIdentifier("AecNonMachineNoiseDetectionProbability", 1),
            new ParameterIdentifier("AecNonMusicDetectionProbability", 5),
            new ParameterIdentifier("AecNonMusicDetectionProbability", 1),
            new ParameterIdentifier("AecNonMusicDetectionProbability", 0),
            new ParameterIdentifier("AecNonMusicDetectionProbability", 3),
            new ParameterIdentifier("AecNonMusicDetectionProbability", 2),
            new ParameterIdentifier("AecNonMusicDetectionProbability", 4),
            new ParameterIdentifier("AecNonWindNoiseDetectionProbability", 2),
            new ParameterIdentifier("AecNonWindNoiseDetectionProbability", 1),
            new ParameterIdentifier("AecNonWindNoiseDetectionProbability", 4),
            new ParameterIdentifier("AecNonWindNoiseDetectionProbability", 3),
            new ParameterIdentifier("AecNonWindNoiseDetectionProbability", 0),
            new ParameterIdentifier("AecNonWindNoiseDetectionProbability", 5),
            new ParameterIdentifier("AecSpeechInNoiseDetectionProbability", 4),
            new ParameterIdentifier("AecSpeechInNoiseDetectionProbability", 2),
            new ParameterIdentifier("AecSpeechInNoiseDetectionProbability", 3),
            new ParameterIdentifier("AecSpeechInNoiseDetectionProbability", 0),
            new ParameterIdentifier("AecSpeechInNoiseDetectionProbability", 5),
            new ParameterIdentifier("AecSpeechInNoiseDetectionProbability", 1),
            new ParameterIdentifier("AecSpeechInQuietDetectionProbability", 2),
            new ParameterIdentifier("AecSpeechInQuietDetectionProbability", 3),
            new ParameterIdentifier("AecSpeechInQuietDetectionProbability", 4),
            new ParameterIdentifier("AecSpeechInQuietDetectionProbability", 0),
            new ParameterIdentifier("AecSpeechInQuietDetectionProbability", 1),
            new ParameterIdentifier("AecSpeechInQuietDetectionProbability", 5),
            new ParameterIdentifier("AecWindNoiseDetectionProbability", 3),
            new ParameterIdentifier("AecWindNoiseDetectionProbability", 1),
            new ParameterIdentifier("AecWindNoiseDetectionProbability", 4),
            new ParameterIdentifier("AecWindNoiseDetectionProbability", 5),
            new ParameterIdentifier("AecWindNoiseDetectionProbability", 2),
            new ParameterIdentifier("AecWindNoiseDetectionProbability", 0),
            new ParameterIdentifier("AidStyle"),
            new ParameterIdentifier("AidType"),
            new ParameterIdentifier("AlertCategoryImportantEnable"),
            new ParameterIdentifier("AlertCategoryIndicatorIndex"),
            new ParameterIdentifier("AlertCategorySilentEnable"),
            new ParameterIdentifier("AudiologyIdentityMDADevelopmentVersion"),
            new ParameterIdentifier("AudiologyIdentityMDAReleaseVersion"),
            new ParameterIdentifier("AutoAcclimatizationEnable", 4),
            new ParameterIdentifier("AutoDirectTransitionTimeConstant"),
            new ParameterIdentifier("BalanceControlPosition", 3),
            new ParameterIdentifier("BalanceControlPosition", 2),
            new ParameterIdentifier("BalanceControlPosition", 4),
            new ParameterIdentifier("BalanceControlPosition", 0),
            new ParameterIdentifier("BalanceControlPosition", 1),
            new ParameterIdentifier("BalanceControlPosition", 5),
            new ParameterIdentifier("BLE_In_Use_Image"),
            new ParameterIdentifier("BLE_In_Use_Parameters"),
            new ParameterIdentifier("BNR_AHL_MaxAttnAboveTk", 5),
            new ParameterIdentifier("BNR_AHL_MaxAttnAboveTk", 3),
            new ParameterIdentifier("BNR_AHL_MaxAttnAboveTk", 1),
            new ParameterIdentifier("BNR_AHL_MaxAttnAboveTk", 4),
            new ParameterIdentifier("BNR_AHL_MaxAttnAboveTk", 0),
            new ParameterIdentifier("BNR_AHL_MaxAttnAboveTk", 2),
            new ParameterIdentifier("BNR_AHL_MaxAttnBelowTk", 3),
            new ParameterIdentifier("BNR_AHL_MaxAttnBelowTk", 1),
            new ParameterIdentifier("BNR_AHL_MaxAttnBelowTk", 0),
            new ParameterIdentifier("BNR_AHL_MaxAttnBelowTk", 4),
            new ParameterIdentifier("BNR_AHL_MaxAttnBelowTk", 5),
            new ParameterIdentifier("BNR_AHL_MaxAttnBelowTk", 2),
            new ParameterIdentifier("BNR_AHL_SlopeAboveTk", 1),
            new ParameterIdentifier("BNR_AHL_SlopeAboveTk", 0),
            new ParameterIdentifier("BNR_AHL_SlopeAboveTk", 2),
            new ParameterIdentifier("BNR_AHL_SlopeAboveTk", 4),
            new ParameterIdentifier("BNR_AHL_SlopeAboveTk", 5),
            new ParameterIdentifier("BNR_AHL_SlopeAboveTk", 3),
            new ParameterIdentifier("BNR_AHL_SlopeBelowTk", 4),
            new ParameterIdentifier("BNR_AHL_SlopeBelowTk", 2),
            new ParameterIdentifier("BNR_AHL_SlopeBelowTk", 0),
            new ParameterIdentifier("BNR_AHL_SlopeBelowTk", 1),
            new ParameterIdentifier("BNR_AHL_SlopeBelowTk", 5),
            new ParameterIdentifier("BNR_AHL_SlopeBelowTk", 3),
            new ParameterIdentifier("BNR_GainRuleMaxAttendB", 0),
            new ParameterIdentifier("BNR_GainRuleMaxAttendB", 5),
            new ParameterIdentifier("BNR_GainRuleMaxAttendB", 4),
            new ParameterIdentifier("BNR_GainRuleMaxAttendB", 1),
            new ParameterIdentifier("BNR_GainRuleMaxAttendB", 2),
            new ParameterIdentifier("BNR_GainRuleMaxAttendB", 3),
            new ParameterIdentifier("BNR_GainTaylorSlope", 3),
            new ParameterIdentifier("BNR_GainTaylorSlope", 1),
            new ParameterIdentifier("BNR_GainTaylorSlope", 2),
            new ParameterIdentifier("BNR_GainTaylorSlope", 5),
            new ParameterIdentifier("BNR_GainTaylorSlope", 0),
            new ParameterIdentifier("BNR_GainTaylorSlope", 4),
            new ParameterIdentifier("BNR_MaxLateralAttenuation", 2),
            new ParameterIdentifier("BNR_MaxLateralAttenuation", 1),
            new ParameterIdentifier("BNR_MaxLateralAttenuation", 5),
            new ParameterIdentifier("BNR_MaxLateralAttenuation", 0),
            new ParameterIdentifier("BNR_MaxLateralAttenuation", 4),
            new ParameterIdentifier("BNR_MaxLateralAttenuation", 3),
            new ParameterIdentifier("BNR_PowerDifferencePenalizationCoeff", 4),
            new ParameterIdentifier("BNR_PowerDifferencePenalizationCoeff", 0),
            new ParameterIdentifier("BNR_PowerDifferencePenalizationCoeff", 3),
            new ParameterIdentifier("BNR_PowerDifferencePenalizationCoeff", 1),
            new ParameterIdentifier("BNR_PowerDifferencePenalizationCoeff", 2),
            new ParameterIdentifier("BNR_PowerDifferencePenalizationCoeff", 5),
            new ParameterIdentifier("BNR_SNROffsetdB", 0),
            new ParameterIdentifier("BNR_SNROffsetdB", 2),
            new ParameterIdentifier("BNR_SNROffsetdB", 5),
            new ParameterIdentifier("BNR_SNROffsetdB", 3),
            new ParameterIdentifier("BNR_SNROffsetdB", 4),
            new ParameterIdentifier("BNR_SNROffsetdB", 1),
            new ParameterIdentifier("DAIMode", 0),
            new ParameterIdentifier("DAIMode", 2),
            new ParameterIdentifier("DAIMode", 4),
            new ParameterIdentifier("DAIMode", 5),
            new ParameterIdentifier("DAIMode", 3),
            new ParameterIdentifier("DAIMode", 1),
            new ParameterIdentifier("Device_Name"),
            new ParameterIdentifier("DHFRevision"),
            new ParameterIdentifier("DTMFEnableInFittingSession"),
            new ParameterIdentifier("DtmfLockFlag"),
            new ParameterIdentifier("DtmfLockMapping"),
            new ParameterIdentifier("DtmfMemDecrMapping"),
            new ParameterIdentifier("DtmfMemIncrMapping"),
            new ParameterIdentifier("DtmfMuteMapping"),
            new ParameterIdentifier("DTMFRemoteControlEnableFlag"),
            new ParameterIdentifier("DtmfTTDecrMapping"),
            new ParameterIdentifier("DtmfTTIncrMapping"),
            new ParameterIdentifier("DtmfVolDecrMapping"),
            new ParameterIdentifier("DtmfVolIncrMapping"),
            new ParameterIdentifier("DtmfWirelessToggleKeyIndex"),
            new ParameterIdentifier("E2E_AD_Enable", 5),
            new ParameterIdentifier("E2E_AD_Enable", 1),
            new ParameterIdentifier("E2E_AD_Enable", 3),
            new ParameterIdentifier("E2E_AD_Enable", 0),
            new ParameterIdentifier("E2E_AD_Enable", 2),
            new ParameterIdentifier("E2E_AD_Enable", 4),
            new ParameterIdentifier("E2E_AEC_MusicAdaptEnable", 2),
            new ParameterIdentifier("E2E_AEC_MusicAdaptEnable", 4),
            new ParameterIdentifier("E2E_AEC_MusicAdaptEnable", 1),
            new ParameterIdentifier("E2E_AEC_MusicAdaptEnable", 3),
            new ParameterIdentifier("E2E_AEC_MusicAdaptEnable", 5),
            new ParameterIdentifier("E2E_AEC_MusicAdaptEnable", 0),
            new ParameterIdentifier("E2E_DD_ODD_FrontRearThreshold"),
            new ParameterIdentifier("E2E_EDA_AttenuationThreshold"),
            new ParameterIdentifier("E2E_EDA_MachNoiseAdaptEnable", 2),
            new ParameterIdentifier("E2E_EDA_MachNoiseAdaptEnable", 5),
            new ParameterIdentifier("E2E_EDA_MachNoiseAdaptEnable", 4),
            new ParameterIdentifier("E2E_EDA_MachNoiseAdaptEnable", 1),
            new ParameterIdentifier("E2E_EDA_MachNoiseAdaptEnable", 3),
            new ParameterIdentifier("E2E_EDA_MachNoiseAdaptEnable", 0),
            new ParameterIdentifier("E2E_EDA_WindNoiseAdaptEnable", 3),
            new ParameterIdentifier("E2E_EDA_WindNoiseAdaptEnable", 2),
            new ParameterIdentifier("E2E_EDA_WindNoiseAdaptEnable", 4),
            new ParameterIdentifier("E2E_EDA_WindNoiseAdaptEnable", 1),
            new ParameterIdentifier("E2E_EDA_WindNoiseAdaptEnable", 5),
            new ParameterIdentifier("E2E_EDA_WindNoiseAdaptEnable", 0),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfEeFail:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfEeFail:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfEeFail:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfEeFail:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfEeFail:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfEeFail:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfLock:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfLock:IndicatorEnable"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfLock:IndicatorTone"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfLock:PlayAsTone"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfLock:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfLock:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfLock:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfLock:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfLock:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfLock:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_DTMFTimeOut:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_DTMFTimeOut:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_DTMFTimeOut:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_DTMFTimeOut:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_DTMFTimeOut:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_DTMFTimeOut:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfUnlock:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfUnlock:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfUnlock:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfUnlock:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfUnlock:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfUnlock:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_DtmfUnlock:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_EnableNoiseControl:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_EnableNoiseControl:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_EnableNoiseControl:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_EnableNoiseControl:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_EnableNoiseControl:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_EnableNoiseControl:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_LowBatteryShutdown:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_LowBatteryShutdown:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_LowBatteryShutdown:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_LowBatteryShutdown:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_LowBatteryWarning:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_LowBatteryWarning:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_LowBatteryWarning:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_LowBatteryWarning:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo1:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo1:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo1:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo1:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo2:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo2:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo2:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo2:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo3:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo3:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo3:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo3:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo4:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo4:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo4:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo4:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo5:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo5:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo5:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo5:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo5:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo5:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo5:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo6:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo6:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo6:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo6:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo6:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo6:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo6:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_Mute:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_Mute:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_Mute:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_Mute:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_Mute:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_Mute:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_Mute:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_PostCue:CueLevel"),
            new ParameterIdentifier("EEPROM_Indicator_PostCue:IndicatorEnable"),
            new ParameterIdentifier("EEPROM_Indicator_PostCue:PlayAsTone"),
            new ParameterIdentifier("EEPROM_Indicator_PostCue:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_PostCue:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_PostCue:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_PostCue:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_PostCue:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_PostCue:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_PostCue:ToneCount"),
            new ParameterIdentifier("EEPROM_Indicator_PostCue:ToneIndex"),
            new ParameterIdentifier("EEPROM_Indicator_PostCue:ToneLevel"),
            new ParameterIdentifier("EEPROM_Indicator_PowerOn:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_PowerOn:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_PowerOn:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_PowerOn:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_PowerOn:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_PowerOn:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_PowerOn:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_PreCue:CueLevel"),
            new ParameterIdentifier("EEPROM_Indicator_PreCue:IndicatorEnable"),
            new ParameterIdentifier("EEPROM_Indicator_PreCue:PlayAsTone"),
            new ParameterIdentifier("EEPROM_Indicator_PreCue:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_PreCue:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_PreCue:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_PreCue:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_PreCue:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_PreCue:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_PreCue:ToneCount"),
            new ParameterIdentifier("EEPROM_Indicator_PreCue:ToneIndex"),
            new ParameterIdentifier("EEPROM_Indicator_PreCue:ToneLevel"),
            new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:IndicatorEnable"),
            new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:IndicatorTone"),
            new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:PlayAsTone"),
            new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_VCDefault:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_VCDefault:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_VCDefault:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_VCDefault:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_VCDefault:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_VCDefault:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_VCDefault:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_VCMax:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_VCMax:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_VCMax:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_VCMax:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_VCMax:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_VCMax:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_VCMax:SpeechLevel"),
            new ParameterIdentifier("EEPROM_Indicator_VCMin:CueLevelTone"),
            new ParameterIdentifier("EEPROM_Indicator_VCMin:PostCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_VCMin:PreCueEnable"),
            new ParameterIdentifier("EEPROM_Indicator_VCMin:RepeatCount"),
            new ParameterIdentifier("EEPROM_Indicator_VCMin:RepeatDelay"),
            new ParameterIdentifier("EEPROM_Indicator_VCMin:SpeechIndex"),
            new ParameterIdentifier("EEPROM_Indicator_VCMin:SpeechLevel"),
            new ParameterIdentifier("EngineeringIdentityMDADevelopmentVersion"),
            new ParameterIdentifier("EngineeringIdentityMDAReleaseVersion"),
            new ParameterIdentifier("EnvAdaptIntoWindClassCount"),
            new ParameterIdentifier("EnvAdaptMachineClassCount"),
            new ParameterIdentifier("EnvAdaptMachineClassCountInMusic"),
            new ParameterIdentifier("EnvAdaptMusicClassCount"),
            new ParameterIdentifier("EnvAdaptNoiseClassCount"),
            new ParameterIdentifier("EnvAdaptNoiseClassCountInMusic"),
            new ParameterIdentifier("EnvAdaptOutofWindClassCount"),
            new ParameterIdentifier("EnvAdaptQueitClassCount"),
            new ParameterIdentifier("EnvAdaptQueitClassCountInMusic"),
            new ParameterIdentifier("EnvAdaptSpeechClassCount"),
            new ParameterIdentifier("EnvAdaptSpeechClassCountInMusic"),
            new ParameterIdentifier("EnvAdaptSpeechNoiseClassCount"),
            new ParameterIdentifier("EnvAdaptSpeechNoiseClassCountInMusic"),
            new ParameterIdentifier("EnvDetDirWindNoiseHighThreshold", 4),
            new ParameterIdentifier("EnvDetDirWindNoiseHighThreshold", 0),
            new ParameterIdentifier("EnvDetDirWindNoiseHighThreshold", 2),
            new ParameterIdentifier("EnvDetDirWindNoiseHighThreshold", 1),
            new ParameterIdentifier("EnvDetDirWindNoiseHighThreshold", 5),
            new ParameterIdentifier("EnvDetDirWindNoiseHighThreshold", 3),
            new ParameterIdentifier("EnvDetDirWindNoiseLowThreshhold", 5),
            new ParameterIdentifier("EnvDetDirWindNoiseLowThreshhold", 0),
            new ParameterIdentifier("EnvDetDirWindNoiseLowThreshhold", 1),
            new ParameterIdentifier("EnvDetDirWindNoiseLowThreshhold", 4),
            new ParameterIdentifier("EnvDetDirWindNoiseLowThreshhold", 2),
            new ParameterIdentifier("EnvDetDirWindNoiseLowThreshhold", 3),
            new ParameterIdentifier("EnvDetectionEnabledFlag", 0),
            new ParameterIdentifier("EnvDetectionEnabledFlag", 3),
            new ParameterIdentifier("EnvDetectionEnabledFlag", 1),
            new ParameterIdentifier("EnvDetectionEnabledFlag", 5),
            new ParameterIdentifier("EnvDetectionEnabledFlag", 2),
            new ParameterIdentifier("EnvDetectionEnabledFlag", 4),
            new ParameterIdentifier("EnvDetNoisePriorProbability", 0),
            new ParameterIdentifier("EnvDetNoisePriorProbability", 2),
            new ParameterIdentifier("EnvDetNoisePriorProbability", 1),
            new ParameterIdentifier("EnvDetNoisePriorProbability", 4),
            new ParameterIdentifier("EnvDetNoisePriorProbability", 3),
            new ParameterIdentifier("EnvDetNoisePriorProbability", 5),
            new ParameterIdentifier("EnvDetOverallPowerTC"),
            new ParameterIdentifier("EnvDetOverallPowerTCCap"),
            new ParameterIdentifier("EnvDetPriorProbabilitySelection", 2),
            new ParameterIdentifier("EnvDetPriorProbabilitySelection", 4),
            new ParameterIdentifier("EnvDetPriorProbabilitySelection", 0),
            new ParameterIdentifier("EnvDetPriorProbabilitySelection", 5),
            new ParameterIdentifier("EnvDetPriorProbabilitySelection", 1),
            new ParameterIdentifier("EnvDetPriorProbabilitySelection", 3),
            new ParameterIdentifier("EnvDetProbFrames"),
            new ParameterIdentifier("FBCInFieldBulkDelayComplete"),
            new ParameterIdentifier("FBCInitSecondAttempt"),
            new ParameterIdentifier("TalnoMexStimulusDurationInBlock"),
            new ParameterIdentifier("TALNOMEXStimulusScalar"),
            new ParameterIdentifier("FBCMSGDirOff"),
            new ParameterIdentifier("FBCMSGDirOn"),
            new ParameterIdentifier("FBCMSGOmniOff"),
            new ParameterIdentifier("FBCMSGOmniOn"),
            new ParameterIdentifier("FBCNLMSAdaptation1000HzAECMusic"),
            new ParameterIdentifier("FBCNLMSAdaptation1500HzAECMusic"),
            new ParameterIdentifier("FBCNLMSAdaptation2000HzAECMusic"),
            new ParameterIdentifier("FBCNLMSAdaptation2500HzAECMusic"),
            new ParameterIdentifier("FBCNLMSAdaptation3000HzAECMusic"),
            new ParameterIdentifier("FBCNLMSAdaptationAbove3250HzAECMusic"),
            new ParameterIdentifier("FBCOPMAdaptationRateAECMusic"),
            new ParameterIdentifier("FBCOPMARModeAdjustThresh", 3),
            new ParameterIdentifier("FBCOPMARModeAdjustThresh", 2),
            new ParameterIdentifier("FBCOPMARModeAdjustThresh", 5),
            new ParameterIdentifier("FBCOPMARModeAdjustThresh", 0),
            new ParameterIdentifier("FBCOPMARModeAdjustThresh", 1),
            new ParameterIdentifier("FBCOPMARModeAdjustThresh", 4),
            new ParameterIdentifier("FBCOPMARModeFineTune", 1),
            new ParameterIdentifier("FBCOPMARModeFineTune", 4),
            new ParameterIdentifier("FBCOPMARModeFineTune", 3),
            new ParameterIdentifier("FBCOPMARModeFineTune", 5),
            new ParameterIdentifier("FBCOPMARModeFineTune", 2),
            new ParameterIdentifier("FBCOPMARModeFineTune", 0),
            new ParameterIdentifier("FBCOPMARQuietThresh", 0),
            new ParameterIdentifier("FBCOPMARQuietThresh", 3),
            new ParameterIdentifier("FBCOPMARQuietThresh", 5),
            new ParameterIdentifier("FBCOPMARQuietThresh", 2),
            new ParameterIdentifier("FBCOPMARQuietThresh", 4),
            new ParameterIdentifier("FBCOPMARQuietThresh", 1),
            new ParameterIdentifier("FBCOPMArtifactReduction"),
            new ParameterIdentifier("FBCOPMArtifactReduction", 0),
            new ParameterIdentifier("FBCOPMArtifactReduction", 1),
            new ParameterIdentifier("FBCOPMArtifactReduction", 2),
            new ParameterIdentifier("FBCOPMArtifactReduction", 3),
            new ParameterIdentifier("FBCOPMArtifactReduction", 4),
            new ParameterIdentifier("FBCOPMArtifactReduction", 5),
            new ParameterIdentifier("FBCOutputPhaseModEnable"),
            new ParameterIdentifier("FBCUserGainTestModeEnable"),
            new ParameterIdentifier("FeedbackCancellerAutoDelayEnable"),
            new ParameterIdentifier("FittingMDADevelopmentVersion"),
            new ParameterIdentifier("FittingMDAReleaseVersion"),
            new ParameterIdentifier("FitType"),
            new ParameterIdentifier("FTLevelThreshold", 1),
            new ParameterIdentifier("FTLevelThreshold", 4),
            new ParameterIdentifier("FTLevelThreshold", 3),
            new ParameterIdentifier("FTLevelThreshold", 5),
            new ParameterIdentifier("FTLevelThreshold", 0),
            new ParameterIdentifier("FTLevelThreshold", 2),
            new ParameterIdentifier("HA_ID"),
            new ParameterIdentifier("Hearing_Aid_Side"),
            new ParameterIdentifier("Indicator_Global"),
            new ParameterIdentifier("Indicator_MemChange"),
            new ParameterIdentifier("Indicator_StopAudioStream"),
            new ParameterIdentifier("Indicator_StopNoiseControl"),
            new ParameterIdentifier("Indicator_UnMute"),
            new ParameterIdentifier("IndicatorAddress"),
            new ParameterIdentifier("Memory_Name", 4),
            new ParameterIdentifier("Memory_Name", 5),
            new ParameterIdentifier("MemoryEnable", 4),
            new ParameterIdentifier("MemoryEnable", 5),
            new ParameterIdentifier("MemoryInWirelessBitmaskEnable", 5),
            new ParameterIdentifier("MemoryInWirelessBitmaskEnable", 3),
            new ParameterIdentifier("MemoryInWirelessBitmaskEnable", 4),
            new ParameterIdentifier("MNR_AHL_MaxAttnAboveTk", 0),
            new ParameterIdentifier("MNR_AHL_MaxAttnAboveTk", 3),
            new ParameterIdentifier("MNR_AHL_MaxAttnAboveTk", 4),
            new ParameterIdentifier("MNR_AHL_MaxAttnAboveTk", 2),
            new ParameterIdentifier("MNR_AHL_MaxAttnAboveTk", 5),
            new ParameterIdentifier("MNR_AHL_MaxAttnAboveTk", 1),
            new ParameterIdentifier("MNR_AHL_MaxAttnBelowTk", 2),
            new ParameterIdentifier("MNR_AHL_MaxAttnBelowTk", 1),
            new ParameterIdentifier("MNR_AHL_MaxAttnBelowTk", 3),
            new ParameterIdentifier("MNR_AHL_MaxAttnBelowTk", 4),
            new ParameterIdentifier("MNR_AHL_MaxAttnBelowTk", 0),
            new ParameterIdentifier("MNR_AHL_MaxAttnBelowTk", 5),
            new ParameterIdentifier("MNR_AHL_SlopeAboveTk", 5),
            new ParameterIdentifier("MNR_AHL_SlopeAboveTk", 1),
            new ParameterIdentifier("MNR_AHL_SlopeAboveTk", 4),
            new ParameterIdentifier("MNR_AHL_SlopeAboveTk", 3),
            new ParameterIdentifier("MNR_AHL_SlopeAboveTk", 0),
            new ParameterIdentifier("MNR_AHL_SlopeAboveTk", 2),
            new ParameterIdentifier("MNR_AHL_SlopeBelowTk", 3),
            new ParameterIdentifier("MNR_AHL_SlopeBelowTk", 2),
            new ParameterIdentifier("MNR_AHL_SlopeBelowTk", 5),
            new ParameterIdentifier("MNR_AHL_SlopeBelowTk", 1),
            new ParameterIdentifier("MNR_AHL_SlopeBelowTk", 0),
            new ParameterIdentifier("MNR_AHL_SlopeBelowTk", 4),
            new ParameterIdentifier("MNR_GainRuleMaxAttendB", 0),
            new ParameterIdentifier("MNR_GainRuleMaxAttendB", 2),
            new ParameterIdentifier("MNR_GainRuleMaxAttendB", 3),
            new ParameterIdentifier("MNR_GainRuleMaxAttendB", 1),
            new ParameterIdentifier("MNR_GainRuleMaxAttendB", 5),
            new ParameterIdentifier("MNR_GainRuleMaxAttendB", 4),
            new ParameterIdentifier("MNR_GainTaylorSlope", 4),
            new ParameterIdentifier("MNR_GainTaylorSlope", 2),
            new ParameterIdentifier("MNR_GainTaylorSlope", 0),
            new ParameterIdentifier("MNR_GainTaylorSlope", 1),
            new ParameterIdentifier("MNR_GainTaylorSlope", 5),
            new ParameterIdentifier("MNR_GainTaylorSlope", 3),
            new ParameterIdentifier("MNR_SNROffsetdB", 5),
            new ParameterIdentifier("MNR_SNROffsetdB", 2),
            new ParameterIdentifier("MNR_SNROffsetdB", 3),
            new ParameterIdentifier("MNR_SNROffsetdB", 4),
            new ParameterIdentifier("MNR_SNROffsetdB", 0),
            new ParameterIdentifier("MNR_SNROffsetdB", 1),
            new ParameterIdentifier("NC_BNR_AHL_MaxAttnAboveTk"),
            new ParameterIdentifier("NC_BNR_AHL_SlopeAboveTk"),
            new ParameterIdentifier("NC_BNR_GainRuleMaxAttendB"),
            new ParameterIdentifier("NC_BNR_GainTaylorSlope"),
            new ParameterIdentifier("NC_BNR_SNROffsetdB"),
            new ParameterIdentifier("NC_MNR_AHL_MaxAttnAboveTk"),
            new ParameterIdentifier("NC_MNR_AHL_SlopeAboveTk"),
            new ParameterIdentifier("NC_MNR_GainRuleMaxAttendB"),
            new ParameterIdentifier("NC_MNR_GainTaylorSlope"),
            new ParameterIdentifier("NC_MNR_SNROffsetdB"),
            new ParameterIdentifier("NR_AHL_TkBase"),
            new ParameterIdentifier("NR_AHL_TkOffset", 4),
            new ParameterIdentifier("NR_AHL_TkOffset", 2),
            new ParameterIdentifier("NR_AHL_TkOffset", 3),
            new ParameterIdentifier("NR_AHL_TkOffset", 5),
            new ParameterIdentifier("NR_AHL_TkOffset", 0),
            new ParameterIdentifier("NR_AHL_TkOffset", 1),
            new ParameterIdentifier("NR_AHL_TkSlope", 1),
            new ParameterIdentifier("NR_AHL_TkSlope", 0),
            new ParameterIdentifier("NR_AHL_TkSlope", 2),
            new ParameterIdentifier("NR_AHL_TkSlope", 4),
            new ParameterIdentifier("NR_AHL_TkSlope", 5),
            new ParameterIdentifier("NR_AHL_TkSlope", 3),
            new ParameterIdentifier("NR_LowLevelCutOffBand"),
            new ParameterIdentifier("NR_MaxAttenuation", 0),
            new ParameterIdentifier("NR_MaxAttenuation", 3),
            new ParameterIdentifier("NR_MaxAttenuation", 2),
            new ParameterIdentifier("NR_MaxAttenuation", 1),
            new ParameterIdentifier("NR_MaxAttenuation", 5),
            new ParameterIdentifier("NR_MaxAttenuation", 4),
            new ParameterIdentifier("NR_MinAttenuation", 1),
            new ParameterIdentifier("NR_MinAttenuation", 5),
            new ParameterIdentifier("NR_MinAttenuation", 4),
            new ParameterIdentifier("NR_MinAttenuation", 2),
            new ParameterIdentifier("NR_MinAttenuation", 0),
            new ParameterIdentifier("NR_MinAttenuation", 3),
            new ParameterIdentifier("NumberOfMECOChannels"),
            new ParameterIdentifier("NumberOfMemories"),
            new ParameterIdentifier("OCLLevelAttackTC"),
            new ParameterIdentifier("OCLLevelReleaseTC"),
            new ParameterIdentifier("ProductionGainAdjust"),
            new ParameterIdentifier("ProgramCategory", 1),
            new ParameterIdentifier("ProgramCategory", 0),
            new ParameterIdentifier("ProgramCategory", 4),
            new ParameterIdentifier("ProgramCategory", 3),
            new ParameterIdentifier("ProgramCategory", 5),
            new ParameterIdentifier("ProgramCategory", 2),
            new ParameterIdentifier("Side"),
            new ParameterIdentifier("SpeechMECGainCompressionAttackTC", 0),
            new ParameterIdentifier("SpeechMECGainCompressionAttackTC", 5),
            new ParameterIdentifier("SpeechMECGainCompressionAttackTC", 3),
            new ParameterIdentifier("SpeechMECGainCompressionAttackTC", 4),
            new ParameterIdentifier("SpeechMECGainCompressionAttackTC", 2),
            new ParameterIdentifier("SpeechMECGainCompressionAttackTC", 1),
            new ParameterIdentifier("SpeechMECGainCompressionReleaseTC", 2),
            new ParameterIdentifier("SpeechMECGainCompressionReleaseTC", 5),
            new ParameterIdentifier("SpeechMECGainCompressionReleaseTC", 0),
            new ParameterIdentifier("SpeechMECGainCompressionReleaseTC", 3),
            new ParameterIdentifier("SpeechMECGainCompressionReleaseTC", 4),
            new ParameterIdentifier("SpeechMECGainCompressionReleaseTC", 1),
            new ParameterIdentifier("SpeechMECGainExpansionTC", 2),
            new ParameterIdentifier("SpeechMECGainExpansionTC", 3),
            new ParameterIdentifier("SpeechMECGainExpansionTC", 5),
            new ParameterIdentifier("SpeechMECGainExpansionTC", 4),
            new ParameterIdentifier("SpeechMECGainExpansionTC", 1),
            new ParameterIdentifier("SpeechMECGainExpansionTC", 0),
            new ParameterIdentifier("StreamingAutoSwitchEnable"),
            new ParameterIdentifier("StreamingLEAVolumeControlMaxIndex"),
            new ParameterIdentifier("StrmE2EPhoneMicAttn", 0),
            new ParameterIdentifier("StrmE2EPhoneMicAttn", 1),
            new ParameterIdentifier("StrmE2EPhoneMicAttn", 2),
            new ParameterIdentifier("StrmE2EPhoneMicAttn", 3),
            new ParameterIdentifier("StrmE2EPhoneMicAttn", 4),
            new ParameterIdentifier("StrmE2EPhoneMicAttn", 5),
            new ParameterIdentifier("StrmTVVolumeControlPosition", 1),
            new ParameterIdentifier("StrmTVVolumeControlPosition", 2),
            new ParameterIdentifier("StrmTVVolumeControlPosition", 5),
            new ParameterIdentifier("StrmTVVolumeControlPosition", 4),
            new ParameterIdentifier("StrmTVVolumeControlPosition", 3),
            new ParameterIdentifier("StrmTVVolumeControlPosition", 0),
            new ParameterIdentifier("TCL_FENGEnable"),
            new ParameterIdentifier("TCL_GainLimit"),
            new ParameterIdentifier("TCL_MicAttenuationLevel", 0),
            new ParameterIdentifier("TCL_MicAttenuationLevel", 1),
            new ParameterIdentifier("TCL_MicAttenuationLevel", 2),
            new ParameterIdentifier("TCL_MicAttenuationLevel", 3),
            new ParameterIdentifier("TCL_MicAttenuationLevel", 4),
            new ParameterIdentifier("TCL_MicAttenuationLevel", 5),
            new ParameterIdentifier("TelecoilEnable", 2),
            new ParameterIdentifier("TelecoilEnable", 3),
            new ParameterIdentifier("TelecoilEnable", 4),
            new ParameterIdentifier("TelecoilEnable", 0),
            new ParameterIdentifier("TelecoilEnable", 1),
            new ParameterIdentifier("TelecoilEnable", 5),
            new ParameterIdentifier("TelecoilNoiseConcealment_Enable"),
            new ParameterIdentifier("TinnitusDefaultLevelIndex", 4),
            new ParameterIdentifier("TinnitusDefaultLevelIndex", 0),
            new ParameterIdentifier("TinnitusDefaultLevelIndex", 5),
            new ParameterIdentifier("TinnitusDefaultLevelIndex", 3),
            new ParameterIdentifier("TinnitusDefaultLevelIndex", 1),
            new ParameterIdentifier("TinnitusDefaultLevelIndex", 2),
            new ParameterIdentifier("TinnitusTherapyFluctuationCarrierLevel", 3),
            new ParameterIdentifier("TinnitusTherapyFluctuationCarrierLevel", 5),
            new ParameterIdentifier("TinnitusTherapyFluctuationCarrierLevel", 1),
            new ParameterIdentifier("TinnitusTherapyFluctuationCarrierLevel", 4),
            new ParameterIdentifier("TinnitusTherapyFluctuationCarrierLevel", 0),
            new ParameterIdentifier("TinnitusTherapyFluctuationCarrierLevel", 2),
            new ParameterIdentifier("TinnitusTherapyMinEnvelopeLevel", 4),
            new ParameterIdentifier("TinnitusTherapyMinEnvelopeLevel", 2),
            new ParameterIdentifier("TinnitusTherapyMinEnvelopeLevel", 3),
            new ParameterIdentifier("TinnitusTherapyMinEnvelopeLevel", 0),
            new ParameterIdentifier("TinnitusTherapyMinEnvelopeLevel", 5),
            new ParameterIdentifier("TinnitusTherapyMinEnvelopeLevel", 1),
            new ParameterIdentifier("ToneChannelIndex"),
            new ParameterIdentifier("ToneEnvelopeIndex"),
            new ParameterIdentifier("ToneFrequency"),
            new ParameterIdentifier("ToneLevelOffset"),
            new ParameterIdentifier("ToneStartTime"),
            new ParameterIdentifier("TVCCNMSNROffset"),
            new ParameterIdentifier("UI_AnalogRotarySwitch_FeatureIDRotate"),
            new ParameterIdentifier("UI_DigitalRotarySwitch1_FeatureIDRotate"),
            new ParameterIdentifier("UI_DigitalRotarySwitch2_FeatureIDRotate"),
            new ParameterIdentifier("UI_DRSEventDelay"),
            new ParameterIdentifier("UI_ExtendedPressThreshold"),
            new ParameterIdentifier("UI_GMR_FeatureIDExtendedGMR"),
            new ParameterIdentifier("UI_GMRDelayTimeout"),
            new ParameterIdentifier("UI_Pushbutton3_FeatureIDExtendedPress"),
            new ParameterIdentifier("UI_Pushbutton3_FeatureIDExtendedPressHold"),
            new ParameterIdentifier("UI_Pushbutton3_FeatureIDExtendedPressRelease"),
            new ParameterIdentifier("UI_Pushbutton3_FeatureIDShortPressRelease"),
            new ParameterIdentifier("UI_ShortPressThreshold"),
            new ParameterIdentifier("UI_Tap_FeatureIDDoubleTap"),
            new ParameterIdentifier("WidebandOCLPlusEnable"),
            new ParameterIdentifier("FBCMSGDirOn"),
            new ParameterIdentifier("FBCMSGDirOff"),
            new ParameterIdentifier("FBCMSGOmniOn"),
            new ParameterIdentifier("FBCMSGOmniOff"),
            new ParameterIdentifier("FBCMSGHFDirOn"),
            new ParameterIdentifier("FBCMSGHFDirOff"),
        };
    }
}
