/*
 * Builds the fading-in-noisy-environments complaint with the Crowd audio choice. Its two actions,
 * the SMNR decrease and the maximum output increase, are looked up by type in the caller's
 * dictionary.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{

    public class HearingDeviceIsFadingInNoisyEnvironmentsComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<DecreaseSMNRAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseMaximumOutputAction>(actionDictionary, actions);
            // The action types and audio choice are the same as in the shuts-down-in-noisy
            // complaint; only the question key differs, so a change meant for both must be made in
            // both.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_HearingDeviceIsFadingInNoisyEnvironmentsQuestion.ToString(), actions, ExpertAssistantAudioFile.Crowd, filter);
        }
    }
}
