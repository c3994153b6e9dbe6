/*
 * Builds the device-is-buzzing complaint from three action types: telephone disabling, listening
 * check and feedback cancellation initialization. AddAction fetches each from the caller's
 * dictionary into a fresh list.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class HearingDeviceIsBuzzingComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<ConsiderDisablingTelephoneAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<ConsiderListeningCheckAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<InitializeFeedbackCancellationAction>(actionDictionary, actions);
            // Uses the NoChange audio choice; the filter is not read here, only passed to the
            // complaint.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_HearingDeviceIsBuzzingQuestion.ToString(), actions, ExpertAssistantAudioFile.NoChange, filter);
        }
    }

}
