/*
 * Builds the distant-sounds-better-than-close complaint. The soft gain decrease (variant 1) and
 * the loud gain increase are looked up by type via AddAction. The list, question key text,
 * RestaurantSoft audio choice and unchanged filter then form a new ExpertAssistantComplaint.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{

    public class HearDistantSoundsBetterThanCloseComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            // This is variant 1 of the soft gain decrease; the device-is-noisy complaint asks for
            // variant 2 instead.
            ExpertAssistantComplaint.AddAction<DecreaseSoftGain1Action>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseLoudGainAction>(actionDictionary, actions);
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_HearDistantSoundsBetterThanCloseQuestion.ToString(), actions, ExpertAssistantAudioFile.RestaurantSoft, filter);
        }
    }

}
