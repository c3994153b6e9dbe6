/*
 * Holds the circuit inputs of the model: input and output response spectra plus two scalar values.
 * Each setter returns early when the new value equals the stored one, and otherwise stores it and
 * raises ModelChanged tagged Memory1, whichever property changed. All three constructors assign
 * through these setters before any handler can subscribe, so construction raises no event.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    public class ModelInputCircuitData : IModelInputCircuitData, IModelChangeNotifier
    {
        private Spectrum _circuitInputResponse;
        private Spectrum _circuitOutputResponse;
        private double _preAmplifierGain;
        private double _decimationFilter;

        public ModelInputCircuitData()
        {
	        CircuitInputResponse = null;
	        CircuitOutputResponse = null;
	        PreAmplifierGain = 0;
	        DecimationFilter = 0;
        }

        public ModelInputCircuitData(Spectrum initialCircuitInputResponse, Spectrum initialCircuitOutputResponse, double initialPreAmplifierGain, double initialDecimationFilter)
        {
	        CircuitInputResponse = initialCircuitInputResponse;
	        CircuitOutputResponse = initialCircuitOutputResponse;
	        PreAmplifierGain = initialPreAmplifierGain;
	        DecimationFilter = initialDecimationFilter;
        }

        /// <summary>
        /// Both spectra start as zeros sized from the definition, for example four zeros each for a
        /// definition with Count 4, and both scalars start at 0.
        /// </summary>
        public ModelInputCircuitData(SpectrumDefinition definition)
        {
	        CircuitInputResponse = new Spectrum(Enumerable.Repeat(0d, definition.Count), definition);
	        CircuitOutputResponse = new Spectrum(Enumerable.Repeat(0d, definition.Count), definition);
	        PreAmplifierGain = 0;
	        DecimationFilter = 0;
        }

        public Spectrum CircuitInputResponse
        {
            get => _circuitInputResponse;
            set
            {
                // Equality here uses Spectrum's == operator; a null-to-null assignment is skipped.
                if (_circuitInputResponse == value)
                    return;
                _circuitInputResponse = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        public Spectrum CircuitOutputResponse
        {
            get => _circuitOutputResponse;
            set
            {
                if (_circuitOutputResponse == value)
                    return;
                _circuitOutputResponse = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        public double PreAmplifierGain
        {
            get => _preAmplifierGain;
            set
            {
                // Plain double comparison: assigning NaN raises the event every time because NaN
                // never equals itself, while 0.0 and -0.0 count as equal and raise nothing.
                if (_preAmplifierGain == value)
                    return;
                _preAmplifierGain = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        public double DecimationFilter
        {
            get => _decimationFilter;
            set
            {
                if (_decimationFilter == value)
                    return;
                _decimationFilter = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Memory1));
            }
        }

        /// <summary>
        /// Handlers cannot tell from the arguments which of the four properties changed.
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
