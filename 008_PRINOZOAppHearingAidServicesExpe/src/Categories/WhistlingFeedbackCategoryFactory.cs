/*
 * Builds the whistling feedback category. A single AddComplaint call for
 * HearingDeviceIsWhistlingComplaintFactory receives a new list, which is then wrapped in an
 * ExpertAssistantCategory under the whistling feedback string key.
 */
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints;
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Categories
{
    public class WhistlingFeedbackCategoryFactory : IExpertAssistantCategoryFactory
    {
        public IExpertAssistantCategory CreateCategory(Dictionary<System.Type, IExpertAssistantComplaint> complaintDictionary)
        {
            // Created fresh on every call and handed to the category after the single AddComplaint
            // call.
            var complaints = new List<IExpertAssistantComplaint>();
            ExpertAssistantCategory.AddComplaint<HearingDeviceIsWhistlingComplaintFactory>(complaintDictionary, complaints);

            var category = new ExpertAssistantCategory(DORMEREX2StringKeys.App_ExpertAssistant_Category_Complaint_WhistlingFeedback.ToString(), complaints);

            return category;
        }
    }
}
