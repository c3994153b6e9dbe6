/*
 * Builds the loudness category from six named complaint factory types. Each type, with the shared
 * complaint dictionary and one list created per call, is passed to
 * ExpertAssistantCategory.AddComplaint. The resulting list is wrapped in an
 * ExpertAssistantCategory named by the CategoryLoudness key's string form. Because a new list is
 * made on every call, categories from repeated calls never share a list.
 */
namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Categories
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints;
    using PRINOZO.Resources;

    /// <summary>
    /// Contains logic for making a <see cref="LoudnessCategoryFactory"/>
    /// </summary>
    public class LoudnessCategoryFactory : IExpertAssistantCategoryFactory
    {
        public IExpertAssistantCategory CreateCategory(Dictionary<Type, IExpertAssistantComplaint> complaintDictionary) 
        {
            var complaintList = new List<IExpertAssistantComplaint>();

            // The calls run in the order written, so a new complaint line goes where it should
            // stand relative to the others.
            ExpertAssistantCategory.AddComplaint<AllSoundsAreTooSoftComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<AllSoundsAreTooLoudNewComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<LoudSoundsAreTooLoudComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<KeysRattlingPaperRustlingTooLoudComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<WaterRunningTooLoudComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<DishesClatteringTooLoudComplaintFactory>(complaintDictionary, complaintList);

            // The list is passed only after every AddComplaint call, so the category is given the
            // full set of complaints at construction.
            return new ExpertAssistantCategory(DORMEREX2StringKeys.CategoryLoudness.ToString(), 
                complaintList);
        }
    }
}
