/*
 * Builds the own-voice category by passing four named complaint factory types, one by one, to
 * ExpertAssistantCategory.AddComplaint with the shared complaint dictionary and a new list. The
 * list is then wrapped with the CategoryOwnVoice key's string form. The pattern matches the other
 * category factories; only the type arguments and the key differ.
 */
namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Categories
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints;
    using PRINOZO.Resources;

    /// <summary>
    /// Contains logic for making a <see cref="OwnVoiceCategoryFactory"/>
    /// </summary>
    public class OwnVoiceCategoryFactory : IExpertAssistantCategoryFactory
    {
        public IExpertAssistantCategory CreateCategory(Dictionary<Type, IExpertAssistantComplaint> complaintDictionary)
        {
            var complaintList = new List<IExpertAssistantComplaint>();

            // Each line differs only in its type argument, which is the whole of this category's
            // makeup.
            ExpertAssistantCategory.AddComplaint<OwnVoiceSoundsLikeImInABarrelOrTunnelComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<MyOwnVoiceEchoesComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<MyOwnVoiceSoundsHollowComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<OwnVoiceSoundsMuffledNewComplaintFactory>(complaintDictionary, complaintList);

            // The category is built only after the list has been through every AddComplaint call.
            return new ExpertAssistantCategory(DORMEREX2StringKeys.CategoryOwnVoice.ToString(), 
                complaintList);
        }
    }
}
