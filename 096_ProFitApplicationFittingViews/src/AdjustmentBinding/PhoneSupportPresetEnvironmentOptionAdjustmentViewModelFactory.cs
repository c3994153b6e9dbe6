/*
 * Builds the view models and mediators for a preset's environment option adjustment when phone or
 * CROS support child adjustments are involved, on top of the preset environment factory.
 * CreateOptionAdjustmentViewModel makes one view model per side and stores a per-side callback in
 * RecalculateChildren. When run, that callback asks the adjustment for a child adjustment for each
 * available choice and attaches a child view model driven by a sub option mediator.
 * GetMergedChildAdjustment later combines the per-side child view models for one choice into a
 * binaural view model, or returns the single side's one. The CROS transmitter side decides whose
 * choices are shown, and the phone streaming state of the parent presets is handed to every sub
 * option mediator; child view models exist only after the stored callback has run.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    /// <summary>
    /// This class supports the display of the Cros/Phone Support and Phone Streaming adjustments.
    /// It returns a mediator for the environment adjustments depending on the current side, and creates
    /// the sub option mediators for the child adjustments (phone offsets, phone support and Cros support)
    /// of each choice, taking into account whether one side is in phone streaming transmitter mode.
    /// </summary>
    internal class PhoneSupportPresetEnvironmentOptionAdjustmentViewModelFactory : PresetEnvironmentOptionAdjustmentViewModelFactory
    {
        #region Fields
        /// <summary>
        /// Signature of the deferred child-building step stored per side in RecalculateChildren.
        /// </summary>
        public delegate void PostAdjustmentCreation();
        /// <summary>
        /// Filled by CreateOptionAdjustmentViewModel, indexed by the instrument's side; invoking an
        /// entry rebuilds the child view models for that side's choices.
        /// </summary>
        public Pair<PostAdjustmentCreation> RecalculateChildren = new Pair<PostAdjustmentCreation>();
        /// <summary>
        /// Passed to CreateChildAdjustment and used to choose the mediator type; only Binaural can
        /// get the unfiltered phone support mediator.
        /// </summary>
        private readonly FittingSide _currentSide;
        #endregion Fields

        #region Constructors
        public PhoneSupportPresetEnvironmentOptionAdjustmentViewModelFactory(FittingSide currentSide,
            IReadOnlyPair<IFittingInstrument> fittingInstruments, Pair<int?> parentMemoryIndexes, IServiceProvider serviceProvider)
            : base(fittingInstruments, parentMemoryIndexes, serviceProvider)
        {
            _currentSide = currentSide;
        }
        #endregion Constructors

        #region Internal properties
        /// <summary>
        /// When true, CreateOptionAdjustmentMediator returns the filtered mediator even when the
        /// current side is Binaural.
        /// </summary>
        internal bool ArePhoneOffsetsFilteredOut { get; set; }
        /// <summary>
        /// Left or Right makes MergeChoices show only that side's choices; any other value keeps
        /// the base merge.
        /// </summary>
        internal FittingSide CrosTransmitterSide { get; set; }
        #endregion Internal properties
        #region Protected methods
        /// <summary>
        /// Merge choices for Phone Support.
        /// </summary>
        protected override IEnumerable<NGIOptionAdjustmentChoice<EnvironmentName>> MergeChoices(
            IEnumerable<NGIOptionAdjustmentChoice<EnvironmentName>> rightChoices,
            IEnumerable<NGIOptionAdjustmentChoice<EnvironmentName>> leftChoices)
        {
            // With a CROS transmitter on one side only its choices are offered, e.g. transmitter
            // Left returns leftChoices as they are and ignores rightChoices.
            if (CrosTransmitterSide == FittingSide.Left)
            {
                return leftChoices;
            }

            if (CrosTransmitterSide == FittingSide.Right)
            {
                return rightChoices;
            }

            return base.MergeChoices(rightChoices, leftChoices);
        }
        #endregion Protected methods

        #region Private properties
        /// <summary>
        /// Combines per-side results with the pair's Either helper; a side counts as streaming only
        /// if it has a parent preset index and its audio input feature preset has ear-to-ear phone
        /// streaming at Transmitter. Recomputed on every read, so each sub mediator receives the
        /// state at the moment it is created.
        /// </summary>
        private bool IsSetToPhoneStreaming => ParentPresetIndexes.Either((presetIdx, side) =>
                                            {
                                                if (presetIdx.HasValue == false)
                                                {
                                                    return false;
                                                }
                                                var audioInput = PresetUtils.GetAudioInputFeaturePreset(FittingInstruments[side].VirtualHearingAid, presetIdx.Value);
                                                // A missing audio input preset or streaming mode
                                                // gives null here, which does not equal Transmitter,
                                                // so that side yields false.
                                                var result = audioInput?.Ear2EarPhoneStreamingMode?.Position ==
                                                       PhoneStreamingMode.Transmitter;
                                                return result;
                                            });
        #endregion Private properties
        #region Private methods

        /// <summary>
        /// Adds nothing unless the adjustment provides child adjustments. For each available choice
        /// a child is created from the position, the factory's current side and whether the
        /// mediator reports the other side also holds this choice; a null child leaves that choice
        /// without a sub adjustment.
        /// </summary>
        private void AddSubAdjustmentsIfApplicable(int presetIndex, OptionAdjustmentMediator<EnvironmentName> mediator, FittingSide side,
            IAdjustment<EnvironmentName> adjustment, PresetEnvironmentOptionAdjustmentViewModel adjustmentVM)
        {
            if (adjustment is IChildFittingAdjustmentProvider environmentAdjustmentMemory)
            {
                foreach (OptionAdjustmentChoice<EnvironmentName> choice in adjustmentVM.AvailableChoices)
                {
                    //Prepare relevant adjustments
                    var otherSideContainsChoice = mediator.DoesOtherSideContainThisChoice(choice);
                    IAdjustment<EnvironmentName> childAdjustment = environmentAdjustmentMemory.CreateChildAdjustment(
                        choice.Position, _currentSide, otherSideContainsChoice);
                    if (childAdjustment != null)
                    {
                        // Only this side's entry is filled, so the sub mediator starts from a
                        // single-sided pair.
                        var childAdjustmentInfo = new Pair<AdjustmentInfo<EnvironmentName>>();
                        switch (childAdjustment)
                        {
                            // CROS support children keep their undo text and record session notes
                            // as PhoneSupport for this preset; every other child type gets empty
                            // undo text and no session notes details.
                            case CrosSupportAdjustment crosSupport:
                                childAdjustmentInfo[side] =
                                    new AdjustmentInfo<EnvironmentName>(crosSupport, crosSupport.UndoText, SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.PhoneSupport, presetIndex));
                                break;
                            default:
                                childAdjustmentInfo[side] = new AdjustmentInfo<EnvironmentName>(childAdjustment, string.Empty);
                                break;
                        }
                        var subOptionMediator =
                            CreateSubOptionMediator(mediator, childAdjustmentInfo, choice.Position, presetIndex);
                        // The child view model uses default tooltips and keeps choices in the
                        // order it receives them.
                        choice.ChildAdjustment = new PresetEnvironmentOptionAdjustmentViewModel(presetIndex, subOptionMediator, side,
                           childAdjustment, ToolTipSource.Default, (IEnumerable<NGIOptionAdjustmentChoice<EnvironmentName>> choices) => choices);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the view model with SortChoices and stores a closure capturing this mediator,
        /// adjustment and view model so the children can be built later; a second call for the same
        /// side replaces the earlier callback.
        /// </summary>
        public override OptionAdjustmentViewModel<EnvironmentName> CreateOptionAdjustmentViewModel(IFittingInstrument fi,
            OptionAdjustmentMediator<EnvironmentName> mediator, AdjustmentInfo<EnvironmentName> adjustmentInfo)
        {
            var vm = new PresetEnvironmentOptionAdjustmentViewModel(adjustmentInfo.PresetIndex,
                mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment,
                ChoiceToolTipSource, SortChoices);
            RecalculateChildren[fi.Side] = () =>
            {
                AddSubAdjustmentsIfApplicable(adjustmentInfo.PresetIndex, mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment, vm);
            };
            return vm;
        }
        /// <summary>
        /// Only the Binaural case with phone offsets not filtered out gets the unfiltered mediator;
        /// both mediator types copy the current IsNameMediated value.
        /// </summary>
        public override OptionAdjustmentMediator<EnvironmentName> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally,
                                                                                                 Pair<AdjustmentInfo<EnvironmentName>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            if (!ArePhoneOffsetsFilteredOut && _currentSide == FittingSide.Binaural)
            {
                return new PhoneSupportPresetOptionAdjustmentMediator(applyChangesBinaurally, FittingInstruments,
                mediatedAdjustmentInfos, ParentPresetIndexes, eventTransactionManager, ServiceProvider, CancelPositionChangeFunc)
                {
                    IsNameMediated = IsNameMediated
                };
            }
            return new PhoneSupportFilteredPresetOptionAdjustmentMediator(applyChangesBinaurally, FittingInstruments,
                                   mediatedAdjustmentInfos, ParentPresetIndexes, eventTransactionManager, ServiceProvider, CancelPositionChangeFunc)
            {
                IsNameMediated = IsNameMediated
            };
        }

        /// <summary>
        /// Collects each side's child view model for the choice at position. If both sides have
        /// one, a new sub mediator over the lowest parent preset index backs a binaural view model
        /// whose choices go through MergeChoices, so the CROS transmitter rule applies, and are
        /// sorted by position. If one side has one, that side's own child is returned; if neither
        /// does, null.
        /// </summary>
        protected override NGIOptionAdjustmentViewModel<EnvironmentName> GetMergedChildAdjustment(Pair<OptionAdjustmentViewModel<EnvironmentName>> optionContexts,
                                                                                  OptionAdjustmentMediator<EnvironmentName> parentMediator, EnvironmentName position)
        {
            NGIOptionAdjustmentViewModel<EnvironmentName> mergedChildAdjustment = null;
            var suboptionContext = new Pair<OptionAdjustmentViewModel<EnvironmentName>>();
            var childAdjustmentInfos = new Pair<AdjustmentInfo<EnvironmentName>>();
            foreach (PRINOZO.Common.ComponentFramework.Data.Side singleSide in SideHelper.BinauralSingleSideIterator)
            {
                // A missing choice, or a child that is not an OptionAdjustmentViewModel, leaves
                // that side empty.
                var optionContext = optionContexts.GetValue(singleSide).AvailableChoices.FirstOrDefault(o => Equals(o.Position, position))?.ChildAdjustment as OptionAdjustmentViewModel<EnvironmentName>;
                if (optionContext != null)
                {
                    suboptionContext[singleSide] = optionContext;
                    childAdjustmentInfos[singleSide] = new AdjustmentInfo<EnvironmentName>(optionContext.OptionAdjustment,string.Empty);
                }
            }
            if (suboptionContext.SupportedSide == FittingSide.Binaural)
            {
                // Minimum of the non-null parent indexes, e.g. right 3 and left 1 gives 1.
                var presetIndex = ParentPresetIndexes.Where(x => x.HasValue).Min().Value;
                var subOptionMediator = CreateSubOptionMediator(parentMediator, childAdjustmentInfos, position, presetIndex);
                // The new mediator is given the existing per-side child view models rather than
                // new ones.
                subOptionMediator.AdjustmentViewModels.Right = suboptionContext.Right;
                subOptionMediator.AdjustmentViewModels.Left = suboptionContext.Left;
                mergedChildAdjustment = new BinauralOptionAdjustmentViewModel<EnvironmentName>(subOptionMediator, suboptionContext.Right,
                    suboptionContext.Left,MergeChoices, (IEnumerable<NGIOptionAdjustmentChoice<EnvironmentName>> choices) => choices.OrderBy(choice => choice.Position), null);
            }
            else if (childAdjustmentInfos.SupportedSide.IsSingleSide())
            {
                // Both pairs are filled together in the loop above, so their supported side
                // matches and this index finds a view model.
                mergedChildAdjustment = suboptionContext[childAdjustmentInfos.SupportedSide];
            }

            return mergedChildAdjustment;
        }
        /// <summary>
        /// Chooses the mediator class from the child adjustment's runtime type, using the left info
        /// when present and otherwise the right. Each mediator gets the parent mediator, the event
        /// transaction manager from the service provider, and the phone streaming flag read at this
        /// moment.
        /// </summary>
        private PhoneSubOptionAdjustmentMediator CreateSubOptionMediator(OptionAdjustmentMediator<EnvironmentName> mediator,
            Pair<AdjustmentInfo<EnvironmentName>> childAdjustmentInfos, EnvironmentName position, int presetIndex)
        {
            var childAdjustmentInfo =
                childAdjustmentInfos.GetValue(FittingSide.Left) ?? childAdjustmentInfos.GetValue(FittingSide.Right);
            var eventTransactionManager = (IEventTransactionManager)ServiceProvider.GetService(typeof(IEventTransactionManager));
            switch (childAdjustmentInfo.Adjustment)
            {
                case PhoneOffsetAdjustmentProxy _:

                    return new PhoneSubOptionAdjustmentMediator(mediator, childAdjustmentInfos,
                        FittingInstruments, eventTransactionManager, position, presetIndex, IsSetToPhoneStreaming)
                    {
                    };

                case PhoneSupportAdjustment _:
                    return new PhoneSideAndStreamingSubAdjustmentProxyMediator(mediator, childAdjustmentInfos,
                        FittingInstruments, eventTransactionManager, position, presetIndex, IsSetToPhoneStreaming)
                    {
                    };

                case CrosSupportAdjustment _:
                    return new CrosSubAdjustmentProxyMediator(mediator, childAdjustmentInfos,
                        FittingInstruments, eventTransactionManager, position, presetIndex, IsSetToPhoneStreaming)
                    {
                    };

                default:
                    // Any other child adjustment type throws, so a new child kind needs its own
                    // case here.
                    throw new Exception("New child adjustment type. Add one!");
            }
        }
        #endregion Private methods
    }
}
