/*
 * Builds the my-own-voice-sounds-hollow complaint with the NoChange audio choice and the filter
 * passed through. AddAction fetches seven action types from the caller's dictionary; the list
 * mixes gain decreases with one increase.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class MyOwnVoiceSoundsHollowComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<ConsiderVentModificationsAction>(actionDictionary, actions);
            // Unlike the echoes complaint, this one requests no 1100 Hz decrease.
            ExpertAssistantComplaint.AddAction<DecreaseGainBelow500HzAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseGainBelow800HzAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseLoudGainAction>(actionDictionary, actions);
            // Both this low-frequency gain decrease and the IncreaseLowFrequencyGainAction two
            // lines below are requested, as in the all-speech-sounds-hollow complaint.
            ExpertAssistantComplaint.AddAction<DecreaseLowFrequencyGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseLowFrequencyLoudGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseLowFrequencyGainAction>(actionDictionary, actions);
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_MyOwnVoiceSoundsHollowQuestion.ToString(), actions, ExpertAssistantAudioFile.NoChange, filter);
        }
    }

}
