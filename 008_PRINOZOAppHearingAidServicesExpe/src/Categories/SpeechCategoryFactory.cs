/*
 * Builds the speech complaint category. It passes each complaint factory type, the caller's
 * complaintDictionary keyed by System.Type, and one new list to AddComplaint, then wraps that list
 * in an ExpertAssistantCategory named by the speech string key.
 */
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints;
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Categories
{
    public class SpeechCategoryFactory : IExpertAssistantCategoryFactory
    {
        public IExpertAssistantCategory CreateCategory(Dictionary<System.Type, IExpertAssistantComplaint> complaintDictionary)
        {
            // A new list is created on every call, so categories built by separate calls never
            // share a complaint list.
            var complaints = new List<IExpertAssistantComplaint>();
            // The seven calls run in this order against the same list, so moving a line changes
            // the order in which AddComplaint sees the factories.
            ExpertAssistantCategory.AddComplaint<SpeechSoundsSharpOrHarshComplaintFactory>(complaintDictionary, complaints);
            ExpertAssistantCategory.AddComplaint<SpeechSoundsMuffledOrMuddyComplaintFactory>(complaintDictionary, complaints);
            ExpertAssistantCategory.AddComplaint<SpeechIsTooSoftComplaintFactory>(complaintDictionary, complaints);
            ExpertAssistantCategory.AddComplaint<SpeechIsLispyComplaintFactory>(complaintDictionary, complaints);
            ExpertAssistantCategory.AddComplaint<SpeechWafflesOrWaiversComplaintFactory>(complaintDictionary, complaints);
            ExpertAssistantCategory.AddComplaint<VoicesAreTooLoudComplaintFactory>(complaintDictionary, complaints);
            ExpertAssistantCategory.AddComplaint<TalkingIntoAFanSoundComplaintFactory>(complaintDictionary, complaints);

            var category = new ExpertAssistantCategory(DORMEREX2StringKeys.App_ExpertAssistant_Category_Complaint_Speech.ToString(), complaints);

            return category;
        }
    }
}
