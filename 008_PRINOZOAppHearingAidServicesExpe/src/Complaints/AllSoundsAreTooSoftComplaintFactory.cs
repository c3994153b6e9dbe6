/*
 * Builds the complaint named by the SoundsAreTooSoft string key and paired with the MusicClassical
 * audio file, from four action types in the shared action dictionary, kept in call order.
 */
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;
using System;
using System.Collections.Generic;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class AllSoundsAreTooSoftComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            List<IExpertAssistantAction> actions = new List<IExpertAssistantAction>();

            // Each call throws NotImplementedException when its type was never registered as a
            // key, which stops the whole service constructor rather than just this complaint.
            ExpertAssistantComplaint.AddAction<IncreaseLowFrequencyGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseMaximumOutputAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseOverallGainAction>(actionDictionary, actions);
            ExpertAssistantComplaint.AddAction<IncreaseSoftGainByAdjustmentOffsetAction>(actionDictionary, actions);

            return new ExpertAssistantComplaint(nameof(DORMEREX2StringKeys.TestFitting_ExpertAssistant_SoundsAreTooSoft), actions, ExpertAssistantAudioFile.MusicClassical, filter);
        }
    }
}
