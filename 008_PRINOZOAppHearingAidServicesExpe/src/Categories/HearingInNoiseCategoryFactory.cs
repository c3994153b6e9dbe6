/*
 * Builds the hearing-in-noise category. Five named complaint factory types are each passed, with
 * the shared complaint dictionary and one new list, to ExpertAssistantCategory.AddComplaint. The
 * filled list is then wrapped with the CategoryHearingIfNoise key's string form. Nothing is
 * filtered or checked here, so whatever AddComplaint does with a missing dictionary entry decides
 * how the list turns out.
 */
namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Categories
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints;
    using PRINOZO.Resources;

    /// <summary>
    /// Contains logic for making a <see cref="HearingInNoiseCategoryFactory"/>
    /// </summary>
    public class HearingInNoiseCategoryFactory : IExpertAssistantCategoryFactory
    {
        public IExpertAssistantCategory CreateCategory(Dictionary<Type, IExpertAssistantComplaint> complaintDictionary) 
        {
            var complaintList = new List<IExpertAssistantComplaint>();

            // The same dictionary and list go to every call, so each call adds to what the calls
            // before it already put in the list.
            ExpertAssistantCategory.AddComplaint<CantHearWellInNoiseComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<HearingDeviceIsFadingInNoisyEnvironmentsComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<HearDistantSoundsBetterThanCloseComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<HearingDeviceShutsDownInNoisyEnvironmentsComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<BackgroundNoiseIsTooLoudNewComplaintFactory>(complaintDictionary, complaintList);

            // The key is used as it stands; its spelling must match the DORMEREX2StringKeys
            // member, whatever text that member resolves to.
            return new ExpertAssistantCategory(DORMEREX2StringKeys.CategoryHearingIfNoise.ToString(), 
                complaintList);
        }
    }
}
