/*
 * Builds the device-is-whistling complaint. AddAction pulls four action types from the caller's
 * dictionary into a new list. With the question key text, the NoChange audio choice and the
 * unchanged filter, that list forms the returned ExpertAssistantComplaint.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class HearingDeviceIsWhistlingComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<ConsiderUsingSpeechMappingToIdentifyProblemFrequenciesAndModifyGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<ConsiderVentModificationsAction>(actionDictionary, actions);
            // This is the only entry that differs from the chirping complaint, which asks for
            // DecreaseMidFrequencyGain750to1750Action here instead.
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyGainOver2KAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<InitializeFeedbackCancellationAction>(actionDictionary, actions);

            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_HearingDeviceIsWhistlingQuestion.ToString(), actions, ExpertAssistantAudioFile.NoChange, filter);
        }
    }

}
