/*
 * Holds one gain spectrum for a model input and raises ModelChanged, always tagged Memory1, when
 * the setter stores a value that differs by ==. The constructors assign through the setter while
 * no handler can yet be attached, so building an instance raises nothing.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    public class ModelInputAcousticPlumbingData : IModelInputAcousticPlumbingData, IModelChangeNotifier
    {
        private Spectrum _acousticPlumbingItemGain;

        public ModelInputAcousticPlumbingData()
        {
            AcousticPlumbingItemGain = null;
        }

        public ModelInputAcousticPlumbingData(Spectrum initialData)
        {
            AcousticPlumbingItemGain = initialData;
        }

        public ModelInputAcousticPlumbingData(SpectrumDefinition definition)
        {
            // A definition with Count 4 gives a spectrum of four zeros on that definition.
            AcousticPlumbingItemGain = new Spectrum(Enumerable.Repeat(0d, definition.Count), definition);
        }

        public Spectrum AcousticPlumbingItemGain
        {
            get => _acousticPlumbingItemGain;
            set
            {
                if (_acousticPlumbingItemGain == value)
                    return;
                _acousticPlumbingItemGain = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
