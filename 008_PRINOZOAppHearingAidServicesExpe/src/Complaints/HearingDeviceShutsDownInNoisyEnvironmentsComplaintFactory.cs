/*
 * Builds the shuts-down-in-noisy-environments complaint with the Crowd audio choice. Its two
 * actions, the SMNR decrease and the maximum output increase, are requested by type from the
 * caller's dictionary.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{

    public class HearingDeviceShutsDownInNoisyEnvironmentsComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<DecreaseSMNRAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseMaximumOutputAction>(actionDictionary, actions);
            // Mirrors the fading-in-noisy complaint except for the question key; the filter is
            // passed on unread.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_HearingDeviceShutsDownInNoisyEnvironmentsQuestion.ToString(), actions, ExpertAssistantAudioFile.Crowd, filter);
        }
    }
}
