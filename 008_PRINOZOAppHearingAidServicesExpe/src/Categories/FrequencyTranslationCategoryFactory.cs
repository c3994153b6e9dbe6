/*
 * Builds the frequency translation category from three named complaint factory types. The shared
 * complaint dictionary and one new list are passed to ExpertAssistantCategory.AddComplaint for
 * each type in turn. That list, with the string form of a DORMEREX2StringKeys member, then goes to
 * the ExpertAssistantCategory constructor. The list is created first, used by every AddComplaint
 * call and only then handed over, so that order of steps must stay.
 */
namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Categories
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints;
    using PRINOZO.Resources;

    /// <summary>
    /// Contains logic for making a <see cref="FrequencyTranslationCategoryFactory"/>
    /// </summary>
    public class FrequencyTranslationCategoryFactory : IExpertAssistantCategoryFactory
    {
        public IExpertAssistantCategory CreateCategory(Dictionary<Type, IExpertAssistantComplaint> complaintDictionary)
        {
            var complaintList = new List<IExpertAssistantComplaint>();

            // Only the type argument changes between these calls. To add or drop a complaint here,
            // add or remove a line naming its factory type.
            ExpertAssistantCategory.AddComplaint<SSoundsAreTooLispyComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<SSoundsAreUnnaturalComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<LispingIsDistractingComplaintFactory>(complaintDictionary, complaintList);

            // The category name is a resource key's string form rather than display text, so it
            // has to match a member that exists in DORMEREX2StringKeys.
            return new ExpertAssistantCategory(DORMEREX2StringKeys.CategoryFrequencyTranslation.ToString(), 
                complaintList);
        }
    }
}
