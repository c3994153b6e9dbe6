using System;
using System.Collections.Generic;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    /// <summary>
    /// Makes one complaint from the actions made for the hearing aid; discovered by <see cref="ExpertAssistantService"/>.
    /// </summary>
    public interface IExpertAssistantComplaintFactory
    {
        IExpertAssistantComplaint CreateComplaint(Dictionary<Type, IExpertAssistantAction> actionDictionary, ExpertAssistantFilter filter);
    }
}
