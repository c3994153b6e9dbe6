/*
 * Builds the muffled-or-muddy speech complaint from three action types raising high-frequency
 * gain, loud gain and soft gain. Each goes through ExpertAssistantComplaint.AddAction with the
 * shared action dictionary and a list made for this call. The list is then wrapped with the
 * ComplaintSpeechIsMuddyOrMuffled key, the MaleFemale audio value and the unchanged filter.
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
    ///     Contains logic for making a <see cref="SpeechSoundsMuffledOrMuddyComplaintFactory" />
    /// </summary>
    public class SpeechSoundsMuffledOrMuddyComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // The frequency span in each action type name is part of the type's name, so a
            // different span means a different type.
            ExpertAssistantComplaint.AddAction<IncreaseHighFrequencyGain1875to9750Action>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<IncreaseLoudGainAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<IncreaseSoftGain1250to3125Action>(actionDictionary, actionList);

            // All four constructor arguments are passed positionally in key, list, audio, filter
            // order.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSpeechIsMuddyOrMuffled.ToString(),
                actionList,
                ExpertAssistantAudioFile.MaleFemale,
                filter);
        }
    }
}
