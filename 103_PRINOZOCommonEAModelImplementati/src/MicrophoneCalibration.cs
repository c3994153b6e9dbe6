using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <inheritdoc />
    /// <summary>
    /// Models the calibration of a microphone.  It is based on looking for a level of a 1kHz calibrant tone using the calibration level and system adjustment(s) provided
    /// </summary>
    /// <seealso cref="T:PRINOZO.Common.EAModel.Inputs.AppInputs.IMicrophoneCalibration" />
    public class MicrophoneCalibration : IMicrophoneCalibration, IDependencyResolutionListener
    {
        // Dependencies 
        [NeedsDependency]
        private readonly IModelCalculations _calculationCollection;
        /// <summary>
        /// This is resolved from the collection rather than injected, so it is only usable after
        /// OnDependenciesResolved has run.
        /// </summary>
        private IModelCalculation _micCalculation;

        // Fields
        private double? _calibrationValue;

        /// <inheritdoc />
        /// <summary>
        /// Indicates that the model has changed
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        /// <inheritdoc />
        /// <summary>
        /// Called when a class has all of its dependencies resolved.
        /// </summary>
        public void OnDependenciesResolved()
        {
            _micCalculation = _calculationCollection.GetModelCalculation(ModelCalculationType.MicrophoneCalibration);
            // Changes to the underlying calculation are re-raised here, so listeners see them as
            // changes to this object.
            _micCalculation.ModelChanged += (sender, args) =>
            {
                _calibrationValue = null;
                ModelChanged?.Invoke(this, args);
            };
        }

        public MicrophoneCalibration()
        {
            // Caching is the default, so Value runs the calculation only once and then returns the
            // stored number.
            CacheResult = true; // By default always cache
        }

        private double CalculatedValue
        {
            get
            {
                // Calling this before dependency resolution fails with a clear message instead of
                // a null reference.
                if (_micCalculation == null)
                {
                    throw new InvalidOperationException($"Cannot use {nameof(MicrophoneCalibration)} class until IModelCalculations dependency is resolved.");
                }

                var intermediateModelData = new IntermediateModelData();

                // A null input is passed, so this only works with a calculation that ignores its
                // input spectrum. Only the first tone's level is used, and it is stored for
                // caching.
                return (_calibrationValue = _micCalculation.ProcessTowardsEar(null, MecoModelInputSource.Global, ref intermediateModelData).Tones.First().Level).Value;
                // Use calibration at 1kHz as by definition the value we pass in is always 85dB diffuse field at 1kHz, see caller for why this is the case
                // (e.g. it's an adjustment on top of the calibration level).
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the calibration value.
        /// </summary>
        /// <value>
        /// The calibration value.
        /// </value>
        public double Value => CacheResult ? (_calibrationValue ?? CalculatedValue) : CalculatedValue;

        /// <inheritdoc />
        /// <summary>
        /// Any calculations are cached for speed (default always cache)
        /// </summary>
        /// <value>
        /// <c>true</c> if [cache result]; otherwise, <c>false</c>.
        /// </value>
        public bool CacheResult { get; set; }
    }
}
