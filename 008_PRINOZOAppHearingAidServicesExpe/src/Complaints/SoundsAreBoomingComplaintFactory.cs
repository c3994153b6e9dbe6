/*
 * Builds the booming-sounds complaint. Three action types, aimed at low-frequency gain, maximum
 * output and overall gain, are passed with the shared action dictionary and a new list to
 * ExpertAssistantComplaint.AddAction. The list is then wrapped with the ComplaintSoundsAreBooming
 * key, the MaleLSNR audio value and the unchanged filter.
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
    ///     Contains logic for making a <see cref="SoundsAreBoomingComplaintFactory" />
    /// </summary>
    public class SoundsAreBoomingComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // Each call reuses the same dictionary and list, so later calls see the list as
            // earlier calls left it.
            ExpertAssistantComplaint.AddAction<DecreaseLowFrequencyGainAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseMaximumOutput1Action>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DecreaseOverallGainAction>(actionDictionary, actionList);

            // This factory and the distorted-sounds factory are the ones shown that pass
            // ExpertAssistantAudioFile.MaleLSNR instead of MaleFemale.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSoundsAreBooming.ToString(),
                actionList,
                ExpertAssistantAudioFile.MaleLSNR,
                filter);
        }
    }
}
