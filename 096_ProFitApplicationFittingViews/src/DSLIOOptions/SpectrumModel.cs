/*
 * Holds one editable spectrum as a list of SpectrumValue entries, one per frequency of a
 * SpectrumDefinition. Any edit to an entry is re-raised as ValueChanged, and the entries' dirty
 * trackers are combined into one collection. GetSpectrum builds a Spectrum from the filled
 * entries, and LoadSpectrum fills the entries from one and marks that state clean.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ProFit.Application.FittingViews.DSLIOOptions
{
    public class SpectrumModel
    {
        private SpectrumDefinition _spectrumDefinition;

        public event EventHandler<SpectrumValueChangedEventArgument> ValueChanged;

        public DirtyValueTrackerCollection DirtyValueTrackerCollection { get; set; }

        public SpectrumModel() { }

        public SpectrumModel(SpectrumDefinition spectrum, bool readOnly, bool isAutoREM)
        {
            _spectrumDefinition = spectrum;
            IsAutoREM = isAutoREM;
            ReadOnly = readOnly;
            if (spectrum != null)
            {
                // Entries start with no value and are subscribed one by one, so every edit reaches
                // OnValueChanged.
                ValueList = new ObservableCollection<SpectrumValue>();
                foreach (var frequency in spectrum.Frequencies)
                {
                    var item = new SpectrumValue
                    {
                        Frequency = frequency,
                        Value = null
                    };
                    item.PropertyChanged += OnValueChanged;
                    ValueList.Add(item);
                }
            }
            DirtyValueTrackerCollection = new DirtyValueTrackerCollection(ValueList.Select(f => f.DirtyValueTracker));
        }

        /// <summary>
        /// Read-only spectra never report changes.
        /// </summary>
        public bool Dirty => !ReadOnly && DirtyValueTrackerCollection.Dirty;

        protected virtual void OnValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ValueChanged != null)
            {
                // Forwards any property change of an entry, passing the entry as both sender and
                // argument; Device is not filled in here.
                ValueChanged(sender, new SpectrumValueChangedEventArgument(sender as SpectrumValue));
            }
        }

        public ObservableCollection<SpectrumValue> ValueList { get; set; }

        public bool ReadOnly { get; set; }

        public bool IsAutoREM { get; set; }

        public Spectrum GetSpectrum()
        {
            var data = new List<int>();
            var y = new List<double>();

            foreach (var value in ValueList)
            {
                // Empty frequencies are left out. Example: 250 Hz = 10, 500 Hz empty, 1000 Hz = 20
                // gives values [10, 20] on frequencies [250, 1000].
                if (value.Value != null)
                {
                    data.Add(value.Frequency);
                    y.Add((double)value.Value);
                }
            }

            // With no filled entry, callers get null instead of an empty spectrum.
            if (data.Count == 0)
            {
                return null;
            }
            else
            {
                return new Spectrum(y.ToArray(), new SpectrumDefinition(data.ToArray()));
            }
        }

        public void LoadSpectrum(Spectrum spectrum)
        {
            double value;
            foreach (var spectrumValue in ValueList)
            {
                if (spectrum.TryGetValue(spectrumValue.Frequency, out value))
                {
                    // Math.Round rounds halves to even by default, so 2.5 loads as 2; frequencies
                    // the spectrum lacks are cleared.
                    spectrumValue.Value = (int)Math.Round(value);
                }
                else
                {
                    spectrumValue.Value = null;
                }
            }
            // Runs after every entry is set, making the loaded values the clean baseline.
            DirtyValueTrackerCollection.UpdateWithCurrentValue();
        }
    }
}
