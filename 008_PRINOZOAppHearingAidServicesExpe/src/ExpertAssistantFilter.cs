/*
 * Holds the optional complaint filter value shared by all complaints and raises PropertyChanged
 * only when the value actually changes. Null means no filtering, so every complaint is included.
 */
using System.ComponentModel;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    public class ExpertAssistantFilter : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ExpertAssistantComplaintFilter? _expertAssistantComplaintFilter;

        public ExpertAssistantComplaintFilter? ExpertAssistantComplaintFilter
        {
            get => _expertAssistantComplaintFilter;
            set
            {
                if (this._expertAssistantComplaintFilter != value)
                {
                    this._expertAssistantComplaintFilter = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ExpertAssistantComplaintFilter)));
                }
            }
        }
    }
}
