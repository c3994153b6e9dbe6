/*
 * Builds three binaural on/off toggles for the additional configuration section: volume reset on
 * program change, EdgeMode+ dynamic or static adaptive tuning, and always-on EdgeMode+. Each
 * toggle is rebuilt in RefreshAdjustmentViewModels by passing a factory and a per-instrument
 * getter to the base RefreshAdjustmentViewModel. The adaptive tuning mode is an enum adjustment,
 * so each side's adjustment is wrapped as a boolean and kept in a left/right pair. Every wrapper
 * raises a change for AlwaysOnEdgeModeEnabled when it moves, and it is unsubscribed and disposed
 * when it is replaced or when the view goes inactive. Accessory volume support and volume reset
 * support are computed on first read and cached, while the remaining properties derive side-only
 * flags, enabled states and popup text from which adjustments exist.
 */
using System.ComponentModel.Composition;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.HearingAid;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.UserControls.Accordion.AdditionalConfigurationSection
{
    /// <summary>
    /// A view model class for supporting additional adjustments like reset volume on program change, accessory volume control,
    /// and EdgeMode+ adaptation
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AdditionalConfigurationViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Class that supports toggling the value for resetting the overall volume on program change
        /// </summary>
        private BinauralBooleanAdjustmentCompositeViewModel _isResetVolumeOnPresetChangeEnabled;

        /// <summary>
        /// Support for applying the appropriate state of the program change volume reset adjustment at the moment requested
        /// </summary>
        private bool? _volumeResetOnMemoryChangeSupported;

        /// <summary>
        /// Support for getting the appropriate state of the accessory volume control gesture
        /// We calculate this once rather than doing a lookup for every fitting using the LINQ query because that query never
        /// changes throughout a single fitting, the only boundary that prevents calculating this at startup is the spin view
        /// which requires the side to be resolved
        /// </summary>
        private bool? _accessoryVolumeControlSupported;

        /// <summary>
        /// Class that supports requesting to toggle the state of whether EdgeMode+ is enabled dynamically or statically
        /// </summary>
        private BinauralBooleanAdjustmentCompositeViewModel _edgeModePlusAdaptiveTuningMode;

        /// <summary>
        /// A class that supports toggling the state of whether EdgeMode+ is always on or not
        /// </summary>
        private BinauralBooleanAdjustmentCompositeViewModel _alwaysOnEdgeModePlus;
        
        /// <summary>
        /// The adjustments that <see cref="EdgeModePlusAdaptiveTuningMode"/> is providing a view for
        /// </summary>
        private readonly Pair<WrappedBooleanFittingAdjustment<AdaptiveTuningMode>> _adaptiveTuningModeBoolAdjustments = new Pair<WrappedBooleanFittingAdjustment<AdaptiveTuningMode>>();

        /// <summary>
        /// MEF builds this class through the importing constructor, and the NonShared policy gives
        /// each importer its own instance, so the cached flags and wrapper pair belong to that one
        /// instance.
        /// </summary>
        [ImportingConstructor]
        public AdditionalConfigurationViewModel(IFittingViewModelContext context) : base(context)
        {
        }

        #region Public Members
        /// <summary>
        /// Provides access to the dynamic/static toggle for <see cref="EdgeModeAdaptationEnabled"/>
        /// </summary>
        public BinauralBooleanAdjustmentCompositeViewModel EdgeModePlusAdaptiveTuningMode
        {
            get { return _edgeModePlusAdaptiveTuningMode; }
            private set
            {
                // SetProperty returns true only when the value actually changed, and only then are
                // the three derived EdgeMode+ properties raised, because each of them reads this
                // property.
                if (SetProperty(ref _edgeModePlusAdaptiveTuningMode, value))
                {
                    RaisePropertyChanged("IsEdgeModeAdaptationRightSideOnly");
                    RaisePropertyChanged("IsEdgeModeAdaptationLeftSideOnly");
                    RaisePropertyChanged("EdgeModeAdaptationEnabled");
                }
            }
        }
        /// <summary>
        /// Provides access to the always on toggle for <see cref="AlwaysOnEdgeModeEnabled"/>
        /// </summary>
        public BinauralBooleanAdjustmentCompositeViewModel AlwaysOnEdgeModePlus
        {
            get { return _alwaysOnEdgeModePlus; }
            set { SetProperty(ref _alwaysOnEdgeModePlus, value); }
        }

        /// <summary>
        /// Property binding for the adjustments to specify that the program change volume should reset
        /// </summary>
        public BinauralBooleanAdjustmentCompositeViewModel IsResetVolumeOnPresetChangeEnabled
        {
            get { return _isResetVolumeOnPresetChangeEnabled; }
            set { SetProperty(ref _isResetVolumeOnPresetChangeEnabled, value); }
        }
        #endregion

        #region Overrides
        /// <inheritdoc />
        protected override void SetInactive()
        {
            // Slots can be null before the first refresh or for a side whose hearing aid has no
            // adaptive tuning feature, so only non-null wrappers are detached and disposed.
            foreach (var currentBoolAdjustment in _adaptiveTuningModeBoolAdjustments)
            {
                if (currentBoolAdjustment != null)
                {
                    currentBoolAdjustment.PositionChanged -= AdaptiveTuningModeAdjustmentOnPositionChanged;
                    currentBoolAdjustment.Dispose();
                }
            }

            // Clearing both slots means a later refresh or SetInactive call does not unsubscribe
            // or dispose the same wrappers a second time.
            _adaptiveTuningModeBoolAdjustments.SetValues(null, null);

            base.SetInactive();
        }
        #endregion

        #region RefreshAdjustmentViewModel Framework
        /// <inheritdoc />
        protected override void RefreshAdjustmentViewModels()
        {
            // The tooltip ignores the adjustment and side it is given and chooses between two
            // strings only by the cached AccessoryVolumeControlSupported flag, which is the same
            // choice VolumeResetPopupText makes.
            IsResetVolumeOnPresetChangeEnabled = RefreshAdjustmentViewModel(IsResetVolumeOnPresetChangeEnabled,
                                                                            new NeverApplyChangesBinaurallyBooleanAdjustmentViewModelFactory
                                                                            {
                                                                                Name = UITranslator.GetString(ProFitStringKeys.AdjustmentName_ResetVolumeAtProgramChange),
                                                                                GetToolTip = (adj, side) => AccessoryVolumeControlSupported ? UITranslator.GetString(ProFitStringKeys.ResetVolumeAtProgramChange_ToolTip) :
                                                                                                                                              UITranslator.GetString(ProFitStringKeys.ResetVolumeAtProgramChange_AccessoryControlNotSupportedToolTip)
                                                                            },
                                                                            GetIsResetOnPresetChangeEnabledAdjustment);

            // Building this adjustment through GetAdaptiveTuningModeAdjustment also replaces the
            // per-side wrappers stored in _adaptiveTuningModeBoolAdjustments.
            EdgeModePlusAdaptiveTuningMode = RefreshAdjustmentViewModel(EdgeModePlusAdaptiveTuningMode,
                                                                        new BooleanAdjustmentViewModelFactory(BinauralIsSelectedMode.AND),
                                                                        GetAdaptiveTuningModeAdjustment);

            AlwaysOnEdgeModePlus = RefreshAdjustmentViewModel(AlwaysOnEdgeModePlus,
                                                              new BooleanAdjustmentViewModelFactory(BinauralIsSelectedMode.AND),
                                                              GetAlwaysOnAdaptiveTuningAdjustment);

            // The base refresh runs only after all three toggles have been reassigned.
            base.RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// When there is no virtual hearing aid, the null-conditional passes null as the
        /// adjustment. VolumeResetOnMemoryChangeSupported counts a side as supported only when this
        /// method returns non-null.
        /// </summary>
        private static AdjustmentInfo<bool> GetIsResetOnPresetChangeEnabledAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(fi.VirtualHearingAid?.GetComponent<IVolumeControlFeature>().IsResetVolumeOnPresetChangeEnabled, 
                                        new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.AdjustmentName_ResetVolumeAtProgramChange_UndoText),
                                                                   false,
                                                                   UndoTextTypeOption.EnableDisable),
                                        SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.ResetLevelsOnProgramChange));
        }

        /// <summary>
        /// Reads the enum adjustment for this instrument's side, or null if there is no hearing aid
        /// or no adaptive tuning feature, and exposes it as a boolean wrapper.
        /// </summary>
        private AdjustmentInfo<bool> GetAdaptiveTuningModeAdjustment(IFittingInstrument fi)
        {
            var originalAdjustment = fi.VirtualHearingAid?.GetComponent<IAdaptiveTuningFeature>()?.AdaptiveTuningMode;
            
            var currentSideAdjustment = _adaptiveTuningModeBoolAdjustments[fi.Side];
            // The previous wrapper for this side is unsubscribed and disposed before it is
            // replaced, so repeated refreshes do not leave old handlers attached.
            if (currentSideAdjustment != null)
            {
                currentSideAdjustment.PositionChanged -= AdaptiveTuningModeAdjustmentOnPositionChanged;
                currentSideAdjustment.Dispose();
            }

            if (originalAdjustment != null)
            {
                // The wrapper maps the enum between the two given modes, Dynamic and Static, and
                // pairs each mode with its string key.
                currentSideAdjustment = new WrappedBooleanFittingAdjustment<AdaptiveTuningMode>(originalAdjustment,
                                                                                                 AdaptiveTuningMode.Dynamic,
                                                                                                 ProFitStringKeys.NonAdaptiveEdgeModePlus,
                                                                                                 AdaptiveTuningMode.Static,
                                                                                                 ProFitStringKeys.AdaptiveEdgeModePlus);

                currentSideAdjustment.PositionChanged += AdaptiveTuningModeAdjustmentOnPositionChanged;
            }

            // Stored even when it is null, so a side that lost the feature no longer keeps a stale
            // wrapper.
            _adaptiveTuningModeBoolAdjustments[fi.Side] = currentSideAdjustment;

            return CreateAdjustmentInfo<bool>(currentSideAdjustment,
                                              new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.AdjustmentName_AdaptEdgeMode_UndoText),
                                                                         false,
                                                                         UndoTextTypeOption.EnableDisable),
                                              SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.AdaptiveTuningModeChange));
        }

        private AdjustmentInfo<bool> GetAlwaysOnAdaptiveTuningAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(fi.VirtualHearingAid?.GetComponent<IAdaptiveTuningFeature>()?.AlwaysOnAdaptiveTuning,
                                        new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.AdjustmentName_AlwaysOnAdaptEdgeMode_UndoText),
                                                                   false,
                                                                   UndoTextTypeOption.EnableDisable),
                                        SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.AlwaysOnAdaptiveTuningChange));
        }

        /// <summary>
        /// Bindings re-read AlwaysOnEdgeModeEnabled whenever either side's tuning mode wrapper
        /// changes position.
        /// </summary>
        private void AdaptiveTuningModeAdjustmentOnPositionChanged(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<bool> e)
        {
            RaisePropertyChanged(nameof(AlwaysOnEdgeModeEnabled));
        }
        #endregion

        #region Accessory Volume Control
        /// <summary>
        /// Returns false with no hearing aid. Otherwise it flattens the ordered positions of every
        /// gesture's position map and is true if any one of them is an accessory volume position.
        /// </summary>
        private static bool IsInstrumentSupportAccessoryVolume(IFittingInstrument fi)
        {
            var instrument = fi.VirtualHearingAid;
            if (instrument == null)
            {
                return false;
            }

            var gestureFeature = instrument.GetComponent<IUserControlsFeature>();

            return gestureFeature.Gestures.SelectMany(x => x.Value.PositionMap.OrderedPositions)
                                 .Any(x => x.IsAccessoryVolume());
        }

        public bool AccessoryVolumeControlSupported
        {
            get
            {
                // Calculated on the first read and stored in the field, so later reads skip the
                // gesture query. It is true only if every supported instrument qualifies, and All
                // gives true for an empty set.
                return _accessoryVolumeControlSupported ?? (_accessoryVolumeControlSupported =
                       SupportedInstruments.All(IsInstrumentSupportAccessoryVolume)).Value;
            }
        }
        #endregion

        #region Program Change Volume Reset
        public bool VolumeResetOnMemoryChangeSupported
        {
            get
            {
                // Cached on the first read, in the same way as AccessoryVolumeControlSupported.
                // For a binaural fitting where only the left instrument has the reset adjustment,
                // the right side returns null and the flag is false.
                return _volumeResetOnMemoryChangeSupported ?? (_volumeResetOnMemoryChangeSupported = SupportedSide.GetSingleSideIterator()
                                                                                                                   .All(side => GetIsResetOnPresetChangeEnabledAdjustment(Instruments[side]) != null)).Value;
            }
        }

        public string VolumeResetPopupText
        {
            get
            {
                // If either instrument streams over Bluetooth to a mobile device, the text is the
                // same tooltip used for the reset toggle. Otherwise it is the generic overall
                // volume popup text.
                if (Instruments.Either((x, side) => x.VirtualHearingAid.IsBluetoothToMobileDevice()))
                {
                    return AccessoryVolumeControlSupported ? UITranslator.GetString(ProFitStringKeys.ResetVolumeAtProgramChange_ToolTip) :
                                                             UITranslator.GetString(ProFitStringKeys.ResetVolumeAtProgramChange_AccessoryControlNotSupportedToolTip);
                }

                return UITranslator.GetString(ProFitStringKeys.OverallVolumeControl_Popup);
            }
        }
        #endregion

        #region EdgeMode+ Adaptation
        /// <summary>
        /// True only in a binaural fitting where the right side has an adaptive tuning adjustment
        /// and the left side does not. For example, both instruments are fitted but only the right
        /// one supports the feature.
        /// </summary>
        public bool IsEdgeModeAdaptationRightSideOnly => !SupportedSide.IsSingleSide() && 
                                                          EdgeModePlusAdaptiveTuningMode?.RightAdjustment != null &&
                                                          EdgeModePlusAdaptiveTuningMode?.LeftAdjustment == null;

        /// <summary>
        /// Mirror of IsEdgeModeAdaptationRightSideOnly, with the sides swapped.
        /// </summary>
        public bool IsEdgeModeAdaptationLeftSideOnly => !SupportedSide.IsSingleSide() && 
                                                        EdgeModePlusAdaptiveTuningMode?.LeftAdjustment != null &&
                                                        EdgeModePlusAdaptiveTuningMode?.RightAdjustment == null;

        public bool EdgeModeAdaptationEnabled
        {
            get
            {
                // In a single-side fitting only the current side's adjustment has to exist. Any
                // CurrentSide other than Left is checked against the right adjustment.
                if (SupportedSide.IsSingleSide())
                {
                    return CurrentSide != FittingSide.Left ?
                               EdgeModePlusAdaptiveTuningMode?.RightAdjustment != null :
                               EdgeModePlusAdaptiveTuningMode?.LeftAdjustment != null;
                }

                // In a binaural fitting adaptation counts as enabled only when both sides have the
                // adjustment, so one missing side disables it.
                return EdgeModePlusAdaptiveTuningMode != null &&
                       EdgeModePlusAdaptiveTuningMode.LeftAdjustment != null &&
                       EdgeModePlusAdaptiveTuningMode.RightAdjustment != null;
            }
        }

        public bool AlwaysOnEdgeModeEnabled
        {
            get
            {
                bool autoAdaptOn;
                // Uses the same presence rule as EdgeModeAdaptationEnabled, applied to the
                // always-on toggle. Here only Left selects the left adjustment, and every other
                // side selects the right.
                if (SupportedSide.IsSingleSide())
                {
                    autoAdaptOn = CurrentSide == FittingSide.Left ?
                                      AlwaysOnEdgeModePlus?.LeftAdjustment != null :
                                      AlwaysOnEdgeModePlus?.RightAdjustment != null;
                }
                else
                {
                    autoAdaptOn = AlwaysOnEdgeModePlus != null &&
                                  AlwaysOnEdgeModePlus.LeftAdjustment != null &&
                                  AlwaysOnEdgeModePlus.RightAdjustment != null;
                }

                // Presence alone is not enough: the toggle's active adjustment must also report
                // IsEnabled.
                return autoAdaptOn && 
                       AlwaysOnEdgeModePlus.ActiveAdjustment.IsEnabled;
            }
        }
        #endregion
    }
}
