/*
 * Builds the running-water complaint from three action types lowering frequency translation gain,
 * loud gain and maximum output. Each goes through ExpertAssistantComplaint.AddAction with the
 * shared action dictionary and a list made for this call. The list is then wrapped with the
 * ComplaintWaterRunning key, the WaterFaucet audio value and the caller's filter.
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
    /// Contains logic for making a <see cref="WaterRunningTooLoudComplaintFactory"/>
    /// </summary>
    public class WaterRunningTooLoudComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // The type arguments alone decide which actions this complaint offers, in the order
            // listed.
            ExpertAssistantComplaint.AddAction<DecreaseFrequencyTranslationGainAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseLoudGainAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseMaximumOutput1Action>(actionDictionary, actionList);

            // This is the only factory shown that passes ExpertAssistantAudioFile.WaterFaucet; the
            // others use speech-based or sample values.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintWaterRunning.ToString(), 
                actionList,
                ExpertAssistantAudioFile.WaterFaucet,
                filter);
        }
    }
}
