using System.Collections.Generic;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    /// <summary>
    /// A named group of complaints.
    /// </summary>
    public interface IExpertAssistantCategory
    {
        bool Include { get; }

        string NameStringKey { get; }

        IReadOnlyList<IExpertAssistantComplaint> Complaints { get; }
    }
}
