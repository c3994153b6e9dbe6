/*
 * Builds the device-has-static complaint around one requested action type, the listening check,
 * which AddAction takes by type from the caller's dictionary.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class HearingDeviceHasStaticComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary,
            ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<ConsiderListeningCheckAction>(actionDictionary, actions);

            // NoChange is the audio choice here, as for the buzzing, chirping and whistling
            // complaints; the filter is handed on unread.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_HearingDeviceHasStaticQuestion.ToString(), 
                actions, ExpertAssistantAudioFile.NoChange, filter);
        }
    }
}
