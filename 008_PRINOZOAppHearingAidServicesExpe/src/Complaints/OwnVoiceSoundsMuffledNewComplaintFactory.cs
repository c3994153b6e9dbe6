/*
 * Builds the own-voice-muffled complaint. Five named action types are each passed, with the shared
 * action dictionary and one new list, to ExpertAssistantComplaint.AddAction. The list is then
 * handed to the ExpertAssistantComplaint constructor together with the ComplaintOwnMuffled key,
 * the NoChange audio file value and the caller's filter, which is passed through untouched.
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
    ///     Contains logic for making a <see cref="OwnVoiceSoundsMuffledNewComplaintFactory" />
    /// </summary>
    public class OwnVoiceSoundsMuffledNewComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // The type argument is the only thing that changes between calls, and the lines run in
            // the order written. Reordering them changes the order in which AddAction sees them.
            ExpertAssistantComplaint.AddAction<ConsiderVentModificationsAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseLowFrequencyGainAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<IncreaseHighFrequencyGain3125to16000Action>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<IncreaseLoudGainAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<IncreaseMaximumOutputAction>(actionDictionary, actionList);

            // This is the only complaint factory shown that passes
            // ExpertAssistantAudioFile.NoChange; the others name a specific audio value or None.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintOwnMuffled.ToString(),
                actionList,
                ExpertAssistantAudioFile.NoChange,
                filter);
        }
    }
}
