/*
 * Builds a complaint from four action types covering gain above 4K, high-frequency maximum output
 * and frequency translation. Each is passed with the shared action dictionary and a new list to
 * ExpertAssistantComplaint.AddAction. The list is then wrapped with the MaleFemale audio value and
 * the caller's filter.
 */
namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Resources;
    using DORMEREX2StringKeys = PRINOZO.Resources.DORMEREX2StringKeys;

    /// <summary>
    ///     Contains logic for making a <see cref="SpeechIsLispyComplaintFactory" />
    /// </summary>
    public class SpeechIsLispyComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // Each line hands the shared dictionary, this call's list and one action type to
            // AddAction, in the order written.
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyGainOver4KAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyMaximumOutput3125to16000Action>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseFrequencyTranslationGainAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DisableFrequencyTranslationAction>(actionDictionary, actionList);

            // The key passed is ComplaintSpeechIsNotClear, not a key matching the class name, so
            // the complaint's name comes from that member.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSpeechIsNotClear.ToString(),
                actionList,
                ExpertAssistantAudioFile.MaleFemale,
                filter);
        }
    }
}
