/*
 * Wires the automatic-acclimation on/off switch into the fitting session as a boolean adjustment.
 * A supplied function can redirect which ear a selection change goes to. Each ear's manual
 * gain-acclimation sub-feature supplies the text that session notes show for a change. Undo text
 * and session-note contexts are built from the boolean adjustments kept by the base mediator.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.RemoteProgramming.Data;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    /// <summary>
    /// Boolean mediator whose changes go to the sides chosen by its own rules, and which reports
    /// the before-and-after text of a switch for session notes.
    /// </summary>
    public class AutoAcclimationEnabledAdjustmentMediator : BooleanAdjustmentMediator,
        ISessionNotesPositionChangeProvider<bool>
    {
        /// <summary>
        /// One manual acclimation sub-feature per ear, indexed by Side; GetPositionChange reads the
        /// current experience level from it.
        /// </summary>
        private readonly Pair<IManualGainAcclimationSubFeature> _manualGainAcclimationSubFeatures;
        /// <summary>
        /// Optional mapping from the side asked for to the side that is actually changed; null
        /// leaves the side untouched.
        /// </summary>
        Func<FittingSide,FittingSide> _enabledSideFilter { get; }

        /// <summary>
        /// ShouldApplyChangesBinaurally is handed to the base in place of a caller-supplied rule,
        /// so changes are not mirrored to both ears by this mediator.
        /// </summary>
        public AutoAcclimationEnabledAdjustmentMediator(Pair<AdjustmentInfo<bool>> booleanAdjustmentInfos,
            IEventTransactionManager eventTransactionManager,
            Func<FittingSide,FittingSide> enabledSideFilter,
            Pair<IManualGainAcclimationSubFeature> manualGainAcclimationSubFeatures
        ) : base(ShouldApplyChangesBinaurally, booleanAdjustmentInfos, eventTransactionManager)
        {
            _enabledSideFilter = enabledSideFilter;
            _manualGainAcclimationSubFeatures = manualGainAcclimationSubFeatures;
        }

        /// <summary>
        /// Kept static so it can be passed to the base constructor before the instance exists.
        /// </summary>
        public static bool ShouldApplyChangesBinaurally() => false;


        protected override IEventTransactionContext CreateEventTransactionContext(FittingSide side, bool isSelected)
        {
            // When changes are not binaural, the context is tagged with the side given; the undo
            // text uses the position of the adjustment picked by side.ForceMonaural(Side.Right),
            // so a single side is read even for a binaural request.
            return SessionNotesEventTransactionContextFactory.CreateEventTransactionContext(
                _sessionNotesDetails,
                BooleanAdjustments,
                isSelected,
                ApplyChangesBinaurally() ? FittingSide.Binaural : side,
                CalculateUndoText(isSelected, BooleanAdjustments[side.ForceMonaural(Side.Right)].Position),
                this);
        }

        public override void SetIsSelected(FittingSide side, bool isSelected)
        {
            // The busy cursor is disposed when the using block ends, including when the base call
            // throws.
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.Busy))
            {
                FittingSide modifiedSide = side;
                // The filter runs before the base call, so the base only ever sees the filtered
                // side. For example, a filter that maps Binaural to Left would turn a both-ears
                // request into a left-only change.
                if (_enabledSideFilter != null)
                {
                    modifiedSide = _enabledSideFilter(side);
                }
                base.SetIsSelected(modifiedSide, isSelected);
            }
        }

        /// <summary>
        /// Returns two texts for the given ear. One is the label of the current experience-level
        /// position, in normalized or display form. The other is the translated "auto acclimation
        /// disabled" string.
        /// </summary>
        public (string, string) GetPositionChange(bool isSelected, Side side, bool normalized)
        {
            IAdjustment<GainExperience> adjustment = _manualGainAcclimationSubFeatures[side].ExperienceLevel;

            // If isSelected is true, the first text is the experience-level label and the second
            // is the disabled string. If isSelected is false, the order is reversed.
            string whenUnchecked = isSelected
                ? normalized
                    ? adjustment.GetNormalizedCatLabelForPosition(adjustment.Position)
                    : adjustment.GetCatLabelForPosition(adjustment.Position)
                : normalized
                    ? UITranslator.GetNormalizedString(ProFitStringKeys.ExperienceManager_AutoAcclimationDisabled)
                    : UITranslator.GetString(ProFitStringKeys.ExperienceManager_AutoAcclimationDisabled);

            string whenChecked = isSelected
                ? normalized
                    ? UITranslator.GetNormalizedString(ProFitStringKeys.ExperienceManager_AutoAcclimationDisabled)
                    : UITranslator.GetString(ProFitStringKeys.ExperienceManager_AutoAcclimationDisabled)
                : normalized
                    ? adjustment.GetNormalizedCatLabelForPosition(adjustment.Position)
                    : adjustment.GetCatLabelForPosition(adjustment.Position);

            return (whenUnchecked, whenChecked);
        }
    }
}
