/*
 * Builds the device-is-weak complaint from two action types, listening check and overall gain
 * increase, which AddAction fetches from the caller's dictionary into a fresh list. That list is
 * then wrapped with the question key text, the MusicClassical audio choice and the filter.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class HearingDeviceIsWeakComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<ConsiderListeningCheckAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseOverallGainAction>(actionDictionary, actions);
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_HearingDeviceIsWeakQuestion.ToString(), actions, ExpertAssistantAudioFile.MusicClassical, filter);
        }
    }
}
