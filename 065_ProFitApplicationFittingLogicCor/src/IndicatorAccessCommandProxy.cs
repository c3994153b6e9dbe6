/*
 * Starts an indicator demo on the agent, picking the group name and voice flag from the tone
 * sequence manager for the requested side. Ending always reports success, cancelling does nothing,
 * and the cancel-pending flag is only stored and read back. Every instrument counts as valid, so
 * availability depends only on the executor's connection checks.
 */
using System;
using PRINOZO.Fitting.HearingAid;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore
{
    internal class IndicatorAccessCommandProxy : AsynchronousFeatureCommandProxy
    {
        private bool _cancelPendingCommandsOnFailed;
        private readonly GenerateToneSequenceManager _generateToneSequenceManager;

        public IndicatorAccessCommandProxy(GenerateToneSequenceManager generateToneSequenceManager)
        {
            _generateToneSequenceManager = generateToneSequenceManager;
        }

        public override bool IsInstrumentValidForFeature(IFittingInstrument fi)
        {
            return true;
        }

        protected override System.IAsyncResult BeginFeatureImpl(IBinauralFeatureCommandServices featureCommandServices, FittingSide side)
        {
           // Both lookups use the same side passed through ForceMonaural with Right, so the group
           // name and voice flag always match.
           return featureCommandServices.FeatureCommandAgent.BeginDemoIndicator(_generateToneSequenceManager.GetIndicatorGroupName(side.ForceMonaural(Side.Right)), _generateToneSequenceManager.GetIsVoice(side.ForceMonaural(Side.Right)));
        }

        protected override FeatureCommandCompletionResults EndFeatureImpl(IBinauralFeatureCommandServices featureCommandServices)
        {
            // The agent's result is never read; the single-info constructor gives the overall,
            // left and right info this same success status.
            FeatureCommandCompletionResults results = new FeatureCommandCompletionResults(new FeatureCommandCompletionInfo(FeatureCommandCompletedStatus.SuccessfullyCompleted, string.Empty));

            return results;
        }

        /// <summary>
        /// No agent call is made, and the executor still calls End after a timeout-driven Cancel.
        /// </summary>
        protected override void CancelFeatureImpl(IBinauralFeatureCommandServices featureCommandServices)
        {
        }

        public override string GetUnexpectedErrorMessage()
        {
            return "!!!Tone generation failed to complete.  Please try again or call Inspire OS support.";
        }

        /// <summary>
        /// The flag has no effect here.
        /// </summary>
        public override void CancelPendingCommandsOnFailed(bool flag)
        {
            _cancelPendingCommandsOnFailed = flag;
        }

        public override bool IsCancelPendingCommandsOnFailed()
        {
            return _cancelPendingCommandsOnFailed;
        }
    }
}
