/*
 * Builds the speech-too-soft complaint from three action types that raise loud gain, mid-frequency
 * gain and overall gain. Each goes, with the shared action dictionary and a new list, through
 * ExpertAssistantComplaint.AddAction. The list is then wrapped with the
 * ComplaintSpeechIsNotLoudEnough key, the MaleFemale audio value and the caller's filter.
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
    ///     Contains logic for making a <see cref="SpeechIsTooSoftComplaintFactory" />
    /// </summary>
    public class SpeechIsTooSoftComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // Only the type arguments differ between these calls; the list and dictionary are the
            // same throughout.
            ExpertAssistantComplaint.AddAction<IncreaseLoudGainAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<IncreaseMidFrequencyGainAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<IncreaseOverallGainAction>(actionDictionary, actionList);

            // The constructor runs after all AddAction calls, so the complaint gets the list as
            // they left it.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSpeechIsNotLoudEnough.ToString(),
                actionList,
                ExpertAssistantAudioFile.MaleFemale,
                filter);
        }
    }
}
