/*
 * Builds the device-is-pumping complaint with the MusicClassical audio choice and the filter
 * passed through. Its three actions, each requested by type from the caller's dictionary, are the
 * listening check, the quiet noise control decrease and the loud gain increase.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class HearingDeviceIsPumpingComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            // The listening check is requested first, as in the weak and noisy complaints.
            ExpertAssistantComplaint.AddAction<ConsiderListeningCheckAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseQuietNoiseControlFeatureAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseLoudGainAction>(actionDictionary, actions);
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_HearingDeviceIsPumpingQuestion.ToString(), actions, ExpertAssistantAudioFile.MusicClassical, filter);
        }
    }
}
