/*
 * Builds the complaint named by the SoundsAreTooLoud_New string key and paired with the
 * MusicClassical audio file, from four action types read out of the shared action dictionary in
 * call order.
 */
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;
using System;
using System.Collections.Generic;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class AllSoundsAreTooLoudNewComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            // AddAction fills this list and leaves out any action type whose dictionary entry is
            // null, so the list may hold fewer than four actions.
            List<IExpertAssistantAction> actions = new List<IExpertAssistantAction>();

            ExpertAssistantComplaint.AddAction<DecreaseLoudGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseLowFrequencyGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseMaximumOutput1Action>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<DecreaseOverallGainAction>(actionDictionary, actions);

            return new ExpertAssistantComplaint(nameof(DORMEREX2StringKeys.TestFitting_ExpertAssistant_SoundsAreTooLoud_New), actions, ExpertAssistantAudioFile.MusicClassical, filter);
        }
    }
}
