/*
 * Builds the my-ear-feels-plugged complaint with the MaleFemaleLSNR audio choice. AddAction
 * fetches four action types from the caller's dictionary: listening check, vent modifications,
 * low-frequency gain decrease and the 1875to9750 high-frequency gain increase.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class MyEarFeelsPluggedComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary,
            ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<ConsiderListeningCheckAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<ConsiderVentModificationsAction>(actionDictionary, actions);
            // Together with the next call, this repeats a pair from the can't-hear-well-in-noise
            // complaint, which adds single-mic noise reduction in place of the two Consider
            // actions.
            ExpertAssistantComplaint.AddAction<DecreaseLowFrequencyGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseHighFrequencyGain1875to9750Action>(actionDictionary, actions);

            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_MyEarFeelsPluggedQuestion.ToString(),
                actions, ExpertAssistantAudioFile.MaleFemaleLSNR, filter);
        }
    }

}
