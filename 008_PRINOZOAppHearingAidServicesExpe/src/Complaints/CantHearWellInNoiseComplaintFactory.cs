/*
 * Creates the can't-hear-well-in-noise complaint. AddAction is given the shared dictionary and the
 * new list for three action types. The list then goes, with the question key text, the
 * MaleFemaleLSNR audio choice and the filter, into a new ExpertAssistantComplaint.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class CantHearWellInNoiseComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<DecreaseLowFrequencyGainAction>(actionDictionary, actions);
            // The 1875to9750 high-frequency gain increase is the variant requested here, as in the
            // ear-feels-plugged complaint.
            ExpertAssistantComplaint.AddAction<IncreaseHighFrequencyGain1875to9750Action>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseSingleMicNoiseReductionAction>(actionDictionary, actions);
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_CantHearWellInNoiseQuestion.ToString(), actions, ExpertAssistantAudioFile.MaleFemaleLSNR, filter);
        }
    }
}
