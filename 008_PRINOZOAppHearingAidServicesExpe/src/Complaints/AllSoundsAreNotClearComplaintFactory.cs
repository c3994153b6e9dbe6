/*
 * Builds the complaint named by the ConversationsAreNotClear string key and paired with the Birds
 * audio file. Its actions are four action types looked up in the shared action dictionary, kept in
 * the order of the AddAction calls. A type missing from the dictionary throws, and a null entry is
 * skipped. No complaint filters are passed, so setting any filter value later excludes this
 * complaint.
 */
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;
using System;
using System.Collections.Generic;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class AllSoundsAreNotClearComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            List<IExpertAssistantAction> actions = new List<IExpertAssistantAction>();

            ExpertAssistantComplaint.AddAction<EnableFrequencyTranslationAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseHighFrequencyGain1875to9750Action>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseMidFrequencyGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseOverallGainAction>(actionDictionary, actions);

            return new ExpertAssistantComplaint(nameof(DORMEREX2StringKeys.TestFitting_ExpertAssistant_ConversationsAreNotClear), actions, ExpertAssistantAudioFile.Birds, filter);
        }
    }
}
