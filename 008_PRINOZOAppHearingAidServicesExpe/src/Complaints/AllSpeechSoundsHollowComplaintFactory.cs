/*
 * Answers the all-speech-sounds-hollow complaint. CreateComplaint has AddAction look up four
 * action types in the caller's type-keyed dictionary and fill a fresh list. It then wraps that
 * list, the question key's ToString text, the MaleFemale audio choice and the caller's filter
 * (passed on unread) in a new ExpertAssistantComplaint.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class AllSpeechSoundsHollowComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            // A fresh list is made per call, and the factory has no fields, so separate calls do
            // not share a list.
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<ConsiderVentModificationsAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseLowFrequencyGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseMidFrequencyGain938to1250Action>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseLowFrequencyGainAction>(actionDictionary, actions);
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_AllSpeechSoundsHollowQuestion.ToString(), actions, ExpertAssistantAudioFile.MaleFemale, filter);
        }
    }

}
