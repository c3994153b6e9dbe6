using System.Collections.Generic;
using System.ComponentModel;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    /// <summary>
    /// A complaint with the actions that address it; raises PropertyChanged when Include changes.
    /// </summary>
    public interface IExpertAssistantComplaint : INotifyPropertyChanged
    {
        bool Include { get; }

        string NameStringKey { get; }

        IReadOnlyList<IExpertAssistantAction> Actions { get; }

        ExpertAssistantAudioFile AudioFile { get; }
    }
}
