/*
 * Builds the lisping-is-distracting complaint with the MaleFemale audio choice and the filter
 * passed through unchanged. Its two frequency-translation actions, range decrease and disabling,
 * are fetched by type from the caller's dictionary.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class LispingIsDistractingComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            // The range decrease comes before disabling, following the alphabetical order of the
            // type names.
            ExpertAssistantComplaint.AddAction<DecreaseFrequencyTranslationRangeAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DisableFrequencyTranslationAction>(actionDictionary, actions);
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_LispingIsDistractingQuestion.ToString(), actions, ExpertAssistantAudioFile.MaleFemale, filter);
        }
    }

}
