/*
 * Builds the fading-in-quiet-environments complaint from one action type, the quiet noise control
 * feature decrease, with the NoChange audio choice and the caller's filter.
 */
using System;
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Complaints
{
    public class HearingDeviceIsFadingInQuietEnvironmentsComplaintFactory : IExpertAssistantComplaintFactory
    {
        public IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter)
        {
            var actions = new List<IExpertAssistantAction>();
            ExpertAssistantComplaint.AddAction<DecreaseQuietNoiseControlFeatureAction>(actionDictionary, actions);
            // The question text is the ToString form of the
            // HearingDeviceSoundsQuieterAtEndOfTheDay key.
            return new ExpertAssistantComplaint(DORMEREX2StringKeys.ComplaintSelection_HearingDeviceSoundsQuieterAtEndOfTheDayQuestion.ToString(), actions, ExpertAssistantAudioFile.NoChange, filter);
        }
    }

}
