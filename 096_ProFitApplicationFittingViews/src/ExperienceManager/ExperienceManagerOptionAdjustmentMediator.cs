/*
 * Mediates experience-level selection for a pair of fitting instruments. Before a selection
 * reaches the base mediator, SetSelected passes the requested side through a side filter supplied
 * by the caller. It drops the request when no side remains, and runs single-side changes inside a
 * binaural event transaction, showing the wait cursor throughout. Display names come either from
 * the base mediator or, when short names are off, from translated experience-level strings.
 */
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System;
using Zenrovio.Shared.Controls.WPF;
using PRINOZO.VirtualFitting.Features.GainAcclimation;


namespace ProFit.Application.FittingViews.ExperienceManager
{
    public class ExperienceManagerOptionAdjustmentMediator : OptionAdjustmentMediator<GainExperience>
    {
        protected bool _useShortNames;

        /// <summary>
        /// Optional; when null, SetSelected uses the requested side unchanged. The radio-button
        /// view model supplies a filter that removes sides whose instrument is in automatic
        /// acclimation mode.
        /// </summary>
        public Func<FittingSide, FittingSide> AutoAccEnabledSideFilter { get; private set; }
        /// <summary>
        /// Read by the per-side view model on every refresh to decide whether the Experienced
        /// choice is enabled.
        /// </summary>
        public bool EnableThreeEvenIfAutoAccIsOn { get; private set; }

        public ExperienceManagerOptionAdjustmentMediator(Func<bool> applyChangesBinaurally,
                                                                 Pair<AdjustmentInfo<GainExperience>> mediatedAdjustmentInfos,
                                                                 IEventTransactionManager eventTransactionManager,
                                                                 Func<FittingSide, FittingSide> getAutoAccEnabledSideFilter,
                                                                 bool enableThreeEvenIfAutoAccIsOn,
                                                                 bool useShortNames) : base(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager)
        {
            AutoAccEnabledSideFilter = getAutoAccEnabledSideFilter;
            EnableThreeEvenIfAutoAccIsOn = enableThreeEvenIfAutoAccIsOn;
            _useShortNames = useShortNames;
        }

        internal override string GetMediatedNameFromPosition(FittingSide side, GainExperience position)
        {
            // Note the direction: full translated names are used when short names are off, and the
            // base mediator's naming only when they are on.
            if (!_useShortNames)
            {
                return GetNameForExperienceLevel(position);
            }

            return base.GetMediatedNameFromPosition(side, position);
        }

        private string GetNameForExperienceLevel(GainExperience level)
        {
            if (level == GainExperience.Experienced)
            {
                return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.Generic_ExLevel_Experienced);
            }
            else if (level == GainExperience.Novice)
            {
                return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.Generic_ExLevel_Novice);
            }
            else if (level == GainExperience.Familiar)
            {
                return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.Generic_ExLevel_Familiar);
            }
            else if (level == GainExperience.ExtraGain)
            {
                return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.Generic_ExLevel_ExtraGain);
            }
            // Any other level, such as Unknown, gets an empty name.
            return string.Empty;
        }

        internal override void SetSelected(FittingSide side, GainExperience position)
        {
            try
            {
                // The finally block restores this cursor on every path, including the early return
                // below and any exception from the base call.
                ApplicationCursorManager.SetCursor(CursorType.Wait);
                FittingSide filteredSide = side;

                if(AutoAccEnabledSideFilter != null)
                {
                    filteredSide = AutoAccEnabledSideFilter(side);
                }

                // None means every requested side was filtered out, for example when both
                // instruments are in automatic mode, so the selection is silently ignored.
                if (filteredSide == FittingSide.None)
                {
                    return;
                }

                if (filteredSide == FittingSide.Binaural)
                {
                    BasicLogManager.GetLogger(this.GetType()).Info($"Experience Level --> {position}".MakeSummaryString());
                    base.SetSelected(filteredSide, position);
                }
                else
                {
                    // A single filtered side, such as a Binaural request narrowed to one side by
                    // the filter, still has its base call run inside a binaural event transaction,
                    // which is disposed as soon as that call returns.
                    using (_eventTransactionManager.CreateBinauralEventTransaction(null))
                    {
                        BasicLogManager.GetLogger(this.GetType()).Info($"Experience Level --> {position}".MakeSummaryString());
                        base.SetSelected(filteredSide, position);
                    }
                }
            }
            finally
            {
                ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
            }
        }
    }
}
