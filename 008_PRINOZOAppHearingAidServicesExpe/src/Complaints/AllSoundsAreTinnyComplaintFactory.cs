/*
 * Builds the complaint named by the SoundsAreTinny string key and paired with the MaleFemaleLSNR
 * audio file, from five action types taken from the shared action dictionary in call order.
 */
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;
using System;
using System.Collections.Generic;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class AllSoundsAreTinnyComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            List<IExpertAssistantAction> actions = new List<IExpertAssistantAction>();

            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyGainOver2KAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyGainOver3KAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyGainOver4KAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyLoudGain3125to16000Action>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseLowFrequencyGainAction>(actionDictionary, actions);

            // No complaint filters follow the filter argument, so the complaint stays included
            // only while the shared filter has no value. An empty action list makes the service
            // discard it.
            return new ExpertAssistantComplaint(nameof(DORMEREX2StringKeys.TestFitting_ExpertAssistant_SoundsAreTinny), actions, ExpertAssistantAudioFile.MaleFemaleLSNR, filter);
        }
    }
}
