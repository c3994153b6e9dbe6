/*
 * Builds the talking-into-a-fan complaint from two feedback-related action types. Each goes, with
 * the shared action dictionary and one new list, through ExpertAssistantComplaint.AddAction. The
 * list is then wrapped with the ComplaintTalkingIntoAFan key, the MaleFemale audio value and the
 * unchanged filter.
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
    /// Contains logic for making a <see cref="TalkingIntoAFanSoundComplaintFactory"/>
    /// </summary>
    public class TalkingIntoAFanSoundComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // The two calls run in the order written; swapping them swaps the order in which
            // AddAction receives the types.
            ExpertAssistantComplaint.AddAction<SetAdaptiveFeedbackSensitivityToLowAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<SetFeedbackCancellerToStaticAction>(actionDictionary, actionList);

            // Every argument except the list is passed straight through or taken from a constant
            // member.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintTalkingIntoAFan.ToString(), 
                actionList, 
                ExpertAssistantAudioFile.MaleFemale, 
                filter);
        }
    }
}
