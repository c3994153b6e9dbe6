/*
 * Design-time option adjustment whose choice list is created empty in the constructor. Its
 * selected choice and binaural text are set separately, and nothing requires SelectedChoice to be
 * one of AvailableChoices.
 */
using System.Collections.ObjectModel;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AdjustmentBinding.DesignTime
{
    public class OptionAdjustmentDesignTimeViewModel : PropertyChangedViewModel
    {
        public OptionAdjustmentDesignTimeViewModel()
        {
            AvailableChoices = new ObservableCollection<OptionAdjustmentDesignTimeChoice>();
        }

        public ObservableCollection<OptionAdjustmentDesignTimeChoice> AvailableChoices { get; }

        public OptionAdjustmentDesignTimeChoice SelectedChoice { get; set; }

        public string BinauralDisplayText { get; set; }
    }
}
