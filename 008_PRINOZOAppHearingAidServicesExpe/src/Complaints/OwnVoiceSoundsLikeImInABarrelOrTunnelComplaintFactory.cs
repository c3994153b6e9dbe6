/*
 * Builds the own-voice-barrel-or-tunnel complaint. AddAction fetches eight action types from the
 * caller's dictionary into a fresh list. That list goes, with the question key text, the NoChange
 * audio choice and the unchanged filter, into a new ExpertAssistantComplaint.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class OwnVoiceSoundsLikeImInABarrelOrTunnelComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            // Uses ConsiderVentAndorShellModificationsAction rather than the
            // ConsiderVentModificationsAction requested by the hollow and echoes complaints.
            ExpertAssistantComplaint.AddAction<ConsiderVentAndorShellModificationsAction>(actionDictionary, actions);
            // The two frequency translation actions, gain and range decrease, appear here and in
            // neither of the other own-voice complaints.
            ExpertAssistantComplaint.AddAction<DecreaseFrequencyTranslationGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseFrequencyTranslationRangeAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseGainBelow500HzAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseGainBelow800HzAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseLoudGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseLowFrequencyGainAction>(actionDictionary, actions);
            // The list ends with the low-frequency loud gain decrease; unlike the hollow
            // complaint, no gain increase follows.
            ExpertAssistantComplaint.AddAction<DecreaseLowFrequencyLoudGainAction>(actionDictionary, actions);

            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_OwnVoiceSoundsLikeImInABarrelOrTunnelQuestion.ToString(), actions, ExpertAssistantAudioFile.NoChange, filter);
        }
    }
}
