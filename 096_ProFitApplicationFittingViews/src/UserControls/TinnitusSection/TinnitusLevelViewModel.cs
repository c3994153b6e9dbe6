/*
 * A tinnitus section view model that holds one tinnitus feature per ear and exposes three binaural
 * option adjustments: step size, attenuation limit and reserve output. Activation subscribes to
 * each feature's change events, and deactivation unsubscribes them. Each completed change rebuilds
 * the adjustment view models, and the dual-slider tick lists, range labels and step-size flags are
 * derived from them. A reserve output move can be cancelled when it passes the highest position
 * that leaves the tinnitus stimulus level unaffected and the user declines the flatten prompt. The
 * tick lists are rebuilt and notified as a whole after every selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Framework.MVVM;

using DelegateCommand = Zenrovio.Shared.Framework.MVVM.DelegateCommand;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFit.Framework.Undo;

namespace ProFit.Application.FittingViews.UserControls.TinnitusSection
{
    /// <summary>
    /// Non-shared creation policy gives each import its own instance, so per-view state such as the
    /// tick lists and event subscriptions is never shared between views.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TinnitusLevelViewModel : SupportedSideAdjustmentFittingViewModel
    {
        /// <summary>
        /// Left and right tinnitus features captured once at construction; either side is null when
        /// that aid is absent or has no tinnitus component.
        /// </summary>
        private Pair<ITinnitusFeature> _tinnitusFeatures;
        /// <summary>
        /// Backing fields for the two preview flags, raised through SetProperty.
        /// </summary>
        private bool _isStepSizeComboPreviewed;
        private bool _isReserveOutputComboPreviewed;

        /// <summary>
        /// Imported service that shows the flatten confirmation; ShouldCancelReserveOutputChange
        /// uses its answer to decide whether to cancel.
        /// </summary>
        [Import]
        public IPromptToFlattenResponse PromptToFlattenResponse { get; set; }

        [ImportingConstructor]
        public TinnitusLevelViewModel(IFittingViewModelContext context, ICurrentMemoryIndexProvider currentPresetIndexProvider)
            : base(context)
        {
            // Kept for bindings; the commands in this class do not read it.
            CurrentPresetIndexProvider = currentPresetIndexProvider;
            // The null-conditional access yields a null feature for a side with no virtual hearing
            // aid, and the Left/Right message properties test for that null.
            _tinnitusFeatures = new Pair<ITinnitusFeature>(LeftFI.VirtualHearingAid?.GetComponent<ITinnitusFeature>(),
                RightFI.VirtualHearingAid?.GetComponent<ITinnitusFeature>());

            // Combines both sides through Either, testing whether each feature exposes an
            // AttenuationLimit; a null feature counts as not exposing one.
            SupportsAdjustableAttenuation = _tinnitusFeatures.Either((feature, result) => feature?.AttenuationLimit != null);
            // True as soon as any supported instrument reports read-only tinnitus support, even if
            // the other side is fully supported.
            IsReadOnly = SupportedInstruments.Any(fi => fi.TinnitusManager.TinnitusSupport == SupportLevel.ReadOnly);
        }

        public bool SupportsAdjustableAttenuation { get; set; }

        public bool IsReadOnly { get; }

        public bool IsStepSizeComboPreviewed
        {
            get => _isStepSizeComboPreviewed;
            set => SetProperty(ref _isStepSizeComboPreviewed, value);
        }

        public bool IsReserveOutputComboPreviewed
        {
            get => _isReserveOutputComboPreviewed;
            set => SetProperty(ref _isReserveOutputComboPreviewed, value);
        }

        /// <summary>
        /// Replaced, never mutated, by RefreshDualSliderTickData. The setter raises no
        /// notification, so FireDualSliderPropertyChangeNotifications must follow each assignment.
        /// Each list is null while the view is inactive or that side's adjustment is missing.
        /// </summary>
        public List<DualSliderTickData> RightReserveOutputOptions { get; private set; }
        public List<DualSliderTickData> LeftReserveOutputOptions { get; private set; }
        public List<DualSliderTickData> RightAttenuationLimitOptions { get; private set; }
        public List<DualSliderTickData> LeftAttenuationLimitOptions { get; private set; }

        /// <summary>
        /// Composite per-ear option adjustments rebuilt by RefreshAdjustmentViewModels; the slider
        /// and step-size properties below read their Left/RightAdjustment.
        /// </summary>
        private BinauralOptionAdjustmentCompositeViewModel _stepSize;
        public BinauralOptionAdjustmentCompositeViewModel StepSize
        {
            get => _stepSize;
            set => SetProperty(ref _stepSize, value);
        }
        private BinauralOptionAdjustmentCompositeViewModel _attenuationLimit;
        public BinauralOptionAdjustmentCompositeViewModel AttenuationLimit
        {
            get => _attenuationLimit;
            set => SetProperty(ref _attenuationLimit, value);
        }
        private BinauralOptionAdjustmentCompositeViewModel _reserveOutput;
        public BinauralOptionAdjustmentCompositeViewModel ReserveOutput
        {
            get => _reserveOutput;
            set => SetProperty(ref _reserveOutput, value);
        }

        /// <summary>
        /// Shows the message only while the left side is being viewed and no left feature exists;
        /// the right-side property mirrors this.
        /// </summary>
        public bool LeftAidNotAvailableMsgVisible => CurrentSide == FittingSide.Left && _tinnitusFeatures.Left == null;
        public bool RightAidNotAvailableMsgVisible => CurrentSide == FittingSide.Right && _tinnitusFeatures.Right == null;
        /// <summary>
        /// On the binaural side both message flags are false, so the controls show even if only one
        /// ear has a feature.
        /// </summary>
        public bool ShowTinnitusControls => !LeftAidNotAvailableMsgVisible && !RightAidNotAvailableMsgVisible;
        public ICurrentMemoryIndexProvider CurrentPresetIndexProvider { get; }

        /// <summary>
        /// Subscriptions made here must be matched by SetInactive; otherwise a reactivated view
        /// would receive each event twice.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            // Visits the single sides covered by SupportedSide, so a one-sided fitting subscribes
            // to one feature only.
            foreach (Side side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                GetInstrument(side);
                ITinnitusFeature feature = _tinnitusFeatures[side];
                if (feature != null)
                {
                    // A completed tinnitus adjustment rebuilds all view models through
                    // SliderAdjustmentOnPositionChanged, and a change in step-size enablement
                    // re-raises the enabled flags.
                    feature.TinnitusAdjustmentChangeComplete += SliderAdjustmentOnPositionChanged;
                    feature.StepSize.EnabledChanged += StepSize_EnabledChanged;
                }
            }

            // all commands are disabled when the view becomes active. be sure to refire those so that they are renabled.
            FireStepSizeTogglePropertyChangeNotifications();

            // Called last, after the handlers are attached and the commands re-queried.
            OnSideChanged(null);
        }

        /// <summary>
        /// Mirrors SetActive handler for handler over the same side iterator.
        /// </summary>
        protected override void SetInactive()
        {
            base.SetInactive();

            foreach (Side side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                GetInstrument(side);
                ITinnitusFeature feature = _tinnitusFeatures[side];
                if (feature != null)
                {
                    feature.TinnitusAdjustmentChangeComplete -= SliderAdjustmentOnPositionChanged;
                    feature.StepSize.EnabledChanged -= StepSize_EnabledChanged;
                }
            }

            // all commands are disabled when the view becomes inactive. be sure to refire those so that they are re-enabled.
            FireStepSizeTogglePropertyChangeNotifications();
        }

        /// <summary>
        /// Rebuilds all three composites, then derives the tick data from them. The tick refresh
        /// must come after the assignments, because it reads ReserveOutput and AttenuationLimit.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            // The OR enabling mode and binaural-difference support are passed to the step-size
            // factory; the command predicates still check each side on its own.
            StepSize = RefreshAdjustmentViewModel(StepSize, new OptionAdjustmentViewModelFactory<int>(BinauralEnablingMode.OR)
                                                            {
                                                                AreBinauralDifferencesSupported = true
                                                            }, GetStepSizeAdjustment);
            // The boolean passed to the tinnitus factory is true for attenuation limit and false
            // for reserve output below.
            AttenuationLimit = RefreshAdjustmentViewModel(AttenuationLimit,
                                                            new TinnitusVolumeControlAdjustmentViewModelFactory(_tinnitusFeatures, true)
                                                            {
                                                                AreBinauralDifferencesSupported = true
                                                            }, GetAttenuationLimitAdjustment);

            // Only reserve output carries a cancel hook, so only its moves can trigger the flatten
            // prompt.
            ReserveOutput = RefreshAdjustmentViewModel(ReserveOutput,
                                                            new TinnitusVolumeControlAdjustmentViewModelFactory(_tinnitusFeatures, false)
                                                            {
                                                                CancelPositionChangeFunc = ShouldCancelReserveOutputChange,
                                                                AreBinauralDifferencesSupported = true
                                                            }, GetReserveOutputAdjustment);
            RefreshDualSliderTickData();
            FireStepSizeTogglePropertyChangeNotifications();
        }

        /// <summary>
        /// Applies changes to both aids from here only when viewing binaurally and at least one aid
        /// lacks ear-to-ear communication. For example, a binaural view with one aid lacking E2E
        /// returns true, a binaural view with both E2E-capable returns false, and the left or right
        /// view always returns false.
        /// </summary>
        protected override bool ShouldApplyChangesBinaurally()
        {
            if (CurrentSide == FittingSide.Binaural)
            {
                return !Instruments.All(fi => fi.VirtualHearingAid.SupportsE2ECommunication());
            }

            return false;
        }

        /// <summary>
        /// Returns the reserve output adjustment for the instrument's side; the adjustment is null
        /// when that side has no feature.
        /// </summary>
        private AdjustmentInfo<int> GetReserveOutputAdjustment(IFittingInstrument fi)
        {
            var reserveOutputAdjustment = _tinnitusFeatures[fi.Side]?.ReserveOutput;

            // Builds "label: direction" text; direction is Increasing only when the new value is
            // greater, so equal values read Decreasing. For example, moving from 3 to 5 gives the
            // reserve output label followed by Increasing.
            Func<int, int, string> buildReserveOutputChangeMessage = (newReserveOutput, oldReserveOutput) => string.Format(CultureInfo.CurrentCulture,
                                                                                                  "{0}: {1}",
                                                                                                  UITranslator.GetString(ProFitStringKeys.TinnitusSlider_ReserveOutput),
                                                                                                  newReserveOutput > oldReserveOutput ? UITranslator.GetString(ProFitStringKeys.Increasing) : UITranslator.GetString(ProFitStringKeys.Decreasing));

            // Logged under the same tinnitus relief session note as attenuation limit, with an
            // extra null argument.
            return CreateAdjustmentInfo(reserveOutputAdjustment, buildReserveOutputChangeMessage, SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.TinnitusRelief
                                                                                                                        , null));
        }

        /// <summary>
        /// Same pattern as reserve output, using the attenuation limit label and the same tinnitus
        /// relief session note.
        /// </summary>
        private AdjustmentInfo<int> GetAttenuationLimitAdjustment(IFittingInstrument fi)
        {
            var attenuationLimitAdjustment = _tinnitusFeatures[fi.Side]?.AttenuationLimit;

            Func<int, int, string> buildAttenuationLimitChangeMessage = (newAttenuationLimit, oldAttenuationLimit) => string.Format(CultureInfo.CurrentCulture,
                                                                                                  "{0}: {1}",
                                                                                                  UITranslator.GetString(ProFitStringKeys.TinnitusSlider_AttenuationLimit),
                                                                                                  newAttenuationLimit > oldAttenuationLimit ? UITranslator.GetString(ProFitStringKeys.Increasing) : UITranslator.GetString(ProFitStringKeys.Decreasing));

            return CreateAdjustmentInfo(attenuationLimitAdjustment, buildAttenuationLimitChangeMessage, SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.TinnitusRelief));
        }

        /// <summary>
        /// Step size uses a fixed undo text from the step-size label rather than a
        /// direction-dependent message, and logs its own session note.
        /// </summary>
        private AdjustmentInfo<int> GetStepSizeAdjustment(IFittingInstrument fi)
        {
            var stepSizeAdjustment = _tinnitusFeatures[fi.Side]?.StepSize;

            return CreateAdjustmentInfo(stepSizeAdjustment, new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.TinnitusSlider_StepSize), false, UndoTextTypeOption.UseBaseText), SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.TinnitusStepSize));
        }

        /// <summary>
        /// Determine if the specified change should be canceled due to not all presets supporting the current Tinnitus level
        /// </summary>
        /// <param name="side">The side tinnitus level is being adjusted on</param>
        /// <param name="position">The position of which the Tinnitus level is changing to</param>
        /// <param name="presetIndex">The index of the preset the user is performing the level changing on, if applicable</param>
        /// <returns>True if the change should be canceled, false otherwise</returns>
        private bool ShouldCancelReserveOutputChange(FittingSide side, int position, int? presetIndex)
        {
            // Checks both ears when the fitting supports both and tinnitus is linked to the other
            // side, because a linked change reaches both aids; otherwise only the side being
            // adjusted is examined.
            var fittingSide = (SupportedSide == FittingSide.Binaural && IsTinnitusLinkedForTheOtherSide(side.ToSide())) ?
                FittingSide.Binaural :
                side;

            Pair<IEnumerable<int>> presetsWhereResponseWouldBeAffectedByChange = new();
            // Collects the sides whose stimulus would be affected; its Side value is passed to the
            // prompt.
            SideHelper sidesThatRequireFlatten = new();

            foreach (var dormerex2Side in fittingSide.GetDormerex2SingleSideIterator())
            {
                // A null maximum makes the comparison below false, so such a side never needs
                // flattening.
                var max = _tinnitusFeatures[dormerex2Side].GetMaximumReserveOutputPositionNotAffectingTinnitusStimulusLevel();
                // A side qualifies only when the target position is above its maximum. For
                // example, with a maximum of 3, moving to 5 flags the side and records its
                // affected presets, while moving to 3 does not.
                if (max < position)
                {
                    presetsWhereResponseWouldBeAffectedByChange[dormerex2Side] = _tinnitusFeatures[dormerex2Side]
                        .GetPresetsWhereResponseWouldBeAffectedIfReserveOutputWereSetToASpecificPosition(position);

                    sidesThatRequireFlatten.Add(dormerex2Side);
                }
            }
            
            // No affected side means the move proceeds without any prompt.
            if (sidesThatRequireFlatten.IsNone)
            {
                return false;
            }

            // only need to cancel the operation if the user hasn't confirmed
            var cancel = !PromptToFlattenResponse.PromptUserToFlattenResponseForTinnitus(sidesThatRequireFlatten.Side,
                                                                                         presetsWhereResponseWouldBeAffectedByChange);
            // On cancel, the ticks are rebuilt from the still-selected choices so the slider goes
            // back to its previous position.
            if (cancel)
            {
                RefreshDualSliderTickData();
            }

            return cancel;
        }

        /// <summary>
        /// Reads the user-controls feature from the instrument at the given side. Linking holds if
        /// that feature enables the other-side E2E tinnitus level, if an E2E user control is set,
        /// or if changes are applied binaurally.
        /// </summary>
        private bool IsTinnitusLinkedForTheOtherSide(Side thisSide)
        {
            var otherSideUserControlsFeature = Instruments[thisSide].VirtualHearingAid.GetComponent<IUserControlsFeature>();

            return otherSideUserControlsFeature.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.TinnitusLevel) || otherSideUserControlsFeature.IsUserControlEarToEarSet(UserControlFunctionType.E2E) || ShouldApplyChangesBinaurally();
        }

        /// <summary>
        /// Enablement feeds both the bound enabled flags and CanSetStepSize, so both are re-raised.
        /// </summary>
        private void StepSize_EnabledChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(RightStepSizeEnabled));
            OnPropertyChanged(nameof(LeftStepSizeEnabled));
            FireStepSizeTogglePropertyChangeNotifications();
        }

        /// <summary>
        /// Ignores change events that arrive while inactive, since the tick data would then be null
        /// anyway.
        /// </summary>
        private void SliderAdjustmentOnPositionChanged(object sender, EventArgs e)
        {
            if (IsActive)
            {
                RefreshAdjustmentViewModels();
            }
        }

        /// <summary>
        /// The casts rely on the commands being CommandBase; reading the properties also creates
        /// the commands lazily on first use.
        /// </summary>
        internal void FireStepSizeTogglePropertyChangeNotifications()
        {
            ((CommandBase)StepSizeSmallCommand).FireCanExecuteChanged();
            ((CommandBase)StepSizeLargeCommand).FireCanExecuteChanged();
        }

        #region Update to DualSlider Held Here
        /// <summary>
        /// Builds tick lists from the enabled choices of each existing adjustment. Every list stays
        /// null when the view is inactive.
        /// </summary>
        internal void RefreshDualSliderTickData()
        {
            List<DualSliderTickData> rightReserveTicks = null;
            List<DualSliderTickData> rightAttenuationTicks = null;
            List<DualSliderTickData> leftReserveTicks = null;
            List<DualSliderTickData> leftAttenuationTicks = null;

            if (IsActive)
            {
                if (ReserveOutput?.RightAdjustment != null)
                {
                    var maxPositionNotAffectingTinnitusRight = _tinnitusFeatures.Right.GetMaximumReserveOutputPositionNotAffectingTinnitusStimulusLevel();

                    rightReserveTicks = new List<DualSliderTickData>();
                    // Only enabled choices become ticks, so disabled positions are not shown on
                    // the slider.
                    foreach (var choice in (ReserveOutput.RightAdjustment as NGIOptionAdjustmentViewModel<int>).AvailableChoices.Where(choice => choice.IsEnabled))
                    {
                        // A reserve tick uses the alternate template only when the maximum exists
                        // and the choice lies above it. For example, with a maximum of 4, ticks at
                        // positions 5 and 6 are alternate and position 4 is not.
                        // SelectOnDragReleaseOnly makes selection happen on release rather than on
                        // every drag step.
                        rightReserveTicks.Add(new DualSliderTickData
                            {
                                Label = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.GenericValueChoice), choice.Name),
                                Selected = choice.IsSelected,
                                Param = choice,
                                SelectOnDragReleaseOnly = true,
                                UseAlternateTickTemplate = choice.Position > maxPositionNotAffectingTinnitusRight && maxPositionNotAffectingTinnitusRight.HasValue
                            });
                    }
                }

                if (AttenuationLimit?.RightAdjustment != null)
                {
                    rightAttenuationTicks = new List<DualSliderTickData>();
                    // Attenuation ticks never use the alternate template, since the stimulus limit
                    // applies only to reserve output.
                    foreach (var choice in (AttenuationLimit.RightAdjustment as NGIOptionAdjustmentViewModel<int>).AvailableChoices.Where(choice => choice.IsEnabled))
                    {
                        rightAttenuationTicks.Add(new DualSliderTickData
                            {
                                Label = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.GenericValueChoice), choice.Name),
                                Selected = choice.IsSelected,
                                Param = choice,
                                SelectOnDragReleaseOnly = true,
                                UseAlternateTickTemplate = false
                            });
                    }
                }

                // Left side repeats the right-side logic with the left feature's maximum.
                if (ReserveOutput?.LeftAdjustment != null)
                {
                    leftReserveTicks = new List<DualSliderTickData>();
                    var maxPositionNotAffectingTinnitusLeft = _tinnitusFeatures.Left.GetMaximumReserveOutputPositionNotAffectingTinnitusStimulusLevel();

                    foreach (var choice in (ReserveOutput.LeftAdjustment as NGIOptionAdjustmentViewModel<int>).AvailableChoices.Where(choice => choice.IsEnabled))
                    {
                        leftReserveTicks.Add(new DualSliderTickData
                        {
                            Label = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.GenericValueChoice), choice.Name),
                            Selected = choice.IsSelected,
                            Param = choice,
                            SelectOnDragReleaseOnly = true,
                            UseAlternateTickTemplate = choice.Position > maxPositionNotAffectingTinnitusLeft && maxPositionNotAffectingTinnitusLeft.HasValue
                        });
                    }
                }

                if (AttenuationLimit?.LeftAdjustment != null)
                {
                    leftAttenuationTicks = new List<DualSliderTickData>();
                    foreach (var choice in (AttenuationLimit.LeftAdjustment as NGIOptionAdjustmentViewModel<int>).AvailableChoices.Where(choice => choice.IsEnabled))
                    {
                        leftAttenuationTicks.Add(new DualSliderTickData
                        {
                            Label = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.GenericValueChoice), choice.Name),
                            Selected = choice.IsSelected,
                            Param = choice,
                            SelectOnDragReleaseOnly = true,
                            UseAlternateTickTemplate = false
                        });
                    }
                }
            }

            // Assigned together, then notified once, so bindings never see a mix of old and new
            // lists.
            RightReserveOutputOptions = rightReserveTicks;
            RightAttenuationLimitOptions = rightAttenuationTicks;

            LeftReserveOutputOptions = leftReserveTicks;
            LeftAttenuationLimitOptions = leftAttenuationTicks;

            FireDualSliderPropertyChangeNotifications();
        }

        /// <summary>
        /// Also raises the range labels, gap widths and step-size flags, since all of them derive
        /// from the same composites that just changed.
        /// </summary>
        internal void FireDualSliderPropertyChangeNotifications()
        {
            OnPropertyChanged(nameof(RightReserveOutputOptions));
            OnPropertyChanged(nameof(RightAttenuationLimitOptions));
            OnPropertyChanged(nameof(LeftReserveOutputOptions));
            OnPropertyChanged(nameof(LeftAttenuationLimitOptions));

            OnPropertyChanged(nameof(LeftGapBetweenTicks));
            OnPropertyChanged(nameof(RightGapBetweenTicks));
            OnPropertyChanged(nameof(RightRangeLabel));
            OnPropertyChanged(nameof(LeftRangeLabel));
            OnPropertyChanged(nameof(IsLeftStepSizeSmall));
            OnPropertyChanged(nameof(IsLeftStepSizeLarge));
            OnPropertyChanged(nameof(IsRightStepSizeSmall));
            OnPropertyChanged(nameof(IsRightStepSizeLarge));
            OnPropertyChanged(nameof(LeftStepSizeEnabled));
            OnPropertyChanged(nameof(RightStepSizeEnabled));
        }
        #endregion

        #region Values Shared by Left and Right DualSlider
        public string RightRangeLabel => GetRangeLabelsForSide(FittingSide.Right);

        public string LeftRangeLabel => GetRangeLabelsForSide(FittingSide.Left);

        /// <summary>
        /// Produces a combined label only when both attenuation limit and reserve output exist for
        /// the side; if either is missing, an empty string is returned. Attenuation comes first and
        /// reserve second in the format arguments.
        /// </summary>
        private string GetRangeLabelsForSide(FittingSide side)
        {
            var attenuationLabel = string.Empty;
            var reserveLabel = string.Empty;

            if (AttenuationLimit?.AdjustmentForSide(side) != null)
            {
                attenuationLabel = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.GenericValueChoice), AttenuationLimit.AdjustmentForSide(side).SelectedChoice.Name);
            }

            if (ReserveOutput?.AdjustmentForSide(side) != null)
            {
                reserveLabel = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.GenericValueChoice), ReserveOutput.AdjustmentForSide(side).SelectedChoice.Name);
            }

            if (string.IsNullOrWhiteSpace(attenuationLabel) || string.IsNullOrWhiteSpace(reserveLabel))
            {
                return string.Empty;
            }

            return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.TinnitusSlider_RangeWithParams), attenuationLabel, reserveLabel);
        }

        /// <summary>
        /// Small means the selected choice's position equals StepSizePosition.Small; a missing
        /// adjustment gives false.
        /// </summary>
        public bool IsRightStepSizeSmall => (StepSize?.RightAdjustment != null && (StepSize.RightAdjustment as NGIOptionAdjustmentViewModel<int>).SelectedChoice.Position == (int)StepSizePosition.Small);
        public bool IsLeftStepSizeSmall => (StepSize?.LeftAdjustment != null && (StepSize.LeftAdjustment as NGIOptionAdjustmentViewModel<int>).SelectedChoice.Position == (int)StepSizePosition.Small);

        public bool RightStepSizeEnabled => StepSize?.RightAdjustment?.IsEnabled == true;
        public bool LeftStepSizeEnabled => StepSize?.LeftAdjustment?.IsEnabled == true;

        /// <summary>
        /// Large is simply not small, so it is also true when no step-size adjustment exists for
        /// that side.
        /// </summary>
        public bool IsRightStepSizeLarge => !IsRightStepSizeSmall;
        public bool IsLeftStepSizeLarge => !IsLeftStepSizeSmall;

        /// <summary>
        /// Tick spacing follows the step size: 5 when small, 10 otherwise, including when the
        /// adjustment is missing.
        /// </summary>
        public double LeftGapBetweenTicks => IsLeftStepSizeSmall ? 5 : 10;
        public double RightGapBetweenTicks => IsRightStepSizeSmall ? 5 : 10;

        private DelegateCommand _reserveOutputValueChangedCommand;
        /// <summary>
        /// The command parameter must be a DualSliderTickData whose Param is the choice it was
        /// built from. Selecting that choice changes the adjustment, and the ticks are then rebuilt
        /// to show the new selection.
        /// </summary>
        public DelegateCommand ReserveOutputValueChangedCommand =>
            _reserveOutputValueChangedCommand ?? (_reserveOutputValueChangedCommand = new DelegateCommand(o =>
            {
                ((NGIOptionAdjustmentChoice<int>)((DualSliderTickData)o).Param).IsSelected = true;
                RefreshDualSliderTickData();
            }));

        private DelegateCommand _attenuationLimitValueChangedCommand;
        public DelegateCommand AttenuationLimitValueChangedCommand =>
            _attenuationLimitValueChangedCommand ?? (_attenuationLimitValueChangedCommand = new DelegateCommand(o =>
            {
                ((NGIOptionAdjustmentChoice<int>)((DualSliderTickData)o).Param).IsSelected = true;
                RefreshDualSliderTickData();
            }));

        /// <summary>
        /// Position values compared against each option choice's Position when reading or setting
        /// the step size.
        /// </summary>
        public enum StepSizePosition
        {
            Small = 2,
            Big = 4
        }

        private DelegateCommand _stepSizeSmallCommand;
        public DelegateCommand StepSizeSmallCommand => _stepSizeSmallCommand ?? (_stepSizeSmallCommand = CreateSetStepSizeCommand(StepSizePosition.Small));

        private DelegateCommand _stepSizeLargeCommand;
        public DelegateCommand StepSizeLargeCommand => _stepSizeLargeCommand ?? (_stepSizeLargeCommand = CreateSetStepSizeCommand(StepSizePosition.Big));

        /// <summary>
        /// The command parameter must be a FittingSide, both for execution and for the can-execute
        /// check.
        /// </summary>
        private DelegateCommand CreateSetStepSizeCommand(StepSizePosition stepSize)
        {
            return new DelegateCommand(parameter =>
            {
                SetStepSize((FittingSide)parameter, stepSize);
            },
                            parameter => CanSetStepSize((FittingSide)parameter));
        }

        /// <summary>
        /// First throws if the side has no choice at the requested position; after selecting, the
        /// ticks and flags are rebuilt.
        /// </summary>
        private void SetStepSize(FittingSide side, StepSizePosition stepSize)
        {
            (StepSize.AdjustmentForSide(side) as NGIOptionAdjustmentViewModel<int>).AvailableChoices.First(choice => choice.Position == (int)stepSize).IsSelected = true;
            RefreshDualSliderTickData();
        }

        /// <summary>
        /// Allows toggling only when the side's step size is enabled and its position map has more
        /// than one entry. For example, a map with a single position disables both step-size
        /// commands.
        /// </summary>
        private bool CanSetStepSize(FittingSide side)
        {
            var stepSize = _tinnitusFeatures[side]?.StepSize;

            return stepSize?.Enabled == true && (stepSize?.PositionMap.Count ?? 0) > 1;
        }
        #endregion
    }
}
