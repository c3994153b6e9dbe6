/*
 * Builds a sample complaint from the single action type SampleActionNoFactory. It uses the same
 * literal-name and extra-filter constructor form as SampleComplaintFactory, but is marked
 * ExpertAssistantTest(true) where that factory is marked false.
 */
namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
    using PRINOZO.Common.ComponentFramework.Data;

    /// <summary>
    ///     Contains logic for making a <see cref="SampleErrorComplaintFactory" />
    /// </summary>
    [ExpertAssistantTest(true)]
    public class SampleErrorComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // Only this one action type is passed to AddAction, so the list holds whatever that
            // call leaves in it.
            ExpertAssistantComplaint.AddAction<SampleActionNoFactory>(actionDictionary, actionList);

            // The trailing Feedback and Meco values match those in SampleComplaintFactory.
            return new ExpertAssistantComplaint("ExpertAssistantSampleErrorComplaint",
                actionList,
                ExpertAssistantAudioFile.None,
                filter,
                ExpertAssistantComplaintFilter.Feedback,
                ExpertAssistantComplaintFilter.Meco);
        }
    }
}
