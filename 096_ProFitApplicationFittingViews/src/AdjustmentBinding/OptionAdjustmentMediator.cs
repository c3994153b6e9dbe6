/*
 * Connects a pair of per-ear option adjustments to their choice view models and applies, checks
 * and previews positions for the left, right or both ears. A selection goes SetSelected →
 * LowestLevelSetSelected, which builds a session-notes transaction context, finds each side's
 * matching choice and sets the position inside a binaural or monaural event transaction. Choices
 * come from AdjustmentViewModels, so positions can be set per side only after those view models
 * are assigned. The phone mediators read selection state from a parent mediator. They route
 * selection and preview to that parent by swapping its ApplyChangesBinaurally delegate around the
 * forwarded call.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.Framework.Utils;

using ProFitStringEnums;


namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    /// <summary>
    /// Generic over the position type T. ApplyChangesBinaurally is a delegate read at call time, so
    /// callers can change it between calls and the next selection or preview follows the new value.
    /// </summary>
    public class OptionAdjustmentMediator<T> 
    {
        #region Fields…

        protected readonly SessionNotesAdjustmentDetails _sessionNotesDetails;
        protected readonly IEventTransactionManager _eventTransactionManager;
        protected readonly CancelPositionChangeFunc<T> _cancelPositionChangeFunc;
        /// <summary>
        /// Both sides start as null. Until view models are assigned, GetChoiceFromPosition finds
        /// nothing and DoesOtherSideContainThisChoice returns false.
        /// </summary>
        internal IPair<OptionAdjustmentViewModel<T>> AdjustmentViewModels { get; } = new Pair<OptionAdjustmentViewModel<T>>(null, null);

        #endregion

        #region Constructor…

        /// <summary>
        /// Either side's AdjustmentInfo may be null. That side then gets a null adjustment and
        /// preset index 0. The undo text delegate and session-notes details come from the right
        /// info and fall back to the left.
        /// </summary>
        public OptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<T>> optionAdjustmentInfos, IEventTransactionManager eventTransactionManager, CancelPositionChangeFunc<T> cancelPositionChangeFunc = null)
        {
            _eventTransactionManager = eventTransactionManager.ThrowIfNull(nameof(eventTransactionManager));
            ApplyChangesBinaurally = applyChangesBinaurally.ThrowIfNull(nameof(applyChangesBinaurally));
            optionAdjustmentInfos.ThrowIfNull(nameof(optionAdjustmentInfos));

            OptionAdjustments = new Pair<IAdjustment<T>>(optionAdjustmentInfos.Left?.Adjustment, optionAdjustmentInfos.Right?.Adjustment);
            AdjustmentPresetIndexes = new Pair<int>(optionAdjustmentInfos.Left?.PresetIndex ?? 0, optionAdjustmentInfos.Right?.PresetIndex ?? 0);
            _cancelPositionChangeFunc = cancelPositionChangeFunc;

            GetUndoText = optionAdjustmentInfos.Right?.GetUndoText ?? optionAdjustmentInfos.Left?.GetUndoText;
            _sessionNotesDetails = optionAdjustmentInfos.Right?.SessionNotesDetails ?? optionAdjustmentInfos.Left?.SessionNotesDetails;
        }

        #endregion Constructor

        #region Properties…

        internal Func<bool> ApplyChangesBinaurally { get; set; }
        internal IsSelectedBinauralLogic IsSelectedBinauralLogic { get; set; }
        protected internal Pair<IAdjustment<T>> OptionAdjustments { get; }
        protected internal Pair<int> AdjustmentPresetIndexes { get; }
        public FittingSide SelectionPreviewedSide { get; set; }
        public T SelectionPreviewedPosition { get; set; }
        #endregion Properties

        #region Events…

        public event EventHandler<SideEventArgs> SelectionPreviewedPositionChanged;
        public event EventHandler SelectionPreviewedSideChanged;

        #endregion Events

        #region Methods…

        /// <summary>
        /// Returns null here; the phone subclass maps display names to group titles.
        /// </summary>
        internal virtual string GetGroupName(string name)
        {
            return null;
        }
        /// <summary>
        /// The choice's side comes from the non-generic IOptionAdjustmentChoice interface.
        /// Positions on the opposite side's view model are compared with Equals.
        /// </summary>
        internal bool DoesOtherSideContainThisChoice(NGIOptionAdjustmentChoice<T> choice)
        {
            var otherSideSelection = AdjustmentViewModels[((IOptionAdjustmentChoice)choice).Side.OtherSide()];
            if (otherSideSelection == null)
            {
                return false;
            }
            else
            {
                return otherSideSelection.AvailableChoices.Any(other => other.Position.Equals(choice.Position));
            }
        }

        /// <summary>
        /// Called as (new position, old position) by CalculateUndoText.
        /// </summary>
        protected Func<T, T, string> GetUndoText { get; }
        
        /// <summary>
        /// The context is built before any position changes, so its undo text records the position
        /// held before the set.
        /// </summary>
        protected virtual void LowestLevelSetSelected(FittingSide side, T position)
        {
            var eventTransactionContext = CreateEventTransactionContext(side, position);
            // A binaural request or binaural mode only takes this branch if
            // CanBeSelectedBinaurally accepts the position. Otherwise control falls through to the
            // per-side loop below.
            if (ApplyChangesBinaurally() || side == FittingSide.Binaural)
            {
                if (CanBeSelectedBinaurally(position))
                {
                    // One binaural transaction wraps the sets on both ears, so they are grouped
                    // together.
                    using (_eventTransactionManager.CreateBinauralEventTransaction(eventTransactionContext))
                    {
                        // Set the position
                        foreach (var singleSide in NGConvertUtils.GetDormerex2SingleSideIterator(FittingSide.Binaural))
                        {
                            var choice = GetChoiceFromPosition(singleSide, position);
                            OptionAdjustments[singleSide].TrySetPosition(choice.Position);
                        }
                    }
                    // Returning here keeps the monaural loop below from setting the position a
                    // second time.
                    return;
                }
            }

            // Each side is set only if its choice exists and is enabled on both the adjustment and
            // the position map. A side that fails is skipped without an error.
            foreach (var singleSide in NGConvertUtils.GetDormerex2SingleSideIterator(side))
            {
                var choice = GetChoiceFromPosition(singleSide, position);
                if (ChoiceCanBeSelected(singleSide, choice) && OptionAdjustments[singleSide] != null)
                {
                    using (_eventTransactionManager.CreateMonauralEventTransaction(eventTransactionContext, singleSide))
                    {
                        var otherSideAdjustment = OptionAdjustments[singleSide.OtherSide()];
                        // The other side's position is captured before the set. The check after
                        // the set can then tell whether setting this side also moved the other
                        // one.
                        T otherOldPosition = default(T);
                        if (otherSideAdjustment != null)
                        {
                            otherOldPosition = (T)otherSideAdjustment.Position;
                        }
                        OptionAdjustments[singleSide].TrySetPosition(choice.Position);
                        
                        // If the other ear changed during the set and now holds the requested
                        // position, the adjustments are linked. The session note is then
                        // relabelled as binaural so it matches what happened on both ears.
                        if (otherSideAdjustment != null
                            && !object.Equals(otherOldPosition, otherSideAdjustment.Position)
                            && object.Equals(otherSideAdjustment.Position, position)
                            && eventTransactionContext.SessionNotesAdjustmentContext != null)
                        {
                            eventTransactionContext.SessionNotesAdjustmentContext.Side = FittingSide.Binaural;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for a null choice, a disabled adjustment, or a position whose map entry is
        /// disabled.
        /// </summary>
        protected bool ChoiceCanBeSelected(Side singleSide, NGIOptionAdjustmentChoice<T> choice)
        {
            bool canBeSelected = false;

            // Check if the choice is valid to be selected. It may not be on the other side.
            if (choice != null)
            {
                var adjustment = OptionAdjustments[singleSide];
                if (adjustment.Enabled && adjustment.PositionMap[choice.Position].Enabled)
                {
                    canBeSelected = true;
                }
            }
            return canBeSelected;
        }

        /// <summary>
        /// The check only applies when the view models support both sides. A missing choice then
        /// counts as disabled. In any other case every position is treated as enabled.
        /// </summary>
        protected bool IsEnabled(Side side, T position)
        {
            if (AdjustmentViewModels.SupportedSide == FittingSide.Binaural)
            {
                return GetChoiceFromPosition(side, position)?.IsEnabled ?? false;
            }

            return true;
        }
        /// <summary>
        /// Linear search using Object.Equals, so a null view model or a position that is not
        /// offered returns null.
        /// </summary>
        protected internal virtual NGIOptionAdjustmentChoice<T> GetChoiceFromPosition(Side singleSide, T position)
        {
            var viewModel = AdjustmentViewModels[singleSide];
            if (viewModel != null)
            {
                foreach (var choice in viewModel.AvailableChoices)
                {
                    if (Object.Equals(choice.Position, position))
                    {
                        return choice;
                    }
                }
            }
            return null;
        }
        protected virtual IEventTransactionContext CreateEventTransactionContext(FittingSide side, T position, Guid? undoSynchronizationIdOverride = null)
        {
            // The context is marked binaural only when binaural mode is on and both ears accept
            // the position. Otherwise it uses the requested side. The old position for the undo
            // text is read from the side given by side.ForceMonaural().
            return SessionNotesEventTransactionContextFactory.CreateEventTransactionContext(_sessionNotesDetails, OptionAdjustments, position, ApplyChangesBinaurally() && CanBeSelectedBinaurally(position) ? FittingSide.Binaural : side, CalculateUndoText(position, OptionAdjustments[side.ForceMonaural()].Position), null, undoSynchronizationIdOverride);
        }
        /// <summary>
        /// Returns true only when the position actually changes and the optional callback exists
        /// and approves cancelling. If every single side already holds newPosition, nothing is
        /// cancelled.
        /// </summary>
        internal bool SelectionCancellationCheck(FittingSide side, T newPosition)
        {
            if (side.GetSingleSideIterator().All(singleSide => OptionAdjustments[singleSide].Position.Equals(newPosition)))
            {
                return false;
            }

            // A binaural request takes the pair's first preset index; a single side uses its own.
            var presetIndex = side == FittingSide.Binaural ? AdjustmentPresetIndexes.FirstOrDefault() : AdjustmentPresetIndexes[side];
            return _cancelPositionChangeFunc?.Invoke(side, newPosition, presetIndex) == true;
        }

        internal virtual void SetSelected(FittingSide side, T position)
        {
            LowestLevelSetSelected(side, position);
        }

        /// <summary>
        /// For binaural, the result is false unless OptionAdjustments.NonDefaultSide reports
        /// Binaural. The two ears are then combined with OR or AND. Example: right holds the
        /// position and left does not, giving true under OR and false under any other logic.
        /// </summary>
        internal virtual bool IsSelected(FittingSide side, T position)
        {
            if (side == FittingSide.Binaural)
            {
                if (OptionAdjustments.NonDefaultSide == FittingSide.Binaural)
                {
                    // Any logic other than OR requires both ears to hold the
                    // position.
                    if (IsSelectedBinauralLogic != IsSelectedBinauralLogic.OR)
                    {
                        return IsSelected(FittingSide.Right, position) && IsSelected(FittingSide.Left, position);
                    }
                    else
                    {
                        return IsSelected(FittingSide.Right, position) || IsSelected(FittingSide.Left, position);
                    }
                }
                return false;
            }
            else if (side.IsSingleSide())
            {
                var singleSide = side.ToSide();
                // A position the side does not offer as a choice reads as not selected, even if
                // the adjustment holds it.
                var choice = GetChoiceFromPosition(singleSide, position);
                if(choice != null)
                {
                    return EqualityComparer<T>.Default.Equals(OptionAdjustments[singleSide].Position, choice.Position);// There are cases where the position is the same, but the model is different.
                }
            }
            return false;
        }

        /// <summary>
        /// The side takes binaural mode into account. Turning a preview on sets both side and
        /// position. Turning it off only clears the side for a matching position, and the position
        /// resets to default once no side is left.
        /// </summary>
        internal virtual void SetSelectionPreviewed(FittingSide side, T position, bool isSelectionPreviewed)
        {
            FittingSide actualSide = ApplyChangesBinaurally() ? FittingSide.Binaural : side;

            if (isSelectionPreviewed)
            {
                //If request to preview a single side, but the opposite side is disabled, just preview the single side.
                if (side.IsSingleSide() &&
                    actualSide == FittingSide.Binaural &&
                    !IsEnabled(side.OtherSide().ToSide(), position)
                    )
                {
                    SelectionPreviewedSide = side;
                }
                else
                {
                    SelectionPreviewedSide = actualSide;
                }
                SelectionPreviewedPosition = position;
            }
            else
            {
                // Un-previewing a position that is not the one currently previewed leaves the
                // preview state unchanged.
                if (Equals(SelectionPreviewedPosition, position))
                {
                    SelectionPreviewedSide = SelectionPreviewedSide.RemoveSide(actualSide);
                    if (SelectionPreviewedSide == FittingSide.None)
                    {
                        SelectionPreviewedPosition = default(T);
                    }
                }
            }

            // Both events fire on every call, including calls that changed nothing.
            SelectionPreviewedPositionChanged?.Invoke(this, new SideEventArgs(actualSide));
            SelectionPreviewedSideChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// i indexes the adjustment's ordered positions. A missing adjustment yields an empty
        /// string.
        /// </summary>
        internal virtual string GetMediatedNameFromOptionAdjustment(FittingSide side, int i)
        {
            var adjustment = OptionAdjustments[side];

            if (adjustment == null)
            {
                return string.Empty;
            }
            else
            {
                T position = adjustment.PositionMap.OrderedPositions[i];
                return GetMediatedNameFromPosition(side, position);
            }
        }
        /// <summary>
        /// Uses the adjustment's category label and falls back to position.ToString() when the
        /// label is blank. For a value-type T the null check is always false.
        /// </summary>
        internal virtual string GetMediatedNameFromPosition(FittingSide side, T position)
        {
            if (position == null)
            {
                return string.Empty;
            }

            var adjustment = OptionAdjustments[side];
            string cat;

            // When the adjustment is a FittingAdjustmentBase<T>, the label lookup is called as
            // declared on that class rather than on the interface.
            if (adjustment is FittingAdjustmentBase<T> fittingAdjBase)
            {
                cat = fittingAdjBase.GetCatLabelForPosition(position);
            }
            else
            {
                cat = adjustment.GetCatLabelForPosition(position);
            }

            if (!string.IsNullOrWhiteSpace(cat))
            {
                return cat;
            }

            return position.ToString();
        }
        internal virtual void RefreshAvailableChoices(FittingSide side, bool forceChoiceRecreation)
        {
            FittingSide actualSide = ApplyChangesBinaurally() ? FittingSide.Binaural : side;
            // In binaural mode the refresh is requested for Binaural whatever side was passed.
            // Each view model ViewFrom yields for that side rebuilds its choices.
            AdjustmentViewModels.ViewFrom(actualSide).ForEach(viewModel => viewModel.RefreshAvailableChoices(forceChoiceRecreation));
        }
        public virtual bool IsChoiceVisible(FittingSide side, T item)
        {
            return true;
        }
        public virtual bool IgnoreTemporaryNonMatchingChoiceCount()
        {
            return false;
        }

        /// <summary>
        /// True only when every side from the iterator has a selectable choice for the position.
        /// </summary>
        protected bool CanBeSelectedBinaurally(T position)
        {
            return FittingSide.Binaural.GetSingleDormerex2SideIterator().All(singleSide => ChoiceCanBeSelected(singleSide, GetChoiceFromPosition(singleSide, position)));
        }

        /// <summary>
        /// GetUndoText receives the new position first and the old one second.
        /// </summary>
        protected string CalculateUndoText(T position, T oldPosition)
        {
            if(GetUndoText != null)
            {
                return GetUndoText(position, oldPosition);
            }
            return "zzz undo text here";
        }

        #endregion Methods
    }

    /// <summary>
    /// Presents combined phone and streaming entries, each encoded by a leading number in the
    /// position name. Selection is derived from whether the parent mediator has ParentPosition
    /// selected on each ear, together with IsStreaming.
    /// </summary>
    internal class PhoneSideAndStreamingSubAdjustmentProxyMediator : PhoneSubOptionAdjustmentMediator
    {
        public PhoneSideAndStreamingSubAdjustmentProxyMediator(
            OptionAdjustmentMediator<EnvironmentName> parentMediator, 
            Pair<AdjustmentInfo<EnvironmentName>> childAdjustmentInfos, 
            IReadOnlyPair<IFittingInstrument> fittingInstruments,
            IEventTransactionManager eventTransactionManager, 
            EnvironmentName parentPos,
            int presetIndex, bool isStreaming) : base(parentMediator, childAdjustmentInfos, fittingInstruments, eventTransactionManager, parentPos, presetIndex, isStreaming) { }

        internal override bool IsSelected(FittingSide side, EnvironmentName position)
        {
            bool parentRightSel = ParentMediator.IsSelected(FittingSide.Right, ParentPosition);
            bool parentLeftSel = ParentMediator.IsSelected(FittingSide.Left, ParentPosition);

            int childId;
            // The child id is the text before the first underscore. Example: a name "4_x" gives 4,
            // which is selected only when the parent is selected on the right ear and IsStreaming
            // is true. A non-numeric prefix or an id outside 0–4 throws.
            if (!int.TryParse(position.Name.Split('_').FirstOrDefault(), out childId))
            {
                throw new Exception("Unable to determine the child option's position.");
            }

            switch (childId)
            {
                //Left Phone Bluetooth Off
                case 0:
                    return parentLeftSel && !parentRightSel && !IsStreaming;

                //Right Phone Bluetooth Off
                case 1:
                    return !parentLeftSel && parentRightSel && !IsStreaming;

                //Both Phones Bluethooth Off
                case 2:
                    // Both phones with Bluetooth off is selected when the parent is selected on
                    // both ears and nothing streams, as the other Bluetooth-off entries.
                    return parentLeftSel && parentRightSel && !IsStreaming;

                //Left Phone Bluetooth On
                case 3:
                    // The Bluetooth-on entries follow their ear alone, so with the parent
                    // selected on both ears both of them show as selected.
                    return parentLeftSel && IsStreaming;

                //Right Phone Bluetooth On
                case 4:
                    return parentRightSel && IsStreaming;
                default:
                    throw new Exception("Unable to determine the child option's position.");
            }
        }

        /// <summary>
        /// There is no binaural adjustment to ask for a label, so a binaural request reads the left
        /// one.
        /// </summary>
        internal override string GetMediatedNameFromPosition(FittingSide side, EnvironmentName position)
        {
            side = side == FittingSide.Binaural ? FittingSide.Left : side;
            return OptionAdjustments[side].GetCatLabelForPosition(position);
        }

        /// <summary>
        /// Compares against translated strings, so a match depends on the same translation being
        /// active here and where the names were made. Names that match no entry get no group
        /// (null).
        /// </summary>
        internal override string GetGroupName(string name)
        {
            if (name == UITranslator.GetString(ProFitStringKeys.Phone_Phone_Label)
                || name == UITranslator.GetString(ProFitStringKeys.Phone_Phone_Fazone)
                || name == UITranslator.GetString(ProFitStringKeys.Phone_Phone_And_Streaming_Adjustment_Option_Name))
            {
                return UITranslator.GetString(ProFitStringKeys.Phone_Support_Bluetooth_Off_Title);
            }
            else if (name == UITranslator.GetString(ProFitStringKeys.Phone_Phone_And_Streaming_No_Phone)
                || name == UITranslator.GetString(ProFitStringKeys.Phone_Phone_And_Streaming_No_Miracast))
            {
                 return UITranslator.GetString(ProFitStringKeys.Phone_Support_None);
            }

            return null;
        }
    }

    /// <summary>
    /// A child mediator under a PhoneSupportPresetOptionAdjustmentMediator. It passes () =&gt;
    /// false to the base, so its own selections never take the binaural path, and it has no cancel
    /// callback.
    /// </summary>
    internal class PhoneSubOptionAdjustmentMediator : OptionAdjustmentMediator<EnvironmentName>
    {
        protected bool IsStreaming { get; }
        protected EnvironmentName ParentPosition { get; }
        protected PhoneSupportPresetOptionAdjustmentMediator ParentMediator { get; }
        private readonly IReadOnlyPair<IFittingInstrument> _fittingInstruments;
        private readonly int _presetIndex;

        public PhoneSubOptionAdjustmentMediator(OptionAdjustmentMediator<EnvironmentName> parentMediator, Pair<AdjustmentInfo<EnvironmentName>> childAdjustmentInfos, 
            IReadOnlyPair<IFittingInstrument> fittingInstruments,
            IEventTransactionManager eventTransactionManager, EnvironmentName parentPos, int presetIndex, bool isStreaming) : 
            base(() => false, childAdjustmentInfos, eventTransactionManager)
        {
            // The parent must be a PhoneSupportPresetOptionAdjustmentMediator, because
            // ParentMediator and the sub-menu side properties depend on that type.
            if (!(parentMediator is PhoneSupportPresetOptionAdjustmentMediator))
            {
                throw new ArgumentException("Child Option mediator must be a child of a PhoneSupportMemoryOptionAdjustmentMediator!");
            }

            ParentMediator = parentMediator as PhoneSupportPresetOptionAdjustmentMediator;
            ParentPosition = parentPos;
            IsStreaming = isStreaming;
            _fittingInstruments = fittingInstruments;
            _presetIndex = presetIndex;
        }

        internal override void SetSelected(FittingSide side, EnvironmentName position)
        {
            // A binaural request uses the left adjustment to decide which kind of phone adjustment
            // this is.
            FittingSide actualSide = side.IsSingleSide() ? side : FittingSide.Left;
            if (OptionAdjustments[actualSide] is PhoneSupportAdjustment phoneAdj)
            {
                FittingSide applicableSide = phoneAdj.GetApplicableSide(position);

                // The offset and transmitter sides are stored on the parent before selecting, so
                // they are set before the parent's SetSelected runs.
                ParentMediator.PhoneSupportSubMenu_PhoneOffsetSide = PhoneSupportAdjustment.GetPhoneOffsetSide(position);
                ParentMediator.PhoneSupportSubMenu_StreamTransmitterSide = PhoneSupportAdjustment.GetStreamTransmitterSide(position);

                Func<bool> oldApply = ParentMediator.ApplyChangesBinaurally;
                // The parent reads ApplyChangesBinaurally while it selects, so the swap has to
                // wrap the call. It makes the parent act on both ears only when the child's
                // applicable side is not a single ear. The previous delegate is put back
                // afterwards.
                ParentMediator.ApplyChangesBinaurally = () => applicableSide.IsSingleSide() == false;
                ParentMediator.SetSelected(applicableSide, phoneAdj.ParentEnvironment);
                ParentMediator.ApplyChangesBinaurally = oldApply;
            }
            else if (OptionAdjustments[actualSide] is PhoneOffsetAdjustmentProxy phoneOffsetProxy)
            {
                FittingSide phoneOffsetSide = phoneOffsetProxy.GetApplicableSide(position);

                ParentMediator.PhoneOffsetSubMenu_PhoneOffsetSide = phoneOffsetSide;

                Func<bool> oldApply = ParentMediator.ApplyChangesBinaurally;
                // The phone offset proxy always selects on one ear. The child position itself is
                // passed to the parent on the offset side.
                ParentMediator.ApplyChangesBinaurally = () => false;
                ParentMediator.SetSelected(phoneOffsetSide, position);
                ParentMediator.ApplyChangesBinaurally = oldApply;
            }
            else
            {
                var eventTransactionContext = CreateEventTransactionContext(side, position);
                // Any other adjustment is set through the base logic, wrapped in an outer binaural
                // transaction built from this child's own context.
                using (_eventTransactionManager.CreateBinauralEventTransaction(eventTransactionContext))
                {
                    base.SetSelected(side, position);
                }
            }
        }

        internal override string GetMediatedNameFromPosition(FittingSide side, EnvironmentName position)
        {
            // For offset proxies the name is the localized preset name for that ear's virtual
            // hearing aid and this mediator's preset index.
            if (OptionAdjustments[side] is PhoneOffsetAdjustmentProxy)
            {
                return PresetUtils.GetLocalizedName(position, _fittingInstruments[side].VirtualHearingAid, _presetIndex, false);
            }

            return base.GetMediatedNameFromPosition(side, position);
        }

        internal override void SetSelectionPreviewed(FittingSide side, EnvironmentName position, bool isSelectionPreviewed)
        {
            // Only single-side previews of phone-support adjustments are forwarded to the parent.
            // Everything else previews this child's own choices through the base.
            if (side.IsSingleSide())
            {
                if (OptionAdjustments[side] is IPhoneSuppportAdjustment phoneAdj)
                {
                    var applicableSide = phoneAdj.GetApplicableSide(position);
                    Func<bool> oldApply = ParentMediator.ApplyChangesBinaurally;
                    ParentMediator.ApplyChangesBinaurally = () => applicableSide.IsSingleSide() == false;

                    // The parent previews the environment this child entry belongs to, on the side
                    // the entry applies to.
                    ParentMediator.SetSelectionPreviewed(applicableSide, phoneAdj.ParentEnvironment, isSelectionPreviewed);

                    //If the associated parent menu is capable of having items selected in both Right and Left side,
                    //we'll want to keep them in revue of each other.
                    if (ParentMediator.AdjustmentViewModels.SupportedSide == FittingSide.Binaural && applicableSide.IsSingleSide())
                    {
                        // The streaming flag and the other ear's parent adjustment decide which
                        // parent environment to preview on the opposite ear. The two parent sides
                        // then show a matching preview.
                        var childStreaming = phoneAdj.GetIsStreaming(position);

                        ParentMediator.SetSelectionPreviewed(
                            applicableSide.OtherSide(),
                            phoneAdj.GetOtherSideAssociatedParentEnvironmentNameFromChild(position, ParentMediator.OptionAdjustments.GetValue(applicableSide.OtherSide()), childStreaming),
                            isSelectionPreviewed
                            );
                    }

                    // The parent's binaural delegate is restored before returning, so later parent
                    // calls use their normal mode.
                    ParentMediator.ApplyChangesBinaurally = oldApply;
                    return;
                }
            }

            base.SetSelectionPreviewed(side, position, isSelectionPreviewed);
        }
    }
}
