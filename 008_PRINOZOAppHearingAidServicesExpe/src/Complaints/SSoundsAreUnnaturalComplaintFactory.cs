/*
 * Builds the complaint for unnatural S sounds in the same way as the lispy-S factory. The one
 * difference in its actions is that DecreaseFrequencyTranslationRangeAction is passed where that
 * factory passes DecreaseFrequencyTranslationGainAction. Both factories add
 * DisableFrequencyTranslationAction and use the MaleFemale audio value.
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
    ///     Contains logic for making a <see cref="SSoundsAreUnnaturalComplaintFactory" />
    /// </summary>
    public class SSoundsAreUnnaturalComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // Each action type is handed, with the shared dictionary and this call's list, to
            // AddAction one at a time.
            ExpertAssistantComplaint.AddAction<DecreaseFrequencyTranslationRangeAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DisableFrequencyTranslationAction>(actionDictionary, actionList);

            // The key, list, audio value and filter are passed positionally, so their order must
            // match the constructor's parameters.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSsoundsAreUnnatural.ToString(),
                actionList,
                ExpertAssistantAudioFile.MaleFemale,
                filter);
        }
    }
}
