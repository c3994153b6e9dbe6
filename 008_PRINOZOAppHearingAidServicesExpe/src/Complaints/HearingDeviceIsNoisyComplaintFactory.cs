/*
 * Builds the device-is-noisy complaint with the MusicClassical audio choice. AddAction fetches
 * four action types from the caller's dictionary: listening check, low-frequency gain decrease,
 * soft gain decrease (variant 2) and quiet noise control increase. The list then goes into a new
 * complaint.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class HearingDeviceIsNoisyComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<ConsiderListeningCheckAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseLowFrequencyGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseSoftGain2Action>(actionDictionary, actions);
            // The pumping and fading-in-quiet complaints request the opposite of this action, the
            // quiet noise control decrease.
            ExpertAssistantComplaint.AddAction<IncreaseQuietNoiseControlFeatureAction>(actionDictionary, actions);

            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_HearingDeviceIsNoisyQuestion.ToString(), actions, ExpertAssistantAudioFile.MusicClassical, filter);
        }
    }
}
