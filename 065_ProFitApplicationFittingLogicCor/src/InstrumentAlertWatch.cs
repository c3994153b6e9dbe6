/*
 * Watches a left and right fitting instrument and turns their state into warnings for the user
 * interface. BindToInstrument hooks each instrument's change events, and every event raises
 * AlertChanged unless IgnoreAlertChanged is set. Listeners then call the Get methods, each of
 * which reads both instruments fresh and returns (side, text) pairs, with both ears merged into
 * one Binaural entry where the method does so. The instruments pair is the only state these
 * methods share: BindToInstrument replaces an entry per side, and Dispose detaches handlers from
 * whatever the pair holds at that time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services;
using PRINOZO.Fitting.Services.LEAudioDevice;
using PRINOZO.Fitting.Services.SelfCheck;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.TouchToneOnDemand;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.App.HearingAid;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System.Globalization;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;


namespace ProFit.Application.FittingLogicCore
{
    public class InstrumentAlertWatch : IDisposable
    {
        /// <summary>
        /// Carries no payload, so subscribers learn only that something may have changed and must
        /// call the Get methods again to find out what.
        /// </summary>
        public event EventHandler AlertChanged;
        /// <summary>
        /// Indexed by side; BindToInstrument swaps the entry for an instrument's side, and every
        /// query reads whichever instruments are stored at that moment.
        /// </summary>
        private readonly Pair<IFittingInstrument> _instruments;
        /// <summary>
        /// Only suppresses raising; switching it back to false does not raise anything, so a caller
        /// that wants a refresh must then call RecalculateAlerts itself.
        /// </summary>
        public bool IgnoreAlertChanged { get; set; }

        /// <summary>
        /// Only stores the pair; no event handlers are attached until BindToInstrument is called
        /// for an instrument.
        /// </summary>
        public InstrumentAlertWatch(IFittingInstrument leftInstrument, IFittingInstrument rightInstrument)
        {
            _instruments = new Pair<IFittingInstrument>(leftInstrument, rightInstrument);
        }

        public void BindToInstrument(IFittingInstrument instrument)
        {
            // A different instrument on the same side must first lose its handlers, otherwise the
            // replaced instrument would keep raising AlertChanged through this watcher.
            if (_instruments[instrument.Side] != instrument)
            {
                // Reads the old entry's TinnitusManager, so the stored instrument for this side
                // has to be non-null when it is replaced.
                UnsubscribeFromFittingInstrumentEvents(_instruments[instrument.Side]);
                _instruments[instrument.Side] = instrument;
            }

            instrument.LiveDisconnectedModeChanged += RecalculateAlertEvent;
            instrument.FittingDataChanged += RecalculateAlertEvent;
            // The play-pause manager is optional; tinnitus play-intent changes are watched only
            // when the instrument has one.
            if (instrument.TinnitusManager.TinnitusPlayPauseManager != null)
            {
                instrument.TinnitusManager.TinnitusPlayPauseManager.TinnitusPlayingIntentChanged += RecalculateAlertEvent;
            }

            // Raises at once so listeners refresh for the newly bound instrument without waiting
            // for its first change event.
            RecalculateAlerts();
        }

        /// <summary>
        /// Lazy iterator: nothing runs until the result is enumerated, and each enumeration reads
        /// the instruments again.
        /// </summary>
        public IEnumerable<Tuple<FittingSide, string>> GetPresetWarnings()
        {
            // First, handle the situation where different Base presets are selected in each instrument.
            IEnumerable<int> basePresets = _instruments.Left.VirtualHearingAid.GetBasePresetIndicesForAllInstruments(_instruments.Right.VirtualHearingAid);
            // Worked out once per enumeration rather than inside the per-preset predicate; each
            // side's flag is true when that aid can switch presets itself, through Bluetooth or LE
            // Audio accessories or a memory control.
            Pair<bool> canChangePresetSides = new Pair<bool>(CanChangePreset(_instruments.Left.VirtualHearingAid), CanChangePreset(_instruments.Right.VirtualHearingAid));
            foreach (int basePresetIndex in basePresets)
            {
                // Keeps only presets 1 to 3 that are visible, neither automatic nor disabled, on a
                // side that cannot change preset. Example: base indices {0, 2} with the left
                // unable to change preset give nothing for 0 (filtered out) and (Left, preset-two
                // text) for 2.
                FittingSide side = _instruments.GetTrueSide(
                    (ins, side) =>
                    ins.VirtualHearingAid != null &&
                    basePresetIndex > 0 &&
                    basePresetIndex < 4 &&
                    ins.VirtualHearingAid.ContainsVisiblePresetIndex(basePresetIndex) &&
                    !ins.VirtualHearingAid.GetPresetEnvironment(basePresetIndex).IsAutomaticEnvironment &&
                    !ins.VirtualHearingAid.GetPresetEnvironment(basePresetIndex).IsDisabledEnvironment &&
                    !canChangePresetSides[side]);
                // None means the predicate held on neither side, so this preset gets no warning.
                if (side != FittingSide.None)
                {
                    // The 1 to 3 range check above means GetPresetText never reaches its throwing
                    // default case from here.
                    yield return new Tuple<FittingSide, string>(side, GetPresetText(basePresetIndex));
                }
            }
        }

        /// <summary>
        /// A missing aid counts as unable to change preset. Streaming-accessory support alone is
        /// enough; otherwise a memory user control, an enabled touch-tone remote, or a memory
        /// function on the other side's ear-to-ear control is needed.
        /// </summary>
        private static bool CanChangePreset(IVirtualHearingAid vha)
        {
            if (vha == null) { return false; }
            if (vha.SupportsSlotBasedBluetoothStreamingAccessories() ||
                vha.SupportsLEAudioAccessories())
            {
                return true;
            }
            IUserControlsFeature userControls = vha.GetComponent<IUserControlsFeature>();
            return (userControls != null && userControls.IsUserControlTypeEnabled(UserControlFunctionType.Memory)) ||
                   userControls?.IsTouchToneRemoteControlEnabled?.Position == true ||
                   (userControls != null && userControls.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.Memory));
        }

        /// <summary>
        /// Maps preset indices 0 to 3 to translated names; any other index throws
        /// ArgumentException, so callers must keep to that range.
        /// </summary>
        private string GetPresetText(int presetIndex)
        {
            switch (presetIndex)
            {
                case 0:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FEATURE_MGR_PRESET_BASE);
                case 1:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.USB_CROS_PRESET_TAB_PRESET_ONE_NAME);
                case 2:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FEATURE_MAN_PRESET_TWO);
                case 3:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FEATURE_MGR_PRESET_THREE);
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Looks for presets on one instrument that announce a memory change with the same spoken
        /// phrase as another preset on that instrument.
        /// </summary>
        public IEnumerable<Tuple<FittingSide, string>> GetIndicatorWarnings()
        {
            // Preset index to the side or sides where that preset shares its phrase; filled across
            // both instruments so a preset hit on both ears becomes one entry.
            var indicatorPhrasesByPresetIndex = new Dictionary<int, FittingSide>();
            foreach (IFittingInstrument fittingInstrument in _instruments.Where(i => i.VirtualHearingAid != null))
            {
                // Exclude any side(s) that are still in the AdaptDLL test mode, because it is possible that 
                // the PresetFour indicator phrase on one side is deliberately set different from the opposite side.
                // This situation can occur in devices where I/O Set to both, and Indicator style to multiphrase for
                // preset 4 only. The adapt test mode will set preset 4 indicators the same for both sides so that
                // it won't crash when switching to preset 4 overnight, so we need to avoid that transient status
                // from showing this inconsistent indicators warning.
                if (!fittingInstrument.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>().IsAidInTestMode)
                {
                    IIndicatorsFeature indicators = fittingInstrument.VirtualHearingAid.GetComponent<IIndicatorsFeature>();
                    if (indicators != null)
                    {
                        // Phrase per preset index for this instrument only, restricted to enabled,
                        // non-telephone speech phrases on the memory-change indicator.
                        var victimsPerPreset = new Dictionary<int, IndicatorPhrase>();
                        foreach (IIndicatorsFeaturePreset preset in indicators.FeaturePresets)
                        {
                            if (preset.Indicators.TryGetValue(IndicatorEvent.MemoryChange, out IIndicator indicator) &&
                                indicator.IndicatorStyle.Position == IndicatorStyle.Speech &&
                                indicator.IndicatorPhrase != null &&
                                !indicator.IndicatorPhrase.Position.IsTelephone && indicator.IndicatorPhrase.Enabled)
                            {
                                victimsPerPreset[preset.PresetIndex] = indicator.IndicatorPhrase.Position;
                            }
                        }

                        // Groups presets by phrase and keeps groups with more than one member.
                        // Example: presets 0 and 2 both say phrase X and preset 1 says Y, so only
                        // 0 and 2 are yielded.
                        foreach (KeyValuePair<int, IndicatorPhrase> victim in victimsPerPreset.GroupBy(x => x.Value).Where(x => x.Skip(1).Any()).SelectMany(x => x))
                        {
                            // A preset already recorded from the other instrument gets this side
                            // added; otherwise it starts with this side alone.
                            indicatorPhrasesByPresetIndex[victim.Key] = indicatorPhrasesByPresetIndex.ContainsKey(victim.Key)
                                ? indicatorPhrasesByPresetIndex[victim.Key].AddSide(fittingInstrument.Side)
                                : fittingInstrument.Side.ToFittingSide();
                        }
                    }
                }
            }

            // Sorted by preset index so the warnings appear in preset order whatever order the
            // dictionary holds them in.
            foreach (KeyValuePair<int, FittingSide> presetIndexAndFittingSide in indicatorPhrasesByPresetIndex.OrderBy(x => x.Key))
            {
                // The stored index is zero-based and shown one-based, so key 2 is formatted as 3
                // in the translated template.
                string message = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MICROPHONE_IS_OFF_PRESET), (presetIndexAndFittingSide.Key + 1).ToString(CultureInfo.CurrentCulture));
                yield return new Tuple<FittingSide, string>(presetIndexAndFittingSide.Value, message);
            }
        }

        /// <summary>
        /// Single place where alerts are raised, used both by event handlers and by direct callers.
        /// </summary>
        public void RecalculateAlerts()
        {
            if (!IgnoreAlertChanged)
            {
                OnAlertChanged();
            }
        }

        /// <summary>
        /// Adapts the EventHandler signature of the instrument events to RecalculateAlerts.
        /// </summary>
        private void RecalculateAlertEvent(object sender, EventArgs e)
        {
            RecalculateAlerts();
        }

        private void OnAlertChanged()
        {
            // With no subscribers the null-conditional call does nothing.
            AlertChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Detaches only from the instruments currently in the pair; ones already replaced through
        /// BindToInstrument were detached at that time.
        /// </summary>
        public void Dispose()
        {
            foreach (IFittingInstrument fittingInstrument in _instruments)
            {
                UnsubscribeFromFittingInstrumentEvents(fittingInstrument);
            }
        }

        /// <summary>
        /// Mirrors the subscriptions made in BindToInstrument, including the null check on the
        /// optional play-pause manager.
        /// </summary>
        private void UnsubscribeFromFittingInstrumentEvents(IFittingInstrument fittingInstrument)
        {
            fittingInstrument.LiveDisconnectedModeChanged -= RecalculateAlertEvent;
            fittingInstrument.FittingDataChanged -= RecalculateAlertEvent;
            if (fittingInstrument.TinnitusManager.TinnitusPlayPauseManager != null)
            {
                fittingInstrument.TinnitusManager.TinnitusPlayPauseManager.TinnitusPlayingIntentChanged -= RecalculateAlertEvent;
            }
        }

        /// <summary>
        /// Every user-control function that operates tinnitus; used to ask whether any gesture can
        /// carry one and whether any is set ear to ear.
        /// </summary>
        private readonly IList<UserControlFunction> _tinnitusFunctions = new List<UserControlFunction>
        {
            UserControlFunction.Tinnitus,
            UserControlFunction.TinnitusUpDown,
            UserControlFunction.TinnitusDownUp,
            UserControlFunction.TinnitusSprinklerDecrease,
            UserControlFunction.TinnitusSprinklerIncrease,
            UserControlFunction.TinnitusLeftRaiseRightLower,
            UserControlFunction.TinnitusRightRaiseLeftLower
        };

        /// <summary>
        /// Uses the comm services of the first instrument in the pair to reach the remote-cloud
        /// setting, which returns the editable preset indices for the given aid. Callers invoke it
        /// inside Any, so it is evaluated again for each preset tested.
        /// </summary>
        private IEnumerable<int> GetVisiblePresetsAndCloudPresetIndicesIfAppropriate(IVirtualHearingAid virtualHearingAid)
        {
            return _instruments.FirstOrDefault().CommServices.GetInterface<IFittingServices>()
                .IsRemoteCloudProgrammingSupportedAndEnabled.GetAllEditablePresets(virtualHearingAid);
        }

        /// <summary>
        /// Lists the marketed product name of each live instrument whose device model reports
        /// firmware upgrade info.
        /// </summary>
        public List<Tuple<FittingSide, string>> GetFirmwareUpdateInfo()
        {
            List<Tuple<FittingSide, string>> info = new List<Tuple<FittingSide, string>>();
            Pair<string> productsWithUpdate = new Pair<string>();
            // Only live instruments whose device model carries upgrade info get a name; the other
            // entry of the pair keeps its default value.
            _instruments.Where(i => i.Source == FittingInstrumentSource.Live && i.CommServices.CommunicationsManager.GetDeviceModel(i.Side).FirmwareUpgradeInfo != null)
                .ForEach(i => { productsWithUpdate[i.Side] = i.MarketedHearingAidController.MarketedHearingAidConfigurationKey.GetMarketedConfiguration().GetMarketedProductName(i.VirtualHearingAid); });

            // The empty list is the result when neither side was given a name.
            if (productsWithUpdate.SupportedSide == FittingSide.None)
            {
                return info;
            }

            // Check if left and right product name is same.
            if (productsWithUpdate.Left == productsWithUpdate.Right)
            {
                // Equal names, for example both "X", give a single Binaural entry; a named side
                // against an unnamed one compares unequal and falls through to per-side entries.
                info.Add(new Tuple<FittingSide, string>(FittingSide.Binaural, productsWithUpdate.Left));
                return info;
            }

            // One entry per side in SupportedSide, each with that side's own product name.
            productsWithUpdate.SupportedSide.DoForApplicableSides(side => info.Add(new Tuple<FittingSide, string>(side, productsWithUpdate[side])));
            return info;
        }

        /// <summary>
        /// Warns for each side where a tinnitus user control is in effect but no visible, editable
        /// preset has a stimulus enabled, so the control has nothing to operate.
        /// </summary>
        public List<Tuple<FittingSide, string>> GetTinnitusStimulusInfo()
        {
            var info = new List<Tuple<FittingSide, string>>();
            foreach (Side side in FittingSide.Binaural.GetSingleDormerex2SideIterator())
            {
                IFittingInstrument fittingInstrument = _instruments[side];
                IVirtualHearingAid virtualHearingAid = fittingInstrument.VirtualHearingAid;
                // CROS transmitters are skipped; they get no tinnitus warning here.
                if (virtualHearingAid != null &&
                    fittingInstrument.CrosDeviceType != CrosDeviceType.Transmitter)
                {
                    ITinnitusFeature tinnitus = fittingInstrument.VirtualHearingAid?.GetComponent<ITinnitusFeature>();
                    // The control has to be assignable on this aid before its on state is checked
                    // at all.
                    if (tinnitus != null && GetTinnitusUserControlIsSupported(fittingInstrument))
                    {
                        // Is this instrument's Tinnitus UserControl ON?
                        bool tinnitusUserControlIsOn = GetTinnitusUserControlIsOn(fittingInstrument);
                        
                        // If not, is the other instrument's Tinnitus UserControl ON AND does it do E2E?
                        if (!tinnitusUserControlIsOn)
                        {
                            // The other ear counts only when it supports and enables a tinnitus
                            // control and at least one tinnitus function on it is set ear to ear.
                            IFittingInstrument otherFittingInstrument = _instruments[side.OtherSide()];
                            if (otherFittingInstrument.VirtualHearingAid?.GetComponent<ITinnitusFeature>() != null &&
                                GetTinnitusUserControlIsSupported(otherFittingInstrument) &&
                                GetTinnitusUserControlIsOn(otherFittingInstrument))
                            {
                                // Result of the ear-to-ear check replaces the local result, so an
                                // other-side control that is on but not ear to ear leaves this
                                // side off.
                                tinnitusUserControlIsOn = GetTinnitusUserControlIsE2E(otherFittingInstrument);
                            }
                        }

                        if (tinnitusUserControlIsOn)
                        {
                            // Is at least one visible Tinnitus preset stimulus not OFF?
                            bool tinnitusPresetUsed = tinnitus.FeaturePresets
                                .Any(preset => GetVisiblePresetsAndCloudPresetIndicesIfAppropriate(fittingInstrument.VirtualHearingAid).Contains(preset.PresetIndex) &&
                                               preset.IsStimulusEnabled());
                            // Control in effect and no stimulus in any editable preset: this side
                            // is reported.
                            if (!tinnitusPresetUsed)
                            {
                                // Text is just the translated side name; the caller supplies the
                                // surrounding message.
                                string sideToDisplay = side == Side.Right ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RIGHT) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.LEFT);
                                info.Add(new Tuple<FittingSide, string>(side.ToFittingSide(), sideToDisplay));
                            }
                        }
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// Supported means some gesture's position map can hold at least one tinnitus function,
        /// whether or not it is currently enabled.
        /// </summary>
        private bool GetTinnitusUserControlIsSupported(IFittingInstrument fittingInstrument)
        {
            IUserControlsFeature userControls = fittingInstrument.VirtualHearingAid.GetComponent<IUserControlsFeature>();
            if (userControls == null)
            {
                return false;
            }
            return userControls.Gestures.Values.Any(x => _tinnitusFunctions.Any(f => x.PositionMap.ContainsPosition(f)));
        }

        /// <summary>
        /// On means the tinnitus user-control type is enabled; a missing user-controls feature
        /// counts as off.
        /// </summary>
        private static bool GetTinnitusUserControlIsOn(IFittingInstrument fittingInstrument)
        {
            IUserControlsFeature userControls =
                fittingInstrument.VirtualHearingAid.GetComponent<IUserControlsFeature>();
            if (userControls == null)
            {
                return false;
            }
            
            return userControls.IsUserControlTypeEnabled(UserControlFunctionType.Tinnitus);
        }

        /// <summary>
        /// True when at least one tinnitus function is set ear to ear on this aid.
        /// </summary>
        private bool GetTinnitusUserControlIsE2E(IFittingInstrument fittingInstrument)
        {
            IUserControlsFeature userControls =
                fittingInstrument.VirtualHearingAid.GetComponent<IUserControlsFeature>();
            return userControls != null && _tinnitusFunctions.Any(f => userControls.IsUserControlEarToEarSet(f));
        }

        /// <summary>
        /// A missing user-controls feature counts as balance control off.
        /// </summary>
        private static bool GetBalanceUserControlIsOn(IFittingInstrument fittingInstrument)
        {
            IUserControlsFeature userControls =
                fittingInstrument.VirtualHearingAid.GetComponent<IUserControlsFeature>();
            if (userControls == null)
            {
                return false;
            }

            return userControls.IsUserControlTypeEnabled(UserControlFunctionType.Balance);
        }

        /// <summary>
        /// The reverse check of GetTinnitusStimulusInfo: warns for each side where a visible preset
        /// plays a stimulus but nothing lets the wearer operate it.
        /// </summary>
        public List<Tuple<FittingSide, string>> GetTinnitusUserControlInfo()
        {
            var info = new List<Tuple<FittingSide, string>>();
            foreach (Side side in FittingSide.Binaural.GetSingleDormerex2SideIterator())
            {
                IFittingInstrument fittingInstrument = _instruments[side];
                IVirtualHearingAid virtualHearingAid = fittingInstrument.VirtualHearingAid;
                if (virtualHearingAid != null &&
                    fittingInstrument.CrosDeviceType != CrosDeviceType.Transmitter)
                {
                    ITinnitusFeature tinnitus = virtualHearingAid.GetComponent<ITinnitusFeature>();
                    if (tinnitus != null)
                    {
                        // Is at least one visible Tinnitus preset stimulus not OFF?
                        IUserControlsFeature userControls = virtualHearingAid.GetComponent<IUserControlsFeature>();
                        // Sides with no assignable tinnitus control and no TTL-input touch-tone
                        // remote type are skipped; a missing user-controls feature also leads here
                        // because the remote type then reads as null.
                        if (!GetTinnitusUserControlIsSupported(fittingInstrument) &&
                            userControls?.SupportedT2RemoteType != T2RemoteControlType.TTLInput)
                        {
                            continue;
                        }
                        bool tinnitusPresetUsed = tinnitus.FeaturePresets
                            .Any(preset => GetVisiblePresetsAndCloudPresetIndicesIfAppropriate(fittingInstrument.VirtualHearingAid).Contains(preset.PresetIndex) &&
                                           preset.IsStimulusEnabled());
                        // From here the side is cleared if the control is on locally, on the other
                        // ear with an ear-to-ear function, through an enabled TTL-input touch-tone
                        // remote, or if the aid is Bluetooth-to-mobile with a single button and no
                        // physical volume control.
                        if (tinnitusPresetUsed)
                        {
                            // Is this Tinnitus UserControl ON?
                            bool tinnitusUserControlIsOn = GetTinnitusUserControlIsOn(fittingInstrument);

                            // If not, is the other instrument's Tinnitus UserControl ON AND does it do E2E?
                            if (!tinnitusUserControlIsOn)
                            {
                                IFittingInstrument otherFittingInstrument = _instruments[side.OtherSide()];
                                if (otherFittingInstrument.VirtualHearingAid?.GetComponent<ITinnitusFeature>() != null &&
                                    GetTinnitusUserControlIsSupported(otherFittingInstrument) &&
                                    GetTinnitusUserControlIsOn(otherFittingInstrument))
                                {
                                    tinnitusUserControlIsOn = GetTinnitusUserControlIsE2E(otherFittingInstrument);
                                }
                            }

                            // If not, is the UserControl set to Touchtone and the remote is activated?
                            if (!tinnitusUserControlIsOn && userControls?.IsTouchToneRemoteControlEnabled?.Position == true && userControls?.SupportedT2RemoteType == T2RemoteControlType.TTLInput)
                            {
                                // A touch-tone remote counts only when it is enabled and the
                                // supported remote type is TTL input.
                                tinnitusUserControlIsOn = true;
                            }

                            // If not, is the UserControl set to bluetooth to mobile and the switch type is single button?
                            var isBluetoothToMobileDeviceWithSingleButton =
                                virtualHearingAid.IsBluetoothToMobileDevice() &&
                                virtualHearingAid.HearingAidConfiguration.CircuitConfiguration.SwitchType ==
                                SwitchType.SingleButton &&
                                virtualHearingAid.HearingAidConfiguration.CircuitConfiguration
                                    .PhysicalVolumeControlType == PhysicalVolumeControlType.None;

                            // If none of the above, display the warning
                            if (!tinnitusUserControlIsOn && !isBluetoothToMobileDeviceWithSingleButton)
                            {
                                // Text is just the translated side name, as in
                                // GetTinnitusStimulusInfo.
                                string sideToDisplay = side == Side.Right ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RIGHT) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.LEFT);
                                info.Add(new Tuple<FittingSide, string>(side.ToFittingSide(), sideToDisplay));
                            }
                        }
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// Warns for BiCROS instruments whose balance user control is on while no standard preset
        /// is in BiCROS mode, so the balance control has no effect.
        /// </summary>
        public List<Tuple<FittingSide, string>> GetBalanceControlInfo()
        {
            var info = new List<Tuple<FittingSide, string>>();
            // Iterates FittingSide values and indexes the pair with them, unlike the tinnitus
            // methods that use Side.
            foreach (FittingSide side in FittingSide.Binaural.GetSingleSideIterator())
            {
                IFittingInstrument fittingInstrument = _instruments[side];
                IVirtualHearingAid virtualHearingAid = fittingInstrument.VirtualHearingAid;
                if (virtualHearingAid != null &&
                    fittingInstrument.CrosDeviceType == CrosDeviceType.Bicros)
                {
                    ICrosFeature cros = fittingInstrument.VirtualHearingAid?.GetComponent<ICrosFeature>();
                    if (cros != null &&
                        GetBalanceUserControlIsOn(fittingInstrument))
                    {
                        // Is at least one visible Cros preset set to bicros
                        bool crosIsOn = false;
                        foreach (var preset in cros.FeaturePresets)
                        {
                            // Custom presets are ignored; one standard preset in BiCROS mode is
                            // enough to stop the search.
                            if (!fittingInstrument.VirtualHearingAid.IsCustomPreset(preset.PresetIndex) &&
                                preset.CrosBiCrosMode.Position == CrosBiCrosMode.BiCros)
                            {
                                crosIsOn = true;
                                break;
                            }
                        }

                        if (!crosIsOn)
                        {
                            // The displayed side comes from the instrument itself rather than from
                            // the loop variable.
                            Side currentSide = fittingInstrument.Side;
                            string sideToDisplay = currentSide == Side.Right ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RIGHT) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.LEFT);
                            info.Add(new Tuple<FittingSide, string>(currentSide.ToFittingSide(), sideToDisplay));
                        }
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// Passes the right aid first and the left second, matching the parameter order of the
        /// static overload.
        /// </summary>
        public List<Tuple<FittingSide, string>> GetMicrophoneOffT2Info(out bool t2RemoteControlTinnitusMicOff, out bool t2RemoteControlCoilMicOff, out T2RemoteControlType t2RemoteControlType)
        {
            return GetMicrophoneOffT2Info(_instruments.Right.VirtualHearingAid, _instruments.Left.VirtualHearingAid, out t2RemoteControlTinnitusMicOff, out t2RemoteControlCoilMicOff, out t2RemoteControlType);
        }

        /// <summary>
        /// Lists, per visible preset, the ears whose microphone is off in a tinnitus preset or an
        /// ear-to-ear coil memory. The out flags report whether any such case involves an aid with
        /// the touch-tone remote enabled, and the include flags let callers drop tinnitus, coil or
        /// remote checks.
        /// </summary>
        public static List<Tuple<FittingSide, string>> GetMicrophoneOffT2Info(IVirtualHearingAid rightInstrument, IVirtualHearingAid leftInstrument, out bool t2RemoteControlTinnitusMicOff, out bool t2RemoteControlCoilMicOff, out T2RemoteControlType t2RemoteControlType, bool includeT2RemoteControl = true, bool includeTinnitus = true, bool includeCoil = true)
        {
            // Both flags start false and stay false when the method returns early.
            t2RemoteControlTinnitusMicOff = false;
            t2RemoteControlCoilMicOff = false;

            // Remote type is taken from the right aid, else the left, else the enum default when
            // neither has user controls.
            t2RemoteControlType = rightInstrument?.GetComponent<IUserControlsFeature>()?.SupportedT2RemoteType
                ?? leftInstrument?.GetComponent<IUserControlsFeature>()?.SupportedT2RemoteType
                ?? default(T2RemoteControlType);

            List<Tuple<FittingSide, string>> info = new List<Tuple<FittingSide, string>>();

            bool rightHasTinnitus = rightInstrument?.IsComponentSupported(typeof(ITinnitusFeature), includeHidden: false) == true
                && includeTinnitus;
            bool leftHasTinnitus = leftInstrument?.IsComponentSupported(typeof(ITinnitusFeature), includeHidden: false) == true
                && includeTinnitus;

            // With includeT2RemoteControl false neither side has a remote, which also makes both
            // HasCoil values false and returns an empty list.
            bool rightHasT2Remote = IsT2RemoteControlEnabled(rightInstrument) && includeT2RemoteControl;
            bool leftHasT2Remote = IsT2RemoteControlEnabled(leftInstrument) && includeT2RemoteControl;

            // A side can give warnings only if its touch-tone remote is enabled and it either has
            // tinnitus or coil checks are included. Example: defaults, remote on right only, so
            // rightHasCoil is true and leftHasCoil false.
            bool rightHasCoil = (rightHasTinnitus || includeCoil) &&
                                rightHasT2Remote;

            bool leftHasCoil = (leftHasTinnitus || includeCoil) &&
                               leftHasT2Remote;

            IEnumerable<int> visiblePresetIndices;
            // Both sides eligible scans the combined visible presets of both aids; one eligible
            // side scans only its own presets.
            if (rightHasCoil && leftHasCoil)
            {
                visiblePresetIndices = rightInstrument.GetVisiblePresetIndicesForAllInstruments(leftInstrument);
            }
            else if (rightHasCoil)
            {
                visiblePresetIndices = rightInstrument.GetVisiblePresetIndicesForInstrument();
            }
            else if (leftHasCoil)
            {
                visiblePresetIndices = leftInstrument.GetVisiblePresetIndicesForInstrument();
            }
            else
            {
                // No eligible side: empty list with both flags false.
                return info;
            }

            foreach (int visiblePresetIndex in visiblePresetIndices)
            {
                // Determine Tinnitus A or B or Tinnitus A+B mic off
                bool tinnitusPresetRightMicOff = rightHasTinnitus && IsTinnitusStimulusEnabledAndMicOff(rightInstrument, visiblePresetIndex);
                // Tinnitus mic-off needs an enabled stimulus in that preset; a muted preset
                // without a stimulus does not count.
                bool tinnitusPresetLeftMicOff = leftHasTinnitus && IsTinnitusStimulusEnabledAndMicOff(leftInstrument, visiblePresetIndex);

                // Get ear to ear Coil mic states
                bool coilMemoryRightMicOff = includeCoil && IsCoilMemoryAndMicOff(rightInstrument, leftInstrument, visiblePresetIndex);
                // Each call passes the opposite aid second, because coil mic-off depends on the
                // other ear's setting and environment.
                bool coilMemoryLeftMicOff = includeCoil && IsCoilMemoryAndMicOff(leftInstrument, rightInstrument, visiblePresetIndex);

                // Latches: once a preset sets the flag, later presets cannot clear it.
                if (!t2RemoteControlTinnitusMicOff)
                {
                    t2RemoteControlTinnitusMicOff = rightHasTinnitus && rightHasT2Remote && tinnitusPresetRightMicOff ||
                        leftHasTinnitus && leftHasT2Remote && tinnitusPresetLeftMicOff;
                }

                if (!t2RemoteControlCoilMicOff)
                {
                    t2RemoteControlCoilMicOff = includeCoil && rightHasT2Remote && coilMemoryRightMicOff ||
                        includeCoil && leftHasT2Remote && coilMemoryLeftMicOff;
                }

                // Side flags are ANDed with HasCoil, so an ear without an enabled remote never
                // gets a warning even if its mic-off checks are true.
                bool showPresetRightWarning = rightHasCoil && (tinnitusPresetRightMicOff || coilMemoryRightMicOff);
                bool showPresetLeftWarning = leftHasCoil && (tinnitusPresetLeftMicOff || coilMemoryLeftMicOff);

                if (showPresetRightWarning || showPresetLeftWarning)
                {
                    // Both ears muted on the same preset are merged into one entry for
                    // FittingSide.Binaural rather than two separate entries.
                    FittingSide side = showPresetRightWarning && showPresetLeftWarning ? FittingSide.Binaural : showPresetRightWarning ? FittingSide.Right : FittingSide.Left;
                    // Preset index is shown one-based: index 0 is formatted as 1.
                    info.Add(new Tuple<FittingSide, string>(side, string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MICROPHONE_IS_OFF_PRESET), visiblePresetIndex + 1)));
                }
            }

            return info;
        }

        public static bool IsT2OnDemandEnabled(IVirtualHearingAid vha)
        {
            // Any missing link in the chain, including a null aid, gives false.
            return vha?.GetComponent<ITouchToneOnDemandFeature>()?.IsTouchToneOnDemandEnabled?.Position == true;
        }

        public static bool IsT2RemoteControlEnabled(IVirtualHearingAid vha)
        {
            return vha?.GetComponent<IUserControlsFeature>()?.IsTouchToneRemoteControlEnabled?.Position == true;
        }

        /// <summary>
        /// Unlike the T2 listing, a muted tinnitus preset counts here whether or not its stimulus
        /// is enabled; returns true at the first visible preset with either kind of mic-off.
        /// </summary>
        public static bool GetMicrophoneMutedForAnyMemory(IVirtualHearingAid vha, IVirtualHearingAid oppositeVha)
        {
            if (vha == null)
            {
                return false;
            }

            ITinnitusFeature tinnitusFeature = vha.GetComponent<ITinnitusFeature>();
            foreach (int visiblePresetIndex in vha.GetVisiblePresetIndicesForInstrument())
            {
                // Indexes FeaturePresets directly by preset index; no tinnitus feature means this
                // part is false.
                bool tinnitusPresetMicOff = tinnitusFeature?.FeaturePresets[visiblePresetIndex].IsMicrophoneMuted.Position ?? false;
                // Determine T2 preset mic off
                bool coilMemoryMicOff = IsCoilMemoryAndMicOff(vha, oppositeVha, visiblePresetIndex);

                // If either are off
                if (tinnitusPresetMicOff || coilMemoryMicOff)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the preset's stimulus is enabled and its microphone is muted; a
        /// null aid gives false.
        /// </summary>
        private static bool IsTinnitusStimulusEnabledAndMicOff(IVirtualHearingAid vha, int presetIndex)
        {
            ITinnitusFeaturePreset tinnitusPreset = vha?.GetComponent<ITinnitusFeature>().FeaturePresets[presetIndex];
            if (tinnitusPreset != null &&
                tinnitusPreset.IsStimulusEnabled())
            {
                return tinnitusPreset?.IsMicrophoneMuted?.Position == true;
            }
            return false;
        }

        private static bool IsCoilMemoryAndMicOff(IVirtualHearingAid vha, IVirtualHearingAid oppositeVha, int presetIndex)
        {
            // A missing aid has no coil memory, so it never reports mic-off for itself.
            if (vha == null) { return false; }

            var vhaPresetEnvironment = vha.GetPresetEnvironment(presetIndex);
            // The ear-to-ear coil and phone-streaming attenuation of this aid for the preset; only
            // the MicrophoneOff level counts, and missing data counts as not off.
            var thisMicOff = vha.GetComponent<IAudioInputFeature>()?.FeaturePresets[presetIndex]?.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation?.Position ==
                             TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff;

            IAdjustment<TelecoilAndMicrophoneAttenuationLevel> oppVhaMic = oppositeVha?.GetComponent<IAudioInputFeature>()?.FeaturePresets[presetIndex]?.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation;
            // Missing opposite data is read as permissive in each check below: a missing
            // adjustment counts as mic off, and a missing environment satisfies every
            // opposite-environment condition.
            var oppVhaPresetEnvironment = oppositeVha.GetPresetEnvironment(presetIndex);

            // For E2E microphone setting, we care if the mic setting is OFF on the other instrument.  
            // If there is no other instrument, it is the same as OFF
            bool oppMicOff = oppVhaMic == null || oppVhaMic.Position == TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff;

            // Telecoil memory counts only while the other ear is not in a tinnitus environment.
            bool oppEnvNotTinnitus = oppVhaPresetEnvironment == null || oppVhaPresetEnvironment.EnvironmentType != EnvironmentType.Tinnitus;

            // Ignore other side for telecoil checks
            bool oppVhaEnvIsTelecoil = oppVhaPresetEnvironment == null || oppVhaPresetEnvironment.IsTelecoilEnvironment;

            // Ignore other side for T independent
            bool oppVhaEnvIsNotT = oppVhaPresetEnvironment == null || oppVhaPresetEnvironment == EnvironmentName.NormalOffsetMinus40db;

            // Streaming Acoustic memory
            bool receiveStreamingFromAcousticMicOff = thisMicOff &&
                                                      vhaPresetEnvironment == EnvironmentName.ReceiveStreamingFromAcoustic;

            // Streaming Non-Acoustic memory
            bool receiveStreamingFromNonAcousticMicOff = thisMicOff &&
                                                         vhaPresetEnvironment == EnvironmentName.ReceiveStreamingFromNonAcoustic &&
                                                         oppMicOff;

            // Telecoil T memory
            bool telecoilMemoryMicOff = thisMicOff &&
                                        vhaPresetEnvironment.IsTelecoilEnvironment &&
                                        oppEnvNotTinnitus &&
                                        oppMicOff;

            // Telecoil behind the ear memory
            bool telecoilMemoryBehindTheEarMicOff = thisMicOff &&
                                                    vhaPresetEnvironment.IsTelecoilEnvironment &&
                                                    oppVhaEnvIsNotT;

            // Normal memory
            bool normalMemoryMicOff = vhaPresetEnvironment == EnvironmentName.NormalOffsetMinus40db &&
                                      oppVhaEnvIsTelecoil &&
                                      oppMicOff;

            // Any of five cases is enough. Streaming from acoustic needs only this mic off;
            // streaming from non-acoustic and telecoil also need the other mic off; telecoil
            // behind the ear needs the other ear in NormalOffsetMinus40db; normal memory ignores
            // this mic and needs the other ear in telecoil with its mic off. Example: non-acoustic
            // streaming with this mic off is true only if the other adjustment is off or missing.
            return receiveStreamingFromAcousticMicOff ||
                   receiveStreamingFromNonAcousticMicOff ||
                   telecoilMemoryMicOff ||
                   telecoilMemoryBehindTheEarMicOff ||
                   normalMemoryMicOff;
        }

        /// <summary>
        /// Reports each ear where some visible preset has feedback in the max stable gain data, at
        /// most one entry per ear.
        /// </summary>
        public List<Tuple<FittingSide, string>> GetFeedbackPotentialInfo()
        {
            var info = new List<Tuple<FittingSide, string>>();
            
            // Only display feedback warning if both classifiers are inavtive (not reinitializing)
            if (_instruments.Both((i, s) => !i.FittingDataManager.FBCInitializationManager.TalnoMexInProgress))
            {
                // Runs only when the Both check above holds for the two instruments; otherwise the
                // list is empty.
                foreach (Side side in FittingSide.Binaural.GetSingleDormerex2SideIterator())
                {
                    IFittingInstrument fittingInstrument = _instruments[side];
                    IVirtualHearingAid virtualHearingAid = fittingInstrument.VirtualHearingAid;
                    if (virtualHearingAid != null)
                    {
                        MaxStableGainDataProvider maxStableGainDataProvider = fittingInstrument.MaxStableGainDataProvider;
                        // Without max stable gain spectra the side cannot be judged and gets no
                        // entry.
                        if (maxStableGainDataProvider.AreMaxStableGainSpectrumsAvailable)
                        {
                            foreach (int visiblePresetIndex in virtualHearingAid.GetVisiblePresetIndicesForInstrument())
                            {
                                if (maxStableGainDataProvider.DoesFeedbackExistForPreset(visiblePresetIndex))
                                {
                                    info.Add(new Tuple<FittingSide, string>(side.ToFittingSide(), side.ToFittingSide().GetCommonSideString(pluralOption: SideStringPluralOption.Binaural)));
                                    // First preset with feedback is enough; the break keeps one
                                    // entry for this side.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// Returns the single live side that allows reading by any Zenrovio Inspire when the two
        /// live sides disagree. Otherwise, including when either side is missing or not live, it
        /// returns None.
        /// </summary>
        public FittingSide GetDeviceReadRuleInequalityAlertSide()
        {
            // Both instruments must be live
            IVirtualHearingAid vhaLeft = _instruments[FittingSide.Left]?.VirtualHearingAid;
            IVirtualHearingAid vhaRight = _instruments[FittingSide.Right]?.VirtualHearingAid;
            // A missing aid or an instrument that is not live on either side gives None before any
            // setting is read.
            if (vhaLeft == null || vhaRight == null ||
                _instruments[FittingSide.Left].Source != FittingInstrumentSource.Live ||
                _instruments[FittingSide.Right].Source != FittingInstrumentSource.Live)
            {
                return FittingSide.None;
            }

            // Check to see if the instruments are different in whether they can be read by external inspire devices
            var leftCanBeReadByAnyInspire = vhaLeft.GetComponent<IFittingConfigurationFeature>().AllowedToBeReadByAnyZenrovioInspire;
            var rightCanBeReadByAnyInspire = vhaRight.GetComponent<IFittingConfigurationFeature>().AllowedToBeReadByAnyZenrovioInspire;
            // Example: left allowed and right not gives Left; equal values on both sides give
            // None.
            if (leftCanBeReadByAnyInspire != rightCanBeReadByAnyInspire) // XOR
            {
                // Return the side that can be read
                return leftCanBeReadByAnyInspire ? FittingSide.Left : FittingSide.Right;
            }
            
            return FittingSide.None;
        }

        /// <summary>
        /// Lazy iterator; each enumeration reads the instruments again.
        /// </summary>
        public IEnumerable<Tuple<FittingSide, string>> GetPowerOffWarningInfo()
        {
            foreach (IFittingInstrument instrument in _instruments)
            {
                IVirtualHearingAid vha = instrument.VirtualHearingAid;
                // Only rechargeable aids whose switch is not a single button are checked.
                if (vha != null && vha.HearingAidConfiguration.IsRechargeable &&
                   (vha.HearingAidConfiguration.CircuitConfiguration.SwitchType != SwitchType.SingleButton))
                {
                    // Both start false, so an aid with no user-controls feature is warned.
                    bool powerOffIsEnabled = false, panelPowerOffIsEnabled = false;
                    IUserControlsFeature userControls = instrument.VirtualHearingAid?.GetComponent<IUserControlsFeature>();
                    if (userControls != null)
                    {
                        powerOffIsEnabled = userControls.IsUserControlEnabled(UserControlFunction.PowerOff);
                        // The other-side ear-to-ear power-off adjustment is optional; when it is
                        // absent only the local power-off control can stop the warning.
                        if (userControls.OtherSideE2EFunctionEnableAdjustments.TryGetValue(UserControlOtherSideE2EFunction.PowerOff, out IAdjustment<bool> adjustment))
                        {
                            panelPowerOffIsEnabled = adjustment.Position;
                        }
                    }

                    // Warns when neither the local power-off control nor the ear-to-ear power-off
                    // adjustment is enabled.
                    if (!powerOffIsEnabled && !panelPowerOffIsEnabled)
                    {
                        yield return new Tuple<FittingSide, string>(instrument.Side.ToFittingSide(), instrument.Side.ToFittingSide().GetCommonSideString(pluralOption: SideStringPluralOption.Binaural));
                    }
                }
            }
        }

        public List<Tuple<FittingSide, string>> GetSelfCheckSafeModeWarningInfo()
        {
            // Any null along the controller chain excludes that instrument; each ear in microphone
            // safe mode gets its own entry, with no Binaural merge.
            List<Tuple<FittingSide, string>> sidesInSafeMode = _instruments.Where(x => x.MarketedHearingAidController?.HearingAidController?.GetComponent<ISelfCheckService>()?.IsMicrophoneInSafeMode == true)
                .Select(x => new Tuple<FittingSide, string>(x.Side.ToFittingSide(), x.Side.ToFittingSide().GetCommonSideString(pluralOption: SideStringPluralOption.Binaural))).ToList();
            return sidesInSafeMode;
        }

        /// <summary>
        /// Names the product on each live aid whose firmware is on the Mozart platform and older
        /// than the parsed version, that has LE Audio, reports upgrade info, and has a microphone
        /// pod or remote microphone bonded.
        /// </summary>
        public IEnumerable<Tuple<FittingSide, string>> GetAftonMicAccessoriesWarningInfo()
        {
            var instrumentsWithActualVirtualHearingAids = _instruments.Where(fi => fi.VirtualHearingAid != null);
            List<Tuple<FittingSide, string>> sidesWithWarnings = new List<Tuple<FittingSide, string>>();
            Pair<string> productsWithUpdate = new Pair<string>();

            foreach (var instrument in instrumentsWithActualVirtualHearingAids)
            {
                // Has firmware that does not support the icon
                bool hasFirmwareWithoutSupport = instrument.FirmwareVersion != null && instrument.FirmwareVersion.FirmwarePlatform == FirmwarePlatform.Mozart && instrument.FirmwareVersion.CompareTo(FirmwareVersion.Parse("10.0.1.0.0")) < 0;

                // Is configured for LE audio
                IAccessoriesLEAudioFeature leAudio = instrument.VirtualHearingAid?.GetComponent<IAccessoriesLEAudioFeature>();
                // The firmware check on the line above requires a known version; a null
                // FirmwareVersion never qualifies.
                if (hasFirmwareWithoutSupport && leAudio != null && instrument.Source == FittingInstrumentSource.Live && instrument.CommServices.CommunicationsManager.GetDeviceModel(instrument.Side).FirmwareUpgradeInfo != null)
                {
                    // Has a microphone pod or a remote mic bonded
                    var leAudioDeviceService = instrument.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();
                    // The null-conditional chain reads as not true when the service or bonded list
                    // is missing, so no name is recorded.
                    if (leAudioDeviceService?.BondedDevices?.Any(x =>
                            x.DeviceCategory == BondedDeviceCategory.MicrophonePod ||
                            x.DeviceCategory == BondedDeviceCategory.RemoteMicrophone) == true)
                    {
                        productsWithUpdate[instrument.Side] = instrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey.GetMarketedConfiguration().GetMarketedProductName(instrument.VirtualHearingAid);
                    }
                }
            }

            // Same merging as GetFirmwareUpdateInfo: empty list for no side, one Binaural entry
            // for equal names, else one entry per side.
            if (productsWithUpdate.SupportedSide == FittingSide.None)
            {
                return sidesWithWarnings;
            }

            // Check if left and right product name is same.
            if (productsWithUpdate.Left == productsWithUpdate.Right)
            {
                sidesWithWarnings.Add(new Tuple<FittingSide, string>(FittingSide.Binaural, productsWithUpdate.Left));
                return sidesWithWarnings;
            }

            productsWithUpdate.SupportedSide.DoForApplicableSides(side => sidesWithWarnings.Add(new Tuple<FittingSide, string>(side, productsWithUpdate[side])));
            return sidesWithWarnings;
        }
        
        /// <summary>
        /// Reports visible presets set to the tinnitus environment whose stimulus mode is Off.
        /// Returns null rather than an empty list when no instrument supports tinnitus, so callers
        /// must handle null.
        /// </summary>
        public IEnumerable<Tuple<FittingSide, string>> GetTinnitusEnvironmentWithTinnitusOff()
        {
            var instrumentsWithTinnitus = _instruments.Where(fi => fi.TinnitusManager.IsTinnitusSupported);
            if (!instrumentsWithTinnitus.Any())
            {
                return null;
            }

            var sideResults = new List<Tuple<FittingSide, string>>();
            // Per-side lists of zero-based preset indices with the issue, filled first so the ear
            // or ears for each index can be decided afterwards.
            var presetIndexesWithIssue = new Pair<List<int>>(new List<int>(), new List<int>());
            foreach (var instrument in instrumentsWithTinnitus)
            {
                var handleableIndexes = instrument.VirtualHearingAid.GetVisiblePresetIndicesForInstrument();
                // Presets must both be visible on this aid and use the tinnitus environment.
                var editableIndexes = instrument.VirtualHearingAid?.GetComponent<IEnvironmentsFeature>().FeaturePresets
                    .Where(p => handleableIndexes.Contains(p.PresetIndex)
                                && p.Environment.Position == EnvironmentName.Tinnitus)
                    .Select(p => p.PresetIndex);
                ITinnitusFeature tinnitusFeature = instrument.VirtualHearingAid?.GetComponent<ITinnitusFeature>();
                foreach (var idx in editableIndexes)
                {
                    // If the stimulus is off, add it here.  We will decide whether to show
                    // the warning next to none, one, or both ears later
                    if (tinnitusFeature.FeaturePresets[idx].TinnitusStimulusMode.Position ==
                        TinnitusStimulusMode.Off)
                    {
                        // Stimulus mode is read by indexing FeaturePresets directly with the
                        // preset index.
                        presetIndexesWithIssue[instrument.Side].Add(idx);
                    }
                }
            }

            // Union lists each index once, the left side's indices first. Example: left [1] and
            // right [1, 3] give index 1 for both sides and index 3 for the right.
            foreach (var index in presetIndexesWithIssue.Left.Union(presetIndexesWithIssue.Right))
            {
                // Formatted with the invariant culture, unlike the current-culture formatting used
                // elsewhere; index 1 is shown as 2.
                var warningText = string.Format(CultureInfo.InvariantCulture,
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MICROPHONE_IS_OFF_PRESET), index + 1);
                // Side is derived from which of the two lists contain the index.
                sideResults.Add(new Tuple<FittingSide, string>(
                    presetIndexesWithIssue.GetTrueSide((List<int> indexes) => indexes.Contains(index)),
                    warningText));
            }

            return sideResults;
        }

        /// <summary>
        /// Same shape as GetTinnitusEnvironmentWithTinnitusOff, but flags tinnitus-environment
        /// presets the play-pause manager still lists as not yet played; returns null when no
        /// instrument has a play-pause manager.
        /// </summary>
        public IEnumerable<Tuple<FittingSide, string>> GetTinnitusEnvironmentNotPlayed()
        {
            var instrumentsWithTinnitus = _instruments.Where(fi => fi.TinnitusManager.TinnitusPlayPauseManager != null);
            if (!instrumentsWithTinnitus.Any())
            {
                return null;
            }

            var sideResults = new List<Tuple<FittingSide, string>>();
            var presetIndexesWithIssue = new Pair<List<int>>(new List<int>(), new List<int>());
            foreach (var instrument in instrumentsWithTinnitus)
            {
                var handleableIndexes = instrument.VirtualHearingAid.GetVisiblePresetIndicesForInstrument();
                var editableIndexes = instrument.VirtualHearingAid?.GetComponent<IEnvironmentsFeature>().FeaturePresets
                    .Where(p => handleableIndexes.Contains(p.PresetIndex)
                                && p.Environment.Position == EnvironmentName.Tinnitus)
                    .Select(p => p.PresetIndex);
                // Kept current by the play-intent subscription in BindToInstrument, which raises
                // AlertChanged so listeners call this again.
                var indexesNeedingPlay = instrument.TinnitusManager.TinnitusPlayPauseManager.PresetsWithTinnitusEnvironmentNotYetPlayed;
                // Only presets that are both visible tinnitus-environment presets and waiting to
                // be played are recorded.
                var indexesWithIssue = editableIndexes.Intersect(indexesNeedingPlay);

                foreach (var idx in indexesWithIssue)
                {
                    presetIndexesWithIssue[instrument.Side].Add(idx);
                }
            }

            // Same side merging and one-based invariant formatting as the tinnitus-off method.
            foreach (var index in presetIndexesWithIssue.Left.Union(presetIndexesWithIssue.Right))
            {
                var warningText = string.Format(CultureInfo.InvariantCulture,
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MICROPHONE_IS_OFF_PRESET), index + 1);
                sideResults.Add(new Tuple<FittingSide, string>(
                    presetIndexesWithIssue.GetTrueSide((List<int> indexes) => indexes.Contains(index)),
                    warningText));
            }

            return sideResults;
        }
    
        /// <summary>
        /// Warns for ears with always-on adaptive tuning that no user control lets the wearer turn
        /// off; returns null when no ear has it on.
        /// </summary>
        public IEnumerable<Tuple<FittingSide, string>> GetAutomaticEdgeModePlusWarningInfo()
        {
            var sideResults = new List<Tuple<FittingSide, string>>();

            FittingSide edgewearingAlwaysOnSide = _instruments.GetTrueSide(fi =>
            {
                return fi?.VirtualHearingAid?.GetComponent<IAdaptiveTuningFeature>()?.AlwaysOnAdaptiveTuning
                    ?.Position == true;
            });
            if (edgewearingAlwaysOnSide == FittingSide.None)
            {
                return null;
            }

            // Starts with every always-on side and removes those that have a way to control
            // adaptive tuning.
            var sidesToWarn = new SideHelper(edgewearingAlwaysOnSide);
            foreach (var fi in _instruments.ViewFrom(edgewearingAlwaysOnSide))
            {
                IUserControlsFeature userControls = fi.VirtualHearingAid?.GetComponent<IUserControlsFeature>();
                // An instrument lacking user controls, or having neither the adaptive-tuning
                // control nor an enabled touch-tone remote, keeps its side in the set.
                if (userControls == null ||
                    (!userControls.IsUserControlEnabled(UserControlFunction.AdaptiveTuning)
                     && userControls.IsTouchToneRemoteControlEnabled?.Position != true))
                {
                    continue;
                }

                // An adaptive-tuning control or an enabled touch-tone remote clears this ear.
                sidesToWarn.Remove(fi.Side);
                if (userControls.IsUserControlEarToEarSet(UserControlFunction.AdaptiveTuning))
                {
                    // An ear-to-ear adaptive-tuning control clears the other ear too, and the loop
                    // stops. Example: both ears always-on and left has an ear-to-ear control gives
                    // no warnings; left control without ear to ear and right without any control
                    // warns right.
                    sidesToWarn.Remove(fi.Side.OtherSide());
                    // E2E overrides side's preset.
                    break;
                }
            }

            if (!sidesToWarn.IsNone)
            {
                // One entry per instrument on the remaining sides, each carrying its translated
                // side text.
                sideResults.AddRange(_instruments.ViewFrom(sidesToWarn.Side).Select(fi => new Tuple<FittingSide,string>(fi.Side.ToFittingSide(), fi.Side.ToFittingSide().GetCommonSideString(pluralOption: SideStringPluralOption.Binaural))));
            }

            return sideResults;
        }
    }
}
