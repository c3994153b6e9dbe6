using System;
using System.Collections.Generic;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    /// <summary>
    /// Makes one category from the complaints, keyed by their factory types; discovered by <see cref="ExpertAssistantService"/>.
    /// </summary>
    public interface IExpertAssistantCategoryFactory
    {
        IExpertAssistantCategory CreateCategory(Dictionary<Type, IExpertAssistantComplaint> complaintDictionary);
    }
}
