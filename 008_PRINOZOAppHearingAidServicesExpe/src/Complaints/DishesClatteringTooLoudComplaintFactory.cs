/*
 * Builds the dishes-clattering-too-loud complaint from four reduction actions fetched by type from
 * the caller's dictionary: frequency translation gain, high-frequency gain, high-frequency output
 * and maximum output. It uses the Dishes audio choice.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class DishesClatteringTooLoudComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            // The AddAction calls follow alphabetical order of the action type names, and the
            // other complaint factories keep the same order.
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<DecreaseFrequencyTranslationGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyGain3125to16000Action>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyOutputAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseMaximumOutput1Action>(actionDictionary, actions);
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_DishesClatteringTooLoudQuestion.ToString(), actions, ExpertAssistantAudioFile.Dishes, filter);
        }
    }

}
