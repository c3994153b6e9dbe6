/*
 * Builds the category keyed by CategorySpeechIsNotLoudEnough from four complaint factory types.
 * Each type goes, with the shared complaint dictionary and one new list, through
 * ExpertAssistantCategory.AddComplaint. The list is then wrapped in an ExpertAssistantCategory.
 * Besides a soft-speech complaint, the category also lists voices-too-loud and sharp-or-harsh
 * factory types, so it is not limited to what its key's name suggests.
 */
namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Categories
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints;
    using PRINOZO.Resources;

    /// <summary>
    /// Contains logic for making a <see cref="SpeechNotLoudCategoryFactory"/>
    /// </summary>
    public class SpeechNotLoudCategoryFactory : IExpertAssistantCategoryFactory
    {
        public IExpertAssistantCategory CreateCategory(Dictionary<Type, IExpertAssistantComplaint> complaintDictionary)
        {
            var complaintList = new List<IExpertAssistantComplaint>();

            // All four calls share the list and dictionary, so each builds on the list left by the
            // one before.
            ExpertAssistantCategory.AddComplaint<SpeechIsTooSoftComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<VoicesAreTooLoudComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<SpeechSoundsMuffledOrMuddyComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<SpeechSoundsSharpOrHarshComplaintFactory>(complaintDictionary, complaintList);

            // The name is the key's string form, passed along with the list filled above.
            return new ExpertAssistantCategory(DORMEREX2StringKeys.CategorySpeechIsNotLoudEnough.ToString(), 
                complaintList);
        }
    }
}
