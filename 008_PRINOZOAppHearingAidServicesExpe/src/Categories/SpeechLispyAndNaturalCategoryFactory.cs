/*
 * Builds the category keyed by CategorySpeechIsAUnnaturalOrLispy from two complaint factory types.
 * Each is passed with the shared complaint dictionary and a new list to
 * ExpertAssistantCategory.AddComplaint. The list then goes to the ExpertAssistantCategory
 * constructor.
 */
namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Categories
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints;
    using PRINOZO.Resources;

    /// <summary>
    /// Contains logic for making a <see cref="SpeechLispyAndNaturalCategoryFactory"/>
    /// </summary>
    public class SpeechLispyAndNaturalCategoryFactory : IExpertAssistantCategoryFactory
    {
        public IExpertAssistantCategory CreateCategory(Dictionary<Type, IExpertAssistantComplaint> complaintDictionary)
        {
            var complaintList = new List<IExpertAssistantComplaint>();

            // The type argument alone selects the complaint, and the order of these two calls is
            // the order they act on the list.
            ExpertAssistantCategory.AddComplaint<SpeechIsLispyComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<SpeechWafflesOrWaiversComplaintFactory>(complaintDictionary, complaintList);

            // The key names a member as written; the factory's class name and the key name differ
            // in wording, so search by the key when tracing it.
            return new ExpertAssistantCategory(DORMEREX2StringKeys.CategorySpeechIsAUnnaturalOrLispy.ToString(), 
                complaintList);
        }
    }
}
