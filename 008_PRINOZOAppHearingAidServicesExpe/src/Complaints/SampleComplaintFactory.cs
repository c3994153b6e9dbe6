/*
 * Builds a sample complaint from three sample action types, named by a literal string. It uses the
 * longer constructor form, which takes two extra ExpertAssistantComplaintFilter values, Feedback
 * and Meco, after the caller's filter. The class is marked ExpertAssistantTest(false).
 */
namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
    using PRINOZO.Common.ComponentFramework.Data;

    /// <summary>
    ///     Contains logic for making a <see cref="SampleComplaintFactory" />
    /// </summary>
    [ExpertAssistantTest(false)]
    public class SampleComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actionList = new List<IExpertAssistantAction>();

            // The three sample action types are added in the order written, through the same
            // shared-dictionary-and-list pattern.
            ExpertAssistantComplaint.AddAction<SampleAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<SampleUnimplementedAction>(actionDictionary, actionList);
            ExpertAssistantComplaint.AddAction<SampleActionWithCustomCallback>(actionDictionary, actionList);

            // The name is a literal, not a resource key, and the audio value is None. The two
            // trailing filter values are passed in addition to, not instead of, the caller's
            // filter.
            return new ExpertAssistantComplaint("ExpertAssistantSampleComplaint",
                actionList,
                ExpertAssistantAudioFile.None,
                filter,
                ExpertAssistantComplaintFilter.Feedback,
                ExpertAssistantComplaintFilter.Meco);
        }
    }
}
