/*
 * Builds the distorted-sounds complaint from action types spanning a listening check, frequency
 * translation range, gain above 4K, maximum output and disabling frequency translation. Each type
 * is passed with the shared action dictionary and a new list to
 * ExpertAssistantComplaint.AddAction. The list, the ComplaintSoundsDistorted key, the MaleLSNR
 * audio value and the caller's filter then go to the ExpertAssistantComplaint constructor.
 */
namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Resources;
    using DORMEREX2StringKeys = PRINOZO.Resources.DORMEREX2StringKeys;

    /// <summary>
    ///     Contains logic for making a <see cref="SoundsAreDistortedComplaintFactory" />
    /// </summary>
    public class SoundsAreDistortedComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // The calls run top to bottom, and each passes the same dictionary and list.
            ExpertAssistantComplaint.AddAction<ConsiderListeningCheckAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseFrequencyTranslationRangeAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyGainOver4KAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyGainOver4KAction>(actionDictionary, actionList);
            // Both DecreaseMaximumOutput1Action and IncreaseMaximumOutputAction are passed, so the
            // list can hold actions that move maximum output in opposite directions.
            ExpertAssistantComplaint.AddAction<DecreaseMaximumOutput1Action>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DisableFrequencyTranslationAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<IncreaseMaximumOutputAction>(actionDictionary, actionList);

            // The filter is forwarded as received.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSoundsDistorted.ToString(),
                actionList,
                ExpertAssistantAudioFile.MaleLSNR,
                filter);
        }
    }
}
