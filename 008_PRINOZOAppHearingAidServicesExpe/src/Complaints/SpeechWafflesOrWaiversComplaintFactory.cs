/*
 * Builds a complaint from two action types, DecreaseSMNRAction and
 * SetFeedbackCancellerToStaticAction. Each is passed with the shared action dictionary and a new
 * list to ExpertAssistantComplaint.AddAction. The list is then wrapped with the
 * ComplaintSpeechWavesOrWarbleAudio key, the MaleFemale audio value and the caller's filter.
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
    ///     Contains logic for making a <see cref="SpeechWafflesOrWaiversComplaintFactory" />
    /// </summary>
    public class SpeechWafflesOrWaiversComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // SetFeedbackCancellerToStaticAction is also named by the talking-into-a-fan factory.
            ExpertAssistantComplaint.AddAction<DecreaseSMNRAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<SetFeedbackCancellerToStaticAction>(actionDictionary, actionList);

            // The key's wording differs from the class name, so look up the key, not the class,
            // when tracing the text.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSpeechWavesOrWarbleAudio.ToString(),
                actionList,
                ExpertAssistantAudioFile.MaleFemale,
                filter);
        }
    }
}
