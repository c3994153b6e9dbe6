/*
 * Builds the voices-too-loud complaint from three action types that lower loud gain, maximum
 * output and overall gain. Each is passed with the shared action dictionary and a new list to
 * ExpertAssistantComplaint.AddAction. The list is then wrapped with the ComplaintVoicesAreTooLoud
 * key, the MaleFemale audio value and the caller's filter.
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
    /// Contains logic for making a <see cref="VoicesAreTooLoudComplaintFactory"/>
    /// </summary>
    public class VoicesAreTooLoudComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // The booming-sounds factory names the same DecreaseMaximumOutput1Action and
            // DecreaseOverallGainAction types, but pairs them with DecreaseLowFrequencyGainAction
            // instead of DecreaseLoudGainAction.
            ExpertAssistantComplaint.AddAction<DecreaseLoudGainAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseMaximumOutput1Action>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseOverallGainAction>(actionDictionary, actionList);

            // The filter is forwarded without being read.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintVoicesAreTooLoud.ToString(), 
                actionList,
                ExpertAssistantAudioFile.MaleFemale,
                filter);
        }
    }
}
