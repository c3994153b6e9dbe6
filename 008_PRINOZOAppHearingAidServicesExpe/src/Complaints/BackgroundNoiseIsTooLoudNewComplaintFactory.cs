/*
 * Builds the background-noise-too-loud complaint from two actions taken by type from the caller's
 * dictionary through AddAction: the low-frequency gain decrease and the single-mic noise reduction
 * increase.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class BackgroundNoiseIsTooLoudNewComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<DecreaseLowFrequencyGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseSingleMicNoiseReductionAction>(actionDictionary, actions);
            // Shares the MaleFemaleLSNR audio choice with the can't-hear-well-in-noise complaint;
            // the filter is handed on untouched.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_BackgroundNoiseIsTooLoudQuestion.ToString(), actions, ExpertAssistantAudioFile.MaleFemaleLSNR, filter);
        }
    }
}
