/*
 * Exposes one hearing instrument's target curves per input level category. The constructor keeps
 * only the categories that the instrument's Target map contains and selects the first of them.
 * Each real change of the selection raises a change notice for TargetLevels. TargetLevels then
 * builds a new collection of frequency/level pairs from the wideband output spectrum of the
 * selected target, and it does this on every read.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.TechnicalToolbox
{
    public class TargetSideViewModel : ViewModelBase
    {
        #region Private Member Variables

        private readonly IFittingInstrument _fittingInstrument;

        private InputLevelCategory _selectedInputLevelCategory;
        
        #endregion

        #region Public Properties

        public InputLevelCategory SelectedInputLevelCategory
        {
            get => _selectedInputLevelCategory;
            set
            {
                // SetProperty returns true only when the value differs by Equals, so bindings
                // re-read TargetLevels only after a real change.
                if (SetProperty(ref _selectedInputLevelCategory, value))
                    OnPropertyChanged(nameof(TargetLevels));
            }
        }

        public ObservableCollection<InputLevelCategory> AvailableInputLevelCategories { get; }

        /// <summary>
        /// Nothing is cached: each get walks the tones again and returns a new collection, so the
        /// view sees new data only when PropertyChanged is raised for this name.
        /// </summary>
        public ObservableCollection<FrequencyValuePair> TargetLevels =>
            new ObservableCollection<FrequencyValuePair>(_fittingInstrument.Target[SelectedInputLevelCategory]
                .GetOutputSpectrum(Bandwidth.Wideband).Tones
                .Select(tone => new FrequencyValuePair(tone.Frequency, tone.Level)));

        #endregion
        
        #region Constructor, Initialize and Dispose

        public TargetSideViewModel(IFittingInstrument fittingInstrument)
        {
            _fittingInstrument = fittingInstrument;
            // This filters every value of the enum down to the keys present in Target, so the
            // indexer in TargetLevels is only used with a key that exists.
            AvailableInputLevelCategories = new ObservableCollection<InputLevelCategory>(
                EnumUtils.GetValues<InputLevelCategory>().Where(category => _fittingInstrument.Target.ContainsKey(category)));
            // First throws InvalidOperationException when no category survives the filter.
            // Assigning through the property also raises the change notices.
            SelectedInputLevelCategory = AvailableInputLevelCategories.First();
        }

        #endregion
    }

    public class FrequencyValuePair
    {
        public int Frequency { get; }
        public double Level { get; }

        public FrequencyValuePair(int frequency, double level)
        {
            Frequency = frequency;
            Level = level;
        }
    }
}
