/*
 * Converts a noise generator level between digital and acoustic dB by shifting it by the
 * full-scale RMS dB level of the model's current input spectrum; the Piccolo variant also flips
 * the sign of the digital value. Each class gets its spectrum provider, model inputs and the
 * optional parameter-property and quantizer services injected. OnDependenciesResolved then
 * registers the parameter and turns every input's ModelChanged into OnTranslationChanged.
 * Acoustic-to-digital results go through the shared static LimitToParameterBounds, which limits
 * the value to the parameter's known min and max and quantizes it when a quantizer accepts the
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    /// <summary>
    /// Digital and acoustic values differ only by an offset: acoustic = digital + FS, where FS is
    /// the full-scale RMS dB level. For example, digital -20 with FS 100 gives acoustic 80, and 80
    /// converts back to -20 before limiting.
    /// </summary>
    public class NoiseGenTranslator : AcousticParameterTranslator<double>,IFullScaleRmsDbLevel,IDependencyResolutionListener,IAcousticParameterInRangeTranslator<double>
    {
        [NeedsDependency]
        private readonly IModelSpectrumProvider _spectrumProvider;

        [ NeedsDependency(Required = false )] 
        private readonly IParameterPropertyExtendedProvider _parameterPropertyProvider;

        [NeedsDependency(Required = false)]
        private readonly IDigitalParameterValuesQuantizer _parameterValuesQuantizer;

        public NoiseGenTranslator(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        /// <summary>
        /// Holds the calibration extension injected through CalibrationExtensionData, so the object
        /// exposed by ExtendedReceiverCalibrationData carries that dependency.
        /// </summary>
        private readonly ExtendedReceiverCalibrationData _extendedReceiverCalibrationData = new ExtendedReceiverCalibrationData();

        [SubMembersNeedDependencies]
        public ExtendedReceiverCalibrationData ExtendedReceiverCalibrationData => _extendedReceiverCalibrationData;

        public IEnumerable<int> Frequencies => _spectrumProvider.GetInputSpectrumDefinition().Frequencies;

        /// <summary>
        /// Static and writable, so every NoiseGenTranslator and NoiseGenTranslatorPiccolo instance
        /// sees the same value, and an assignment changes it for all of them.
        /// </summary>
        internal static double AdjustedReceiverSpecification = 38.0;

        public double AdjustedReceiverSpecs => AdjustedReceiverSpecification;

        [NeedsDependency]
        public IModelInputReceiverData Receiver { get; private set; }

        [NeedsDependency]
        public IModelInputCalibrationExtension CalibrationExtensionData
        {
            get { return this._extendedReceiverCalibrationData.CalibrationExtensionData; }
            private set { this._extendedReceiverCalibrationData.CalibrationExtensionData = value; }
        }

        [NeedsDependency]
        public IConstantSet ConstantSet { get; private set; }

        [NeedsDependency]
        public IModelInputAcousticPlumbingData AcousticPlumbingGain { get; private set; }

        [NeedsDependency]
        public IModelInputCircuitData Circuit { get; private set; }
        /// <summary>
        /// The required inputs must already be injected, since each one is dereferenced without a
        /// null check; the optional property provider is skipped when absent. Handlers are added on
        /// every call, so a second call doubles the change notifications.
        /// </summary>
        public void OnDependenciesResolved()
        {
            _parameterPropertyProvider?.AddParameters(new[] { AssociatedParameterIdentifier });
            Receiver.ModelChanged += (sender, args) => OnTranslationChanged();
            CalibrationExtensionData.ModelChanged += (sender, args) => OnTranslationChanged();
            AcousticPlumbingGain.ModelChanged += (sender, args) => OnTranslationChanged();
            Circuit.ModelChanged += (sender, args) => OnTranslationChanged();
        }


        override public double ConvertDigitalToAcoustic(double digitalValue)
        {
            // The cast reaches FullScaleRmsDbLevel through the interface, because the class does
            // not declare that member itself. The spectrum definition is fetched on each call, so
            // the offset follows the current input spectrum.
            return digitalValue + (this as IFullScaleRmsDbLevel).FullScaleRmsDbLevel(_spectrumProvider.GetInputSpectrumDefinition());
        }

        override public double ConvertAcousticToDigital(double acousticValue)
        {
            return LimitToParameterBounds(acousticValue - (this as IFullScaleRmsDbLevel).FullScaleRmsDbLevel(_spectrumProvider.GetInputSpectrumDefinition()), base.AssociatedParameterIdentifier, _parameterPropertyProvider, _parameterValuesQuantizer);
        }

        /// <summary>
        /// Without a property provider the value is returned untouched, and no quantizing happens
        /// either.
        /// </summary>
        internal static double LimitToParameterBounds(double originalValue, ParameterIdentifier parameterIdentifier, IParameterPropertyExtendedProvider parameterPropertyProvider, IDigitalParameterValuesQuantizer parameterValuesQuantizer)
        {
            if (parameterPropertyProvider == null)
            {
                return originalValue;
            }

            // A bound that the provider doesn't know is replaced by the widest double value on
            // that side.
            if (!parameterPropertyProvider.TryGetMinValue(parameterIdentifier, out double min))
            {
                min = double.MinValue;
            }

            if (!parameterPropertyProvider.TryGetMaxValue(parameterIdentifier, out double max))
            {
                max = double.MaxValue;
            }

            double newValue = originalValue.LimitByBound(min, max);

            // Quantizing applies only when a quantizer is present and accepts this parameter. The
            // value is wrapped in a one-entry DigitalInstrumentValues, quantized, and read back
            // for the same identifier with invariant culture.
            if (parameterValuesQuantizer != null && parameterValuesQuantizer.IsParameterQuantizable(parameterIdentifier))
            {
                var valuesForConstant = new DigitalInstrumentValues();
                valuesForConstant.Add(parameterIdentifier, newValue);
                var quantizedValits = parameterValuesQuantizer.QuantizeValues(valuesForConstant);
                newValue = Convert.ToDouble(quantizedValits[parameterIdentifier], CultureInfo.InvariantCulture);
            }
            return newValue;
        }

        /// <summary>
        /// When the input is anchored as acoustic, newValue goes straight to the limiter and the
        /// limited value is returned. Otherwise it is converted acoustic-to-digital (which already
        /// limits once), limited again, and converted back to acoustic.
        /// </summary>
        public double PutValueInParameterRange(AnchoredAcousticProperty inputCameFrom, double newValue)
        {
            var limitedValue = LimitToParameterBounds(
                inputCameFrom == AnchoredAcousticProperty.Acoustic ? newValue : ConvertAcousticToDigital(newValue),
                AssociatedParameterIdentifier, _parameterPropertyProvider, _parameterValuesQuantizer);

            return inputCameFrom == AnchoredAcousticProperty.Acoustic
                ? limitedValue
                : ConvertDigitalToAcoustic(limitedValue);
        }
    }


    /// <summary>
    /// Same wiring as NoiseGenTranslator, but the digital value enters with its sign flipped:
    /// acoustic = FS - digital and digital = FS - acoustic. For example, FS 100 and digital 20 give
    /// acoustic 80, which maps back to 20.
    /// </summary>
    public class NoiseGenTranslatorPiccolo : AcousticParameterTranslator<double>, IFullScaleRmsDbLevel, IDependencyResolutionListener, IAcousticParameterInRangeTranslator<double>
    {
        [NeedsDependency]
        private readonly IModelSpectrumProvider _spectrumProvider;

        [NeedsDependency(Required = false)]
        private readonly IParameterPropertyExtendedProvider _parameterPropertyProvider;

        [NeedsDependency(Required = false)]
        private readonly IDigitalParameterValuesQuantizer _parameterValuesQuantizer;

        public NoiseGenTranslatorPiccolo(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        private readonly ExtendedReceiverCalibrationData _extendedReceiverCalibrationData = new ExtendedReceiverCalibrationData();

        [SubMembersNeedDependencies]
        public ExtendedReceiverCalibrationData ExtendedReceiverCalibrationData => _extendedReceiverCalibrationData;

        public IEnumerable<int> Frequencies => _spectrumProvider.GetInputSpectrumDefinition().Frequencies;

        /// <summary>
        /// Reads the static value owned by NoiseGenTranslator, so both translators report the same
        /// figure.
        /// </summary>
        public double AdjustedReceiverSpecs => NoiseGenTranslator.AdjustedReceiverSpecification;

        [NeedsDependency]
        public IModelInputReceiverData Receiver { get; private set; }

        [NeedsDependency]
        public IModelInputCalibrationExtension CalibrationExtensionData
        {
            get { return this._extendedReceiverCalibrationData.CalibrationExtensionData; }
            private set { this._extendedReceiverCalibrationData.CalibrationExtensionData = value; }
        }

        [NeedsDependency]
        public IConstantSet ConstantSet { get; private set; }

        [NeedsDependency]
        public IModelInputAcousticPlumbingData AcousticPlumbingGain { get; private set; }

        [NeedsDependency]
        public IModelInputCircuitData Circuit { get; private set; }
        /// <summary>
        /// The required inputs must be injected beforehand, and handlers are added again on every
        /// call.
        /// </summary>
        public void OnDependenciesResolved()
        {
            _parameterPropertyProvider?.AddParameters(new[] { AssociatedParameterIdentifier });

            Receiver.ModelChanged += (sender, args) => OnTranslationChanged();
            CalibrationExtensionData.ModelChanged += (sender, args) => OnTranslationChanged();
            AcousticPlumbingGain.ModelChanged += (sender, args) => OnTranslationChanged();
            Circuit.ModelChanged += (sender, args) => OnTranslationChanged();
        }
        public override double ConvertDigitalToAcoustic(double digitalValue)
        {
            return (digitalValue * -1) + (this as IFullScaleRmsDbLevel).FullScaleRmsDbLevel(_spectrumProvider.GetInputSpectrumDefinition());
        }

        public override double ConvertAcousticToDigital(double acousticValue)
        {
            // Reuses NoiseGenTranslator's limiter, so bounds and quantizing apply to the
            // sign-flipped digital result.
            return NoiseGenTranslator.LimitToParameterBounds((acousticValue * -1) + (this as IFullScaleRmsDbLevel).FullScaleRmsDbLevel(_spectrumProvider.GetInputSpectrumDefinition()), base.AssociatedParameterIdentifier, _parameterPropertyProvider, _parameterValuesQuantizer);         
        }

        /// <summary>
        /// Takes the same acoustic-anchored and converted paths as
        /// NoiseGenTranslator.PutValueInParameterRange, but uses this class's sign-flipped
        /// conversions.
        /// </summary>
        public double PutValueInParameterRange(AnchoredAcousticProperty inputCameFrom, double newValue)
        {
            var limitedValue = NoiseGenTranslator.LimitToParameterBounds(
                inputCameFrom == AnchoredAcousticProperty.Acoustic ? newValue : ConvertAcousticToDigital(newValue),
                AssociatedParameterIdentifier, _parameterPropertyProvider, _parameterValuesQuantizer);

            return inputCameFrom == AnchoredAcousticProperty.Acoustic 
                ? limitedValue 
                : ConvertDigitalToAcoustic(limitedValue);
        }

    }
}
