/*
 * Builds the loud-sounds-are-too-loud complaint with the Siren audio choice. AddAction takes three
 * reduction types from the caller's dictionary: high-frequency loud gain, loud gain and maximum
 * output (variant 1). The list then goes into a new complaint.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class LoudSoundsAreTooLoudComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyLoudGain3125to16000Action>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseLoudGainAction>(actionDictionary, actions);
            // This is variant 1 of the maximum output decrease, as in the dishes complaint; the
            // own-voice-echoes complaint uses variant 2.
            ExpertAssistantComplaint.AddAction<DecreaseMaximumOutput1Action>(actionDictionary, actions);

            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_LoudSoundsAreTooLoudQuestion.ToString(), actions, ExpertAssistantAudioFile.Siren, filter);
        }
    }

}
