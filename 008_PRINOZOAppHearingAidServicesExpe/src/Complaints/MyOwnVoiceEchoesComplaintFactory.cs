/*
 * Builds the my-own-voice-echoes complaint, which ties with the barrel-or-tunnel complaint for the
 * longest list among these factories at eight types: vent modifications plus seven gain or output
 * reductions. AddAction fetches each from the caller's dictionary, and the list is wrapped with
 * the question key text, the NoChange audio choice and the filter.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class MyOwnVoiceEchoesComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<ConsiderVentModificationsAction>(actionDictionary, actions);
            // The three below-frequency decreases (1100, 500 and 800 Hz) are ordered by their type
            // names as strings, so the 1100 one comes first.
            ExpertAssistantComplaint.AddAction<DecreaseGainBelow1100HzAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseGainBelow500HzAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseGainBelow800HzAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseLoudGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseLoudGainBelow1100HzAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseMaximumOutput2Action>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseOverallGainAction>(actionDictionary, actions);
            
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_MyOwnVoiceEchoesQuestion.ToString(), actions, ExpertAssistantAudioFile.NoChange, filter);
        }
    }

}
