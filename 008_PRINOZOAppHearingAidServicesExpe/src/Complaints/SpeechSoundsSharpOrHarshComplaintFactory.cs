/*
 * Builds the sharp-or-harsh speech complaint from four action types that each lower a gain or
 * output setting. Each is passed with the shared action dictionary and a new list to
 * ExpertAssistantComplaint.AddAction. The list then goes with the ComplaintSpeechIsSharpOrHarsh
 * key, the MaleFemale audio value and the caller's filter to the ExpertAssistantComplaint
 * constructor.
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
    ///     Contains logic for making a <see cref="SpeechSoundsSharpOrHarshComplaintFactory" />
    /// </summary>
    public class SpeechSoundsSharpOrHarshComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // DecreaseHighFrequencyGainOver4KAction is the same type used by the distorted and
            // lispy speech factories, so it may appear in several complaints.
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyGainOver4KAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyLoudGain4063to16000Action>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseHighFrequencyMaximumOutput4063to16000Action>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseLoudGainAction>(actionDictionary, actionList);

            // The list holds whatever the four AddAction calls left in it when the complaint is
            // built.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSpeechIsSharpOrHarsh.ToString(),
                actionList,
                ExpertAssistantAudioFile.MaleFemale,
                filter);
        }
    }
}
