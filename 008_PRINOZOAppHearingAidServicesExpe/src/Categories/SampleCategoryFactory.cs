/*
 * Builds a sample category holding the complaint tied to SampleComplaintFactory, named by a
 * literal string instead of a DORMEREX2StringKeys member. The class carries
 * ExpertAssistantTest(false), just as SampleComplaintFactory does.
 */
namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Categories
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints;

    /// <summary>
    /// Contains logic for making a <see cref="SampleCategoryFactory"/>
    /// </summary>
    [ExpertAssistantTest(false)]
    public class SampleCategoryFactory : IExpertAssistantCategoryFactory
    {
        public IExpertAssistantCategory CreateCategory(Dictionary<Type, IExpertAssistantComplaint> complaintDictionary) 
        {
            var complaintList = new List<IExpertAssistantComplaint>();

            // The single AddComplaint call uses the same shared-dictionary-and-list pattern as the
            // other category factories.
            ExpertAssistantCategory.AddComplaint<SampleComplaintFactory>(complaintDictionary, complaintList);

            // This literal name is not drawn from the resource keys, so changing it here changes
            // the category name directly.
            return new ExpertAssistantCategory("ExpertAssistantSampleCategory",
                complaintList);
        }
     }
}
