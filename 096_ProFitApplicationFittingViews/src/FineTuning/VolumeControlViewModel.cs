/*
 * Presents the volume control fine-tuning view for one or both fitted sides. It owns a left and a
 * right VolumeControlSideViewModel and the shared binaural adjustment view models for reserve
 * gain, attenuation limit and VC step size. RefreshVolumeControlSides is the hub: activation, side
 * view model events and rotary changes all call it, and it recomputes which sides are active, the
 * per-side summaries and then the range type and labels. Fitting data changes, E2E volume changes
 * and thermometer step changes rebuild the adjustments through RefreshAdjustmentViewModels.
 * Reserve gain moves pass through ShouldCancelReserveGainChange, which prompts to flatten affected
 * presets and cancels the move when the prompt returns false.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.TouchToneOnDemand;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace ProFit.Application.FittingViews.FineTuning
{
    /// <summary>
    /// Exported through MEF with NonShared creation, so each import gets its own instance with its
    /// own side view models and event subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VolumeControlViewModel : SupportedSideAdjustmentFittingViewModel
    {
        [ImportingConstructor]
        public VolumeControlViewModel(IFittingViewModelContext context) : base(context)
        {
            // The side view models are built before the feature pair and before
            // SetVolumeControlSupport. Each one receives its own side's instrument and this view
            // model.
            RightVolumeControl = new VolumeControlSideViewModel(RightFI, this);
            LeftVolumeControl = new VolumeControlSideViewModel(LeftFI, this);
            // Pair order is left then right, as in every Pair built in this class. A side whose
            // instrument has no VirtualHearingAid gets a null entry, and the reserve gain and step
            // size factories receive it as is.
            _volumeControlFeatures = new Pair<IVolumeControlFeature>(LeftFI.VirtualHearingAid?.GetComponent<IVolumeControlFeature>(), RightFI.VirtualHearingAid?.GetComponent<IVolumeControlFeature>());
            // The availability flags are computed once here from a single current instrument, and
            // its hearing aid is not null-checked. Nothing else in this class recomputes them.
            SetVolumeControlSupport(GetACurrentFittingInstrument().VirtualHearingAid);
        }

        public const int FixedVolumeDecibelRange = 20;
        private bool _binauralDifferencesNotSupported;
        /// <summary>
        /// Indexed by Side in ShouldCancelReserveGainChange. The entries are fixed at construction.
        /// </summary>
        private readonly Pair<IVolumeControlFeature> _volumeControlFeatures;
        private bool _vcStepSizeAvailable;
        /// <summary>
        /// Backing field for RotaryVolumeControlEnabledSide. The setter updates it before touching
        /// the side view models.
        /// </summary>
        private FittingSide _rotaryVolumeControlEnabledSide;
        private FittingSide _currentVCRangeAdjustableSide;
        private FittingSide _currentReserveGainAndStepSizeAvailableSide;

        /// <summary>
        /// Injected by MEF after construction, so it is not available inside the constructor.
        /// ShouldCancelReserveGainChange depends on it.
        /// </summary>
        [Import]
        public IPromptToFlattenResponse PromptToFlattenResponse { get; set; }

        /// <summary>
        /// True only in binaural view when the two sides report different range types or the last
        /// refresh hit BinauralDifferencesNotSupportedException. For example, Left
        /// ReserveGainAndStepSize with Right None gives true. It is computed on read, so
        /// RefreshRangeTypeAndLabel raises its change after updating the side range types.
        /// </summary>
        public bool ReserveGainAndStepSizeCannotBeAdjustedBinaurally =>
           CurrentSide == FittingSide.Binaural && (LeftRangeType != RightRangeType || BinauralDifferencesNotSupported);

        /// <summary>
        /// Set by RefreshAdjustmentViewModels on every run, so it clears once both reserve gain and
        /// step size rebuild without the exception.
        /// </summary>
        public bool BinauralDifferencesNotSupported
        {
            get { return _binauralDifferencesNotSupported; }
            private set { SetProperty(ref _binauralDifferencesNotSupported, value, nameof(BinauralDifferencesNotSupported)); }
        }

        /// <summary>
        /// Needs at least one side able to take Bluetooth programming from a mobile device, and no
        /// instrument with the other-side E2E volume function switched on. One linked instrument is
        /// enough to make this false.
        /// </summary>
        public bool StepSizeAndReserveGainCanBeAdjustedIndividually =>
                    IsBluetoothToMobileDevice() && !Instruments.Any(IsOtherSideVolumeControlEnabled);

        /// <summary>
        /// Tests the sides included in CurrentSide with DoesIncludedSideExist. A missing instrument
        /// or hearing aid counts as not supporting E2E. The step size factory calls this each time
        /// it evaluates its binaural condition.
        /// </summary>
        public bool IsThisAnE2eFitting()
        {
            return CurrentSide.DoesIncludedSideExist(
                side => Instruments[side]?.VirtualHearingAid?.SupportsE2ECommunication() ?? false);
        }

        /// <summary>
        /// Checks the BluetoothProgrammingFromMobile flag on either side. A side without a hearing
        /// aid contributes false instead of throwing.
        /// </summary>
        private bool IsBluetoothToMobileDevice()
        {
            return (LeftFI.VirtualHearingAid?.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile) ?? false) ||
                (RightFI.VirtualHearingAid?.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile) ?? false);
        }

        /// <summary>
        /// When the feature is missing or has no Volume entry, the comparison with true fails
        /// first, so adjustment.Position is only read when the entry exists.
        /// </summary>
        private bool IsOtherSideVolumeControlEnabled(IFittingInstrument instrument)
        {
            var userControlsFeature = instrument.VirtualHearingAid?.GetComponent<IUserControlsFeature>();

            return userControlsFeature?.OtherSideE2EFunctionEnableAdjustments.TryGetValue(UserControlOtherSideE2EFunction.Volume, out var adjustment) == true && adjustment.Position;
        }

        /// <summary>
        /// Side activity and IsT2Enabled are refreshed before handlers are attached, and
        /// base.SetActive runs last. FireDualSliderPropertyChangeNotifications pushes the current
        /// slider state to the view once the handlers are in place.
        /// </summary>
        protected override void SetActive()
        {
            RefreshVolumeControlSides();

            OnPropertyChanged("IsT2Enabled");

            if (SupportedSide.IsSideIncluded(FittingSide.Left))
            {
                LeftVolumeControl.IsRotaryVCEnabledChanged += VolumeControl_IsRotaryVCEnabledChanged;
                LeftVolumeControl.PropertyChanged += VolumeControl_PropertyChanged;
                LeftVolumeControl.FireDualSliderPropertyChangeNotifications();

                // Read without null checks, so each supported side needs a hearing aid exposing
                // IUserControlsFeature.
                var leftE2eFeature = LeftFI.VirtualHearingAid.GetComponent<IUserControlsFeature>();
                leftE2eFeature.EarToEarAdjustmentChanged += NGVolumeControlViewModel_EarToEarAdjustmentChanged;
            }
            if (SupportedSide.IsSideIncluded(FittingSide.Right))
            {
                RightVolumeControl.IsRotaryVCEnabledChanged += VolumeControl_IsRotaryVCEnabledChanged;
                RightVolumeControl.PropertyChanged += VolumeControl_PropertyChanged;
                RightVolumeControl.FireDualSliderPropertyChangeNotifications();

                var rightE2eFeature = RightFI.VirtualHearingAid.GetComponent<IUserControlsFeature>();
                rightE2eFeature.EarToEarAdjustmentChanged += NGVolumeControlViewModel_EarToEarAdjustmentChanged;
            }
            base.SetActive();
        }

        protected override void SetInactive()
        {
            // base.SetInactive runs first so the RefreshVolumeControlSides call below sees the
            // state the base class leaves, which sets each side view model's Active flag from
            // IsActive.
            base.SetInactive();
            if (SupportedSide.IsSideIncluded(FittingSide.Left))
            {
                LeftVolumeControl.IsRotaryVCEnabledChanged -= VolumeControl_IsRotaryVCEnabledChanged;
                LeftVolumeControl.PropertyChanged -= VolumeControl_PropertyChanged;
            }
            if (SupportedSide.IsSideIncluded(FittingSide.Right))
            {
                RightVolumeControl.IsRotaryVCEnabledChanged -= VolumeControl_IsRotaryVCEnabledChanged;
                RightVolumeControl.PropertyChanged -= VolumeControl_PropertyChanged;
            }
            RefreshVolumeControlSides();

            // E2E handlers are detached per supported instrument, matching the per-side
            // subscriptions made in SetActive.
            foreach (var instrument in SupportedInstruments)
            {
                var e2eFeature = instrument.VirtualHearingAid.GetComponent<IUserControlsFeature>();
                e2eFeature.EarToEarAdjustmentChanged -= NGVolumeControlViewModel_EarToEarAdjustmentChanged;
            }
        }

        /// <summary>
        /// Only model changes rebuild the shared adjustments and then this side's view model. Other
        /// data changes stop after the base handler.
        /// </summary>
        protected override void LeftFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            base.LeftFI_FittingDataChanged(sender, e);

            if (e.ModelChanged)
            {
                RefreshAdjustmentViewModels();
                LeftVolumeControl.RefreshSideAdjustments();
            }
        }

        /// <summary>
        /// Same as the left handler: only model changes rebuild the shared adjustments and then the
        /// right side view model.
        /// </summary>
        protected override void RightFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            base.RightFI_FittingDataChanged(sender, e);

            if (e.ModelChanged)
            {
                RefreshAdjustmentViewModels();
                RightVolumeControl.RefreshSideAdjustments();
            }
        }

        /// <summary>
        /// Hooking CancelPositionChangeFunc to ShouldCancelReserveGainChange means each reserve
        /// gain move is checked against the presets before it is applied.
        /// </summary>
        protected OptionAdjustmentViewModelFactory<int> GetReserveGainOptionAdjustmentViewModelFactory()
        {
            return new ReserveGainOptionAdjustmentViewModelFactory(_volumeControlFeatures)
            {
                CancelPositionChangeFunc = ShouldCancelReserveGainChange
            };
        }

        /// <summary>
        /// The lambda is evaluated by the factory, not here, so it reflects CurrentSide and the E2E
        /// state at the time of use. It is true only for a binaural view of a non-E2E fitting.
        /// </summary>
        protected OptionAdjustmentViewModelFactory<int> GetStepSizeOptionAdjustmentViewModelFactory()
        {
            return new StepSizeOptionAdjustmentViewModelFactory(_volumeControlFeatures, () => CurrentSide == FittingSide.Binaural && !IsThisAnE2eFitting());
        }

        /// <summary>
        /// Rebuilds the three shared adjustment view models and the derived labels.
        /// RefreshAdjustmentViewModel receives the existing view model, a factory and an accessor
        /// for the per-instrument adjustment.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();

            // Starts false on every run so a flag from an earlier refresh does not persist.
            var hasBinauralDifferenceNotSupported = false;

            RefreshVolumeControlSides();

            try
            {
                // If the build throws BinauralDifferencesNotSupportedException, the assignment and
                // its notification are skipped, so ReserveGainAdjustment keeps its previous view
                // model.
                ReserveGainAdjustment = RefreshAdjustmentViewModel<int>(ReserveGainAdjustment, GetReserveGainOptionAdjustmentViewModelFactory(), GetReserveGainAdjustment);
                OnPropertyChanged(nameof(ReserveGainAdjustment));
            }
            catch (BinauralDifferencesNotSupportedException)
            {
                hasBinauralDifferenceNotSupported = true;

            }
            // Attenuation limit is not wrapped. An exception from it propagates to the caller
            // before step size and the labels are refreshed.
            AttenuationLimitAdjustment = RefreshAdjustmentViewModel<int>(AttenuationLimitAdjustment, new AttenuationLimitOptionAdjustmentViewModelFactory(), GetAttenuationLimitAdjustment);

            try
            {
                VCStepSizeAdjustment = RefreshAdjustmentViewModel<int>(VCStepSizeAdjustment, GetStepSizeOptionAdjustmentViewModelFactory(), GetVCStepSizeAdjustment);
                OnPropertyChanged(nameof(VCStepSizeAdjustment));
            }
            catch (BinauralDifferencesNotSupportedException)
            {
                hasBinauralDifferenceNotSupported = true;
            }

            // Must be set before RefreshRangeTypeAndLabel, which raises the change for
            // ReserveGainAndStepSizeCannotBeAdjustedBinaurally that reads this flag.
            // RefreshVolumeControlSides above already ran that method once with the previous flag.
            BinauralDifferencesNotSupported = hasBinauralDifferenceNotSupported;

            RefreshRangeTypeAndLabel();

            RefreshIsStarNormalMemoryActiveAndVCRangeEnabledForAnyActiveSide();
            LeftVolumeControl?.RefreshSideAdjustments();
            RightVolumeControl?.RefreshSideAdjustments();

            // The IsT2Enabled flag will determine the state of the T2/T1 radio buttons, its dependent on VC Range.
            // Needs to be refreshed when this VM's binding to this side goes active.
            OnPropertyChanged(nameof(IsT2Enabled));
        }

        /// <summary>
        /// Returns true to cancel the requested reserve gain position. It works out which sides the
        /// change reaches and finds, on each, the largest position that leaves the response
        /// untouched. It prompts to flatten only when the request exceeds that limit.
        /// </summary>
        protected bool ShouldCancelReserveGainChange(FittingSide side, int position, int? presetIndex)
        {
            FittingSide sideToCheckAgainstReserveGain = side;

            // This method must handle the case of a single side where the Volume slider is binaural.
            // We must check the other side to know which side could be affected, or if both need to be flattened.
            if (side.IsSingleSide() && SupportedSide == FittingSide.Binaural)
            {
                if (ShouldApplyChangesBinaurally() || 
                    (IsVolumeLinkedForTheOtherSide(side.ToSide())) ||
                    SupportedInstruments.All(x => 
                        x.VirtualHearingAid.GetComponent<IVolumeControlFeature>().CanControlBinauralVolumeWithBluetooth()))
                {
                    // Example: a Left move while CurrentVCRangeAdjustableSide is Binaural makes
                    // ShouldApplyChangesBinaurally true, so both sides are checked and may be
                    // flattened.
                    sideToCheckAgainstReserveGain = FittingSide.Binaural;
                }
            }

            // Filled only for sides whose limit is exceeded. The other entry stays unset when the
            // pair is passed to the prompt.
            var presetIndexes = new Pair<IEnumerable<int>>();
            var sideHelper = new SideHelper();

            // for single sides, GetSingleDormerex2SideIterator iterates for the one side
            // only if 'side' is not binaural
            // if 'side' is binaural, it checks against both left and right sides
            foreach (var nextSide in sideToCheckAgainstReserveGain.GetSingleDormerex2SideIterator())
            {
                // Taken across the presets enabled on this side, then passed to the volume control
                // feature to get the limit.
                int lnhl = GetVirtualHearingAid(nextSide).GetComponent<IMecoFeature>().LowestRemainingNoticeableGainFromMaximumForEnabledPresets;

                // See if editing this side will impact the HL from max.
                // The feature knows the current slider is the limit.
                int maxReserveGain = _volumeControlFeatures[nextSide].GetMaximumReserveGainPositionNotAffectingResponse(lnhl);

                // Example: with a limit of 6, a request of 8 marks this side and lists each preset
                // whose RemainingNoticeableGainFromMaximum is below 8, such as 5 but not 10. A
                // request of 6 passes without a prompt.
                if (maxReserveGain < position)
                {
                    // ToList runs the lazy preset iterator once here, so the prompt receives a
                    // fixed list.
                    presetIndexes[nextSide] = GetPresetsAffectedByReserveGainChange(position, nextSide).ToList();
                    // A side is marked once its limit is exceeded, even if no single preset is
                    // below the request and its list is empty.
                    sideHelper.Add(nextSide);
                }
            }

            if (sideHelper.IsNone) // no presets
            {
                // Continue to change the position.
                return false;
            }

            // A false result from the prompt cancels the move. sideHelper.Side names every side
            // whose limit was exceeded.
            bool cancelPositionChange = !PromptToFlattenResponse.PromptUserToFlattenResponseForVolumeControl(
                    sideHelper.Side, presetIndexes);

            if (cancelPositionChange)
            {
                // On cancel, the range type and labels are recomputed so the view is redrawn from
                // the unchanged state.
                RefreshRangeTypeAndLabel();
            }

            return cancelPositionChange;
        }

        /// <summary>
        /// Reads the user controls of the given side itself, without null checks. Volume counts as
        /// linked when that side's other-side E2E volume function is enabled or its volume control
        /// user control is set to E2E.
        /// </summary>
        private bool IsVolumeLinkedForTheOtherSide(Side thisSide)
        {
            IUserControlsFeature userControlsReader =
                   Instruments[thisSide].VirtualHearingAid.GetComponent<IUserControlsFeature>();
            return userControlsReader.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.Volume) ||
                   userControlsReader.IsUserControlEarToEarSet(UserControlFunctionType.VolumeControl);
        }

        /// <summary>
        /// Lazy, so nothing runs until it is enumerated. A preset is affected only when the request
        /// is strictly above its RemainingNoticeableGainFromMaximum, so an equal value is not
        /// listed.
        /// </summary>
        private IEnumerable<int> GetPresetsAffectedByReserveGainChange(int requestedPosition, Side side)
        {
            foreach (IMecoFeaturePreset preset in GetVirtualHearingAid(side).GetComponent<IMecoFeature>().FeaturePresets)
            {
                int lnhlPreset = preset.RemainingNoticeableGainFromMaximum;
                if (requestedPosition > lnhlPreset)
                {
                    yield return preset.PresetIndex;
                }
            }
        }

        /// <summary>
        /// The refresh methods in this class only ever set this to true; no path here sets it back
        /// to false.
        /// </summary>
        public bool VCStepSizeAvailable
        {
            get { return _vcStepSizeAvailable; }
            set { SetProperty(ref _vcStepSizeAvailable, value, nameof(VCStepSizeAvailable)); }
        }

        /// <summary>
        /// Like VCStepSizeAvailable, the refresh methods here only set it to true.
        /// </summary>
        public bool VCRangeAvailable
        {
            get;
            private set;
        }

        /// <summary>
        /// Decides one RangeType for the current view. Sides of CurrentSide are visited in iterator
        /// order, and the first side with one of the four handled adjustment types decides and ends
        /// the loop. A side with any other type lets the next side decide, and None remains when no
        /// side matches.
        /// </summary>
        private void RefreshRangeTypeAndLabel()
        {
            string rangeLabel = null;
            RangeAdjustmentType rangeType = RangeAdjustmentType.None;

            // If the range type and labels are different on each side we will go with None and no labels
            foreach (var side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                IVolumeControlFeature volumeControlFeature =  Instruments[side].VirtualHearingAid.GetComponent<IVolumeControlFeature>();
                if (GetVolumeControl(side).AvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.DigitalGainAndRange)
                {
                    // Only this branch sets RangeLabel; the other branches leave its previous
                    // value in place.
                    rangeLabel = UITranslator.GetString(ProFitStringKeys.strRange);
                    rangeType = RangeAdjustmentType.RangeInDBOnly;
                    RangeLabel = rangeLabel;
                    OnPropertyChanged(nameof(RangeLabel));
                    break;
                }
                if (GetVolumeControl(side).AvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.ReserveGainAndStepSize)
                {
                    // A ReserveGainAndStepSize side that disallows reserve gain ends the loop with
                    // the type still None, so the other side is not consulted.
                    if (!volumeControlFeature.AllowsReserveGainAdjustment)
                    {
                        break;
                    }

                    ReserveGainLabel = UITranslator.GetString(ProFitStringKeys.strReserveGain);
                    OnPropertyChanged(nameof(ReserveGainLabel));
                    VCStepSizeAvailable = true;
                    VCStepSizeLabel = UITranslator.GetString(ProFitStringKeys.strStepSize);
                    OnPropertyChanged(nameof(VCStepSizeLabel));
                    rangeType = RangeAdjustmentType.ReserveGainAndStepSize;
                    break;
                }
                if (GetVolumeControl(side).AvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.AdjustableAttenuationAndReserveGain)
                {
                    VCStepSizeAvailable = true;
                    VCRangeAvailable = true;
                    rangeType = RangeAdjustmentType.AdjustableAttenuationAndReserveGain;
                    break;
                }

                if (GetVolumeControl(side).AvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.AdjustableAttenuationAndReserveGain_LockStep)
                {
                    VCStepSizeAvailable = true;
                    VCRangeAvailable = true;
                    rangeType = RangeAdjustmentType.AdjustableAttenuationAndReserveGain_LockStep;
                    break;
                }
            }

            // RangeType is an auto-property, so its change is raised by hand.
            RangeType = rangeType;
            OnPropertyChanged(nameof(RangeType));

            // The side values must be updated first, because the two properties notified next read
            // LeftRangeType and RightRangeType.
            RefreshSideRangeTypeAndLabel();

            OnPropertyChanged(nameof(ReserveGainAndStepSizeCannotBeAdjustedBinaurally));
            OnPropertyChanged(nameof(StepSizeAndReserveGainCanBeAdjustedIndividually));
        }

        /// <summary>
        /// Computes per-side labels and types from AlwaysAvailableVolumeControlAdjustmentTypes over
        /// FeatureSupportedSide, independent of CurrentSide. Every value starts null or None, so a
        /// side that matches no branch, or is not supported, ends cleared.
        /// </summary>
        private void RefreshSideRangeTypeAndLabel()
        {
            var sideRangeLabel = new Pair<string>(null, null);
            var sideReserveGainLabel = new Pair<string>(null, null);
            var sideVCStepSizeLabel = new Pair<string>(null, null);
            var sideRangeType = new Pair<RangeAdjustmentType>(RangeAdjustmentType.None, RangeAdjustmentType.None);

            foreach (var side in FeatureSupportedSide.GetDormerex2SingleSideIterator())
            {
                if (GetVolumeControl(side).AlwaysAvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.DigitalGainAndRange)
                {
                    sideRangeLabel[side] = UITranslator.GetString(ProFitStringKeys.strRange);
                    sideRangeType[side] = RangeAdjustmentType.RangeInDBOnly;
                }
                else if (GetVolumeControl(side).AlwaysAvailableVolumeControlAdjustmentTypes ==
                         AvailableVolumeControlAdjustmentTypes.ReserveGainAndStepSize)
                {
                    // A missing hearing aid or feature gives null here. That is treated as not
                    // allowing reserve gain, which leaves this side at None with no labels.
                    var allowsReserveGainAdjustment = GetVirtualHearingAid(side)?.GetComponent<IVolumeControlFeature>()?.AllowsReserveGainAdjustment;
                    if (allowsReserveGainAdjustment ?? false)
                    {
                        sideReserveGainLabel[side] = UITranslator.GetString(ProFitStringKeys.strReserveGain);
                        VCStepSizeAvailable = true;
                        sideVCStepSizeLabel[side] = UITranslator.GetString(ProFitStringKeys.strStepSize);
                        sideRangeType[side] = RangeAdjustmentType.ReserveGainAndStepSize;
                    }
                }
                else if (GetVolumeControl(side).AlwaysAvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.AdjustableAttenuationAndReserveGain)
                {
                    VCStepSizeAvailable = true;
                    VCRangeAvailable = true;
                    sideRangeType[side] = RangeAdjustmentType.AdjustableAttenuationAndReserveGain;
                }
                else if (GetVolumeControl(side).AlwaysAvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.AdjustableAttenuationAndReserveGain_LockStep)
                {
                    VCStepSizeAvailable = true;
                    VCRangeAvailable = true;
                    sideRangeType[side] = RangeAdjustmentType.AdjustableAttenuationAndReserveGain_LockStep;
                }
            }

            LeftRangeLabel = sideRangeLabel.Left;
            RightRangeLabel = sideRangeLabel.Right;
            OnPropertyChanged(nameof(LeftRangeLabel));
            OnPropertyChanged(nameof(RightRangeLabel));
            LeftReserveGainLabel = sideReserveGainLabel.Left;
            RightReserveGainLabel = sideReserveGainLabel.Right;
            OnPropertyChanged(nameof(RightReserveGainLabel));
            OnPropertyChanged(nameof(LeftReserveGainLabel));
            LeftVCStepSizeLabel = sideVCStepSizeLabel.Left;
            RightVCStepSizeLabel = sideVCStepSizeLabel.Right;
            OnPropertyChanged(nameof(LeftVCStepSizeLabel));
            OnPropertyChanged(nameof(RightVCStepSizeLabel));
            LeftRangeType = sideRangeType.Left;
            RightRangeType = sideRangeType.Right;
            OnPropertyChanged(nameof(LeftRangeType));
            OnPropertyChanged(nameof(RightRangeType));
        }

        // The application needs to change both sides even if one of the sides is disabled when CurrentVCRangeAdjustableSide is set to Both
        protected override bool ShouldApplyChangesBinaurally()
        {
            // ShouldCancelReserveGainChange also uses this to widen a single-side reserve gain
            // check to both sides.
            return CurrentVCRangeAdjustableSide == FittingSide.Binaural;
        }

        /// <summary>
        /// Returns the sides whose desired inclusion in newSideValue differs from their current
        /// per-side value. Example: asking for Left only while only Right is enabled flags both
        /// sides. Asking for what is already set flags none, which the rotary setter compares
        /// against FittingSide.None.
        /// </summary>
        private FittingSide DetermineSideDifferences(SideHelper newSideValue, Func<VolumeControlSideViewModel, bool> isSideAlreadyThatValue)
        {
            SideHelper sideHelper = new SideHelper();

            if (newSideValue.IsSideIncluded(FittingSide.Right) != isSideAlreadyThatValue.Invoke(RightVolumeControl))
            {
                sideHelper.Add(FittingSide.Right);
            }

            if (newSideValue.IsSideIncluded(FittingSide.Left) != isSideAlreadyThatValue.Invoke(LeftVolumeControl))
            {
                sideHelper.Add(FittingSide.Left);
            }

            return sideHelper.Side;
        }

        /// <summary>
        /// A side without a hearing aid passes null, since null propagation skips the rest of the
        /// chain. Reserve gain and attenuation limit share the VolumeControlAdjustment session
        /// note.
        /// </summary>
        private AdjustmentInfo<int> GetReserveGainAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(fi.VirtualHearingAid?.GetComponent<IVolumeControlFeature>().ReserveGain,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.undoChangeReserveGain)),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.VolumeControlAdjustment));
        }

        private AdjustmentInfo<int> GetAttenuationLimitAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(fi.VirtualHearingAid?.GetComponent<IVolumeControlFeature>().AttenuationLimit,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.undoChangeAttenuationLimit)),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.VolumeControlAdjustment));
        }

        /// <summary>
        /// Step size is recorded under its own VolumeControlStepSize session note, unlike the other
        /// two adjustments.
        /// </summary>
        private AdjustmentInfo<int> GetVCStepSizeAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(fi.VirtualHearingAid?.GetComponent<IVolumeControlFeature>().StepSize,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.undoChangeVolumeControlStepSize)),
				SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.VolumeControlStepSize));
        }

        #region Properties

        public RangeAdjustmentType RangeType { get; private set; }

        public RangeAdjustmentType LeftRangeType { get; private set; }

        public RangeAdjustmentType RightRangeType { get; private set; }

        public string RangeLabel { get; private set; }

        public string LeftRangeLabel { get; private set; }

        public string RightRangeLabel { get; private set; }

        public string ReserveGainLabel { get; private set; }

        public string LeftReserveGainLabel { get; private set; }

        public string RightReserveGainLabel { get; private set; }

        public string VCStepSizeLabel { get; private set; }

        public string LeftVCStepSizeLabel { get; private set; }

        public string RightVCStepSizeLabel { get; private set; }

        public BinauralOptionAdjustmentCompositeViewModel ReserveGainAdjustment { get; private set; }

        public BinauralOptionAdjustmentCompositeViewModel AttenuationLimitAdjustment { get; private set; }

        public BinauralOptionAdjustmentCompositeViewModel VCStepSizeAdjustment { get; private set; }

        public bool IsAnyVolumeControlAvailable { get; private set; }

        public bool IsRotaryVolumeControlAvailable { get; private set; }

        public bool IsTouchToneVolumeControlAvailable { get; private set; }

        /// <summary>
        /// Rotary needs a DigitalRotary physical control. Touch tone needs the feature present with
        /// IsTouchToneOnDemandEnabled not null. Any volume control is also true when accessories
        /// are supported.
        /// </summary>
        private void SetVolumeControlSupport(IVirtualHearingAid vha)
        {
            IsRotaryVolumeControlAvailable = vha.HearingAidConfiguration.CircuitConfiguration.PhysicalVolumeControlType == PhysicalVolumeControlType.DigitalRotary;
            IsTouchToneVolumeControlAvailable = vha.GetComponent<ITouchToneOnDemandFeature>()?.IsTouchToneOnDemandEnabled != null;
            IsAnyVolumeControlAvailable = IsRotaryVolumeControlAvailable || IsTouchToneVolumeControlAvailable || vha.IsComponentSupported<IAccessoriesFeature>(false);
        }

        public VolumeControlSideViewModel RightVolumeControl { get; }

        public VolumeControlSideViewModel LeftVolumeControl { get; }

        /// <summary>
        /// Matches by reference. A view model that is neither side gives null.
        /// </summary>
        internal VolumeControlSideViewModel GetOtherSideViewModel(VolumeControlSideViewModel thisSideVM)
        {
            if (thisSideVM == LeftVolumeControl)
            {
                return RightVolumeControl;
            }

            if (thisSideVM == RightVolumeControl)
            {
                return LeftVolumeControl;
            }

            return null;
        }

        /// <summary>
        /// Any side other than Right maps to the left view model.
        /// </summary>
        private VolumeControlSideViewModel GetVolumeControl(Side side)
        {
            return (side == Side.Right) ? RightVolumeControl : LeftVolumeControl;
        }

        /// <summary>
        /// A new value updates the field and notifies before the side view models change. The
        /// nested RefreshVolumeControlSides call then reassigns this property with the same value
        /// and stops at the equality check.
        /// </summary>
        public FittingSide RotaryVolumeControlEnabledSide
        {
            get
            {
                return _rotaryVolumeControlEnabledSide;
            }
            set
            {
                if (_rotaryVolumeControlEnabledSide != value)
                {
                    _rotaryVolumeControlEnabledSide = value;
                    OnPropertyChanged(nameof(RotaryVolumeControlEnabledSide));
                    var sideHelper = new SideHelper(value);

                    // Only a real per-side difference opens an undo transaction, so assigning the
                    // state the sides already have records nothing.
                    if (DetermineSideDifferences(sideHelper, vcSideContext => vcSideContext.IsRotaryVCEnabled) != FittingSide.None)
                    {
                        try
                        {
                            // One undo text is used when the value is None, and the other for any
                            // other value.
                            string undoString = value == FittingSide.None ? UITranslator.GetString(ProFitStringKeys.undoChangeKnobSettingRight) : UITranslator.GetString(ProFitStringKeys.undoChangeKnobSettingLeft);
                            GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(undoString);
                            
                            // Both sides are set inside one transaction, so a single undo reverts
                            // them together.
                            RightVolumeControl.IsRotaryVCEnabled = sideHelper.IsSideIncluded(FittingSide.Right);
                            LeftVolumeControl.IsRotaryVCEnabled = sideHelper.IsSideIncluded(FittingSide.Left);
                            RefreshVolumeControlSides();
                        }
                        finally
                        {
                            // The finally block closes the transaction and refreshes again even
                            // when a side assignment throws, so the transaction is not left open.
                            GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd();
                            RefreshVolumeControlSides();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derived by RefreshVolumeControlSides. A value of Binaural makes
        /// ShouldApplyChangesBinaurally true.
        /// </summary>
        public FittingSide CurrentVCRangeAdjustableSide
        {
            get
            {
                return _currentVCRangeAdjustableSide;
            }
            private set
            {
                SetProperty(ref  _currentVCRangeAdjustableSide, value, nameof(CurrentVCRangeAdjustableSide));
            }
        }

        /// <summary>
        /// Derived by RefreshVolumeControlSides from each side's IsReserveGainAndStepSizeAvailable.
        /// </summary>
        public FittingSide CurrentReserveGainAndStepSizeAvailableSide
        {
            get
            {
                return _currentReserveGainAndStepSizeAvailableSide;
            }
            private set
            {
                SetProperty(ref _currentReserveGainAndStepSizeAvailableSide, value, nameof(CurrentReserveGainAndStepSizeAvailableSide));
            }
        }

        /// <summary>
        /// True when any side of CurrentSide has remote programming enabled, and false when there
        /// are no sides. It is computed on read, so SetActive and RefreshAdjustmentViewModels raise
        /// its change explicitly.
        /// </summary>
        public bool IsT2Enabled
        {
            get
            {
                bool isT2Enabled = false;
                foreach (var side in CurrentSide.GetSingleDormerex2SideIterator())
                {
                    isT2Enabled = (side == Side.Right) ? RightVolumeControl.IsRemoteProgrammingEnabled : LeftVolumeControl.IsRemoteProgrammingEnabled;
                    if (isT2Enabled)
                    {
                        break;
                    }
                }
                return isT2Enabled;
            }
        }
        #endregion Properties

        /// <summary>
        /// Side view models are active only while this view model is active and their side is in
        /// CurrentSide.
        /// </summary>
        private void RefreshVolumeControlSides()
        {
            var sideHelper = new SideHelper(CurrentSide);
            RightVolumeControl.Active = IsActive && sideHelper.IsSideIncluded(FittingSide.Right);
            LeftVolumeControl.Active = IsActive && sideHelper.IsSideIncluded(FittingSide.Left);

            RightVolumeControl.UpdateUpDownAdjustmentContext();
            LeftVolumeControl.UpdateUpDownAdjustmentContext();

            // VC range adjustability is viewed from the current side. The rotary and reserve gain
            // summaries use both sides regardless of CurrentSide.
            CurrentVCRangeAdjustableSide =
                new Pair<bool>(LeftVolumeControl.IsVCRangeAdjustable, RightVolumeControl.IsVCRangeAdjustable)
                    .ViewFrom(sideHelper.Side).SupportedSide;

            // Goes through the public setter, so a result that differs from the sides' flags can
            // write them back inside an undo transaction.
            RotaryVolumeControlEnabledSide =
                new Pair<bool>(LeftVolumeControl.IsRotaryVCEnabled, RightVolumeControl.IsRotaryVCEnabled)
                    .SupportedSide;

            CurrentReserveGainAndStepSizeAvailableSide =
                new Pair<bool>(LeftVolumeControl.IsReserveGainAndStepSizeAvailable, RightVolumeControl.IsReserveGainAndStepSizeAvailable)
                    .SupportedSide;

            RefreshRangeTypeAndLabel();
        }

        /// <summary>
        /// A null PropertyName means every property changed, so all three refreshes run. A
        /// thermometer steps change triggers the full adjustment rebuild, which itself calls
        /// RefreshVolumeControlSides again.
        /// </summary>
        private void VolumeControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == null || e.PropertyName == nameof(VolumeControlSideViewModel.AvailableVolumeControlAdjustmentTypes))
            {
                RefreshVolumeControlSides();
            }

            if (e.PropertyName == null || e.PropertyName == nameof(VolumeControlSideViewModel.IsStarNormalMemoryActive))
            {
                RefreshIsStarNormalMemoryActiveAndVCRangeEnabledForAnyActiveSide();
            }

            if (e.PropertyName == null || e.PropertyName == nameof(VolumeControlSideViewModel.ReserveGainThermometerStepsList))
            {
                RefreshAdjustmentViewModels();
            }
        }

        /// <summary>
        /// Reacts only when the changed E2E position maps to volume control; other user control
        /// functions are ignored.
        /// </summary>
        private void NGVolumeControlViewModel_EarToEarAdjustmentChanged(object sender, E2EAdjustmentChangedEventArgs e)
        {
            var adjustment = e.ChangedAdjustment;

            if (adjustment.Position.ToUserControlFunctionType() == UserControlFunctionType.VolumeControl)
            {
                // Ear to ear hooked up for volume control.
                // Need to flatten binaural differences so the slider can be linked.
                RefreshAdjustmentViewModels();
            }
        }

        #region Features

        /// <summary>
        /// Requires normal memory and step size to be enabled on the same side. The two sibling
        /// properties differ only in the second condition. All three are computed on read and
        /// notified together.
        /// </summary>
        public bool IsStarNormalMemoryActiveAndVCRangeEnabledForAnyActiveSide
        {
            get
            {
                // Business rule: This needs to be set if any active side is in Normal Memory
                foreach (var side in CurrentSide.GetSingleDormerex2SideIterator())
                {
                    if (GetVolumeControl(side).IsStarNormalMemoryActive && GetVolumeControl(side).IsStepSizeEnabled)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Same scan as above, but the second condition is IsReserveGainAndStepSizeAvailable, so a
        /// side with reserve gain and step size available in normal memory makes this true.
        /// </summary>
        public bool IsStarNormalMemoryActiveAndReserveGainEnabledForAnyActiveSide
        {
            get
            {
                // Business rule: This needs to be set if any active side is in Normal Memory
                foreach (var side in CurrentSide.GetSingleDormerex2SideIterator())
                {
                    if (GetVolumeControl(side).IsStarNormalMemoryActive && GetVolumeControl(side).IsReserveGainAndStepSizeAvailable)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// True as soon as any side of CurrentSide is in normal memory, whatever its adjustment
        /// types; false when CurrentSide has no sides.
        /// </summary>
        public bool IsStarNormalMemoryActiveForAnyActiveSide
        {
            get
            {
                // Business rule: This needs to be set if any active side is in Normal Memory
                foreach (var side in CurrentSide.GetSingleDormerex2SideIterator())
                {
                    if (GetVolumeControl(side).IsStarNormalMemoryActive)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Raises all three normal-memory properties at once, because they share the
        /// IsStarNormalMemoryActive input and have no setters of their own.
        /// </summary>
        private void RefreshIsStarNormalMemoryActiveAndVCRangeEnabledForAnyActiveSide()
        {
            OnPropertyChanged(nameof(IsStarNormalMemoryActiveForAnyActiveSide));
            OnPropertyChanged(nameof(IsStarNormalMemoryActiveAndVCRangeEnabledForAnyActiveSide));
            OnPropertyChanged(nameof(IsStarNormalMemoryActiveAndReserveGainEnabledForAnyActiveSide));
        }

        #endregion Features

        #region Events

        /// <summary>
        /// A rotary change on either side recomputes the side summaries, including
        /// RotaryVolumeControlEnabledSide.
        /// </summary>
        private void VolumeControl_IsRotaryVCEnabledChanged(object sender, EventArgs e)
        {
            RefreshVolumeControlSides();
        }

        #endregion
    }
}
