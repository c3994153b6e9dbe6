/*
 * Builds the keys-rattling-or-paper-rustling complaint with the Keys audio choice. AddAction
 * fetches four reduction action types from the caller's dictionary: frequency translation gain,
 * high-frequency gain, high-frequency loud gain and high-frequency output.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class KeysRattlingPaperRustlingTooLoudComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<DecreaseFrequencyTranslationGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyGain3125to16000Action>(actionDictionary, actions);
            // This entry sets the list apart from the dishes complaint, which has no loud-gain
            // entry and asks for DecreaseMaximumOutput1Action instead.
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyLoudGain3125to16000Action>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyOutputAction>(actionDictionary, actions);
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_KeysRattlingPaperRustlingTooLoudQuestion.ToString(), actions, ExpertAssistantAudioFile.Keys, filter);
        }
    }

}
