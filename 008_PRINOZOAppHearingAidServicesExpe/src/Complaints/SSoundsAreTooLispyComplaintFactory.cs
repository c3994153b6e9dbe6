/*
 * Builds the complaint for overly lispy S sounds. Two frequency translation action types go
 * through ExpertAssistantComplaint.AddAction with the shared action dictionary and a new list. The
 * list is then wrapped with the ComplaintSsoundsAreTooLispy key, the MaleFemale audio value and
 * the unchanged filter.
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
    ///     Contains logic for making a <see cref="SSoundsAreTooLispyComplaintFactory" />
    /// </summary>
    public class SSoundsAreTooLispyComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // The list is made fresh above and is used only by these calls and the constructor, so
            // no other complaint sees its entries.
            ExpertAssistantComplaint.AddAction<DecreaseFrequencyTranslationGainAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<DisableFrequencyTranslationAction>(actionDictionary, actionList);

            // The filter argument is forwarded as given and is never read or changed in this
            // method.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSsoundsAreTooLispy.ToString(),
                actionList,
                ExpertAssistantAudioFile.MaleFemale,
                filter);
        }
    }
}
