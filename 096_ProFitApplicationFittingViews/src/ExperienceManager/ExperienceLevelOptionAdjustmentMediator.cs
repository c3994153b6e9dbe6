using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.Controls.General.WPF;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using System;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    /// <summary>
    /// Specialized mediator for experience level option editing which can manage auto acclimation binaurally.
    /// </summary>
    public class ExperienceLevelOptionAdjustmentMediator : OptionAdjustmentMediator<GainExperience>
    {
        /// <summary>
        /// When true, naming is left to the base mediator; when false, the full translated
        /// experience level names are used.
        /// </summary>
        protected bool _useShortNames;

        /// <summary>
        /// Creates a new instance of <see cref="ExperienceLevelOptionAdjustmentMediator"/>.
        /// </summary>
        /// <param name="applyChangesBinaurally">Func to determine if changes apply binaurally</param>
        /// <param name="mediatedAdjustmentInfos">Collection of adjustments in frequency order left to right</param>
        /// <param name="getAutoAccEnabledSideFilter">A function to determine which side should get enabled changes.</param>
        /// <param name="enableThreeEvenIfAutoAccIsOn">Whether to enable level 3 (Familiar) when autoacc is on. Should be true when identifying the starting level.</param>
        /// <param name="useShortNames">whether to use short or full name</param>
        public ExperienceLevelOptionAdjustmentMediator(Func<bool> applyChangesBinaurally,
                                              Pair<AdjustmentInfo<GainExperience>> mediatedAdjustmentInfos,
                                              IEventTransactionManager eventTransactionManager,
                                               Func<FittingSide, FittingSide> getAutoAccEnabledSideFilter,
                                               bool enableThreeEvenIfAutoAccIsOn,
                                               bool useShortNames)
            : base(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager)
        {
            this.AutoAccEnabledSideFilter = getAutoAccEnabledSideFilter;
            this.EnableThreeEvenIfAutoAccIsOn = enableThreeEvenIfAutoAccIsOn;
            _useShortNames = useShortNames;
        }

        public Func<FittingSide, FittingSide> AutoAccEnabledSideFilter { get; private set; }
        public bool EnableThreeEvenIfAutoAccIsOn { get; private set; }

        internal override string GetMediatedNameFromPosition(FittingSide side, GainExperience position)
        {
            if (!_useShortNames)
            {
                return GetNameForExperienceLevel(position);
            }
            else
            {
                return base.GetMediatedNameFromPosition(side, position);
            }
        }

        /// <summary>
        /// Levels outside the four mapped here get an empty label instead of an exception.
        /// </summary>
        private string GetNameForExperienceLevel(GainExperience level)
        {
            if (level == GainExperience.Experienced)
                return UITranslator.GetString(ProFitStringKeys.MENU_3RD);
            if (level == GainExperience.Novice)
                return UITranslator.GetString(ProFitStringKeys.MENU_LEVEL_1);
            if (level == GainExperience.Familiar)
                return UITranslator.GetString(ProFitStringKeys.MENU_2ND);
            if (level == GainExperience.ExtraGain)
                return UITranslator.GetString(ProFitStringKeys.MENU_EXTRA_GAIN);

            return string.Empty;
        }

        /// <summary>
        /// The side filter can redirect the requested side. A result of None discards the change
        /// entirely. The busy cursor is set before this early return, and finally restores it on
        /// every path, including return and exceptions.
        /// </summary>
        internal override void SetSelected(FittingSide side, GainExperience position)
        {
            try
            {
                ApplicationCursorManager.SetCursor(CursorType.Busy);
                FittingSide sideForThisOperation = side;
                if (AutoAccEnabledSideFilter != null)
                    sideForThisOperation = AutoAccEnabledSideFilter(side);
                if (sideForThisOperation == FittingSide.None)
                    return;
                // A change to a single side is wrapped in a binaural event transaction, so its
                // events are grouped as one operation. A binaural change goes straight to the base
                // without that wrapper.
                if (sideForThisOperation != FittingSide.Binaural)
                {
                    using (var eventTransaction =
                       _eventTransactionManager.CreateBinauralEventTransaction(null))
                    {
                        BasicLogManager.GetLogger(this.GetType()).Info($"Experience Level --> {position}".MakeSummaryString());
                        base.SetSelected(sideForThisOperation, position);
                    }
                    return;
                }
                BasicLogManager.GetLogger(this.GetType()).Info($"Experience Level --> {position}".MakeSummaryString());
                base.SetSelected(sideForThisOperation, position);
            }
            finally
            {
                ApplicationCursorManager.RestoreFromCursor(CursorType.Busy);
            }
        }
    }
}
