/*
 * Builds the device-is-chirping complaint. AddAction takes four action types from the caller's
 * dictionary. The resulting list, the question key text, the NoChange audio choice and the filter
 * go into a new ExpertAssistantComplaint.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class HearingDeviceIsChirpingComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<ConsiderUsingSpeechMappingToIdentifyProblemFrequenciesAndModifyGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<ConsiderVentModificationsAction>(actionDictionary, actions);
            // Chirping asks for the 750to1750 mid-frequency decrease here. The whistling complaint
            // requests the same three other action types but asks for
            // DecreaseHighFrequencyGainOver2KAction in this place.
            ExpertAssistantComplaint.AddAction<DecreaseMidFrequencyGain750to1750Action>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<InitializeFeedbackCancellationAction>(actionDictionary, actions);

            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_HearingDeviceIsChirpingQuestion.ToString(), actions, ExpertAssistantAudioFile.NoChange, filter);
        }
    }

}
