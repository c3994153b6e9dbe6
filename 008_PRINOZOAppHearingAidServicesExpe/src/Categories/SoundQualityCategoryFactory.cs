/*
 * Builds the sound quality category, the largest category shown, from fourteen named complaint
 * factory types. Each type goes to ExpertAssistantCategory.AddComplaint together with the shared
 * complaint dictionary and one list created for this call. The list is then passed with the
 * CategorySoundQuality key's string form to the ExpertAssistantCategory constructor. The
 * category's contents are fixed at compile time by these type arguments. Any complaint factory
 * type that should appear here has to be listed explicitly, and the dictionary's contents are
 * never enumerated the way the All category does.
 */
namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Categories
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints;
    using PRINOZO.Resources;

    /// <summary>
    /// Contains logic for making a <see cref="SoundQualityCategoryFactory"/>
    /// </summary>
    public class SoundQualityCategoryFactory : IExpertAssistantCategoryFactory
    {
        public IExpertAssistantCategory CreateCategory(Dictionary<Type, IExpertAssistantComplaint> complaintDictionary)
        {
            var complaintList = new List<IExpertAssistantComplaint>();

            // The list grows across these calls in the order written, from the plugged-ear factory
            // down to the fan-sound factory. Inserting a line between two others places that
            // complaint's call at that point.
            ExpertAssistantCategory.AddComplaint<MyEarFeelsPluggedComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<AllSoundsAreTinnyComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<AllSoundsAreNotClearComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<AllSpeechSoundsHollowComplaintFactory>(complaintDictionary, complaintList);
            // Several factory types here share the HearingDevice prefix. Check each type name
            // against the Complaints namespace when editing, since a near miss will name a
            // different type or fail to compile.
            ExpertAssistantCategory.AddComplaint<HearingDeviceIsChirpingComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<HearingDeviceIsFadingInQuietEnvironmentsComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<HearingDeviceHasStaticComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<HearingDeviceIsPumpingComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<HearingDeviceIsBuzzingComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<HearingDeviceIsWeakComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<HearingDeviceIsNoisyComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<SoundsAreBoomingComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<SoundsAreDistortedComplaintFactory>(complaintDictionary, complaintList);
            ExpertAssistantCategory.AddComplaint<TalkingIntoAFanSoundComplaintFactory>(complaintDictionary, complaintList);

            // Construction waits until every AddComplaint call has run, so the category receives
            // the list in its final state.
            return new ExpertAssistantCategory(DORMEREX2StringKeys.CategorySoundQuality.ToString(), 
                complaintList);
        }
    }
}
