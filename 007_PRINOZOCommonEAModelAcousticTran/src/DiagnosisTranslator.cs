/*
 * Converts a single diagnosis value by adding or subtracting a full-scale RMS level. The extension
 * method computes that level over fixed frequencies from receiver sensitivity, optional added
 * responses, circuit output response, a calibration constant and extended receiver calibration
 * data. DiagnosisTranslator supplies these inputs as injected dependencies through
 * IFullScaleRmsDbLevel. The level is recomputed on every conversion. OnDependenciesResolved
 * subscribes to the inputs' ModelChanged events so listeners hear of changes.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public static class IFullScaleRmsDbLevelExtension
    {
        public static double FullScaleRmsDbLevel( this IFullScaleRmsDbLevel source, SpectrumDefinition spectrumDefinition)
        {
            double total = 0;
            var calibrationOutputRef = source.ConstantSet.GetConstant<IReceiverSensitivityReference>(ConstantTargets.DigitalOutput);
            var receiverSensitivity = source.Receiver.ReceiverSensitivity;
            var circuitResponse = source.Circuit.CircuitOutputResponse;
            // The correction is the digital-output reference constant minus the source's fixed
            // receiver spec offset, which is 12 for DiagnosisTranslator.
            var calCorrection = calibrationOutputRef.Value - source.AdjustedReceiverSpecs;
            // Optional responses are adapted to the given spectrum definition and added to the
            // sensitivity; null ones are skipped.
            foreach(var spectrum in new[] { source.Receiver.HearClear2Response, source.AcousticPlumbingGain.AcousticPlumbingItemGain }.Where(s => s != null))
            {
                receiverSensitivity += spectrum.AdaptWithInterpolation(spectrumDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);
            }

            // Both curves are resampled onto the evaluation frequencies, with end values held flat
            // outside their range, so they can be indexed by frequency below.
            var outputSpectrumDefinition = new SpectrumDefinition(source.Frequencies);
            receiverSensitivity = receiverSensitivity.AdaptWithInterpolation(outputSpectrumDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);
            circuitResponse = circuitResponse.AdaptWithInterpolation(outputSpectrumDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);

            foreach (int frequency in source.Frequencies)
            {
                // Each frequency's dB level becomes linear power 10^(level/10), and the
                // calibration value for that frequency is subtracted in linear terms. For example,
                // 100 dB gives 10^10.
                double level = receiverSensitivity[frequency] + circuitResponse[frequency] + calCorrection;
                total += System.Math.Pow(10, level * 0.1) - source.ExtendedReceiverCalibrationData.ForFrequency(frequency);
            }
            // For example, five terms of 10^10 give 10*log10(5*10^10), about 107 dB. A total of 0
            // gives negative infinity, and a negative total gives NaN.
            return 10 * System.Math.Log10(total);
        }
    }
    public class DiagnosisTranslator : AcousticParameterTranslator<double>, IFullScaleRmsDbLevel, IDependencyResolutionListener
    {
        [SubMembersNeedDependencies] private readonly ExtendedReceiverCalibrationData _extendedReceiverCalibrationData = new ExtendedReceiverCalibrationData();
        private int[] _frequencies;
        [NeedsDependency] private readonly IModelSpectrumProvider _spectrumProvider;

        public DiagnosisTranslator(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        public ExtendedReceiverCalibrationData ExtendedReceiverCalibrationData => this._extendedReceiverCalibrationData;
        /// <summary>
        /// The five evaluation frequencies are created on first access and then reused.
        /// </summary>
        public IEnumerable<int> Frequencies => ThreadSafe.LazyInit(ref _frequencies, () => new[] {1250, 1875, 2500, 3125, 3750});

        /// <summary>
        /// This fixed offset is subtracted from the reference constant when the calibration
        /// correction is formed.
        /// </summary>
        public double AdjustedReceiverSpecs => 12;

        [NeedsDependency]
        public IModelInputReceiverData Receiver { get; private set; }
        [NeedsDependency]
        public IModelInputCalibrationExtension CalibrationExtensionData
        {
            // The value is stored on the calibration data object, so ForFrequency reads the same
            // injected input.
            get => _extendedReceiverCalibrationData.CalibrationExtensionData;
            protected set => _extendedReceiverCalibrationData.CalibrationExtensionData = value;
        }
        [NeedsDependency]
        public IConstantSet ConstantSet { get; private set; }
        [NeedsDependency]
        public IModelInputAcousticPlumbingData AcousticPlumbingGain { get; private set; }
        [NeedsDependency]
        public IModelInputCircuitData Circuit { get; private set; }

        /// <summary>
        /// Must run after injection, because all four inputs are dereferenced here; a change in any
        /// of them raises TranslationChanged.
        /// </summary>
        public void OnDependenciesResolved()
        {
            Receiver.ModelChanged += (sender, args) => OnTranslationChanged();
            CalibrationExtensionData.ModelChanged += (sender, args) => OnTranslationChanged();
            AcousticPlumbingGain.ModelChanged += (sender, args) => OnTranslationChanged();
            Circuit.ModelChanged += (sender, args) => OnTranslationChanged();
        }

        public override double ConvertDigitalToAcoustic(double digitalValue)
        {
            // For example, a full-scale level of 107 with digital -30 gives 77, and converting 77
            // back returns -30.
            return digitalValue + this.FullScaleRmsDbLevel(_spectrumProvider.GetInputSpectrumDefinition());
        }

        public override double ConvertAcousticToDigital(double acousticValue)
        {
            return acousticValue - this.FullScaleRmsDbLevel(_spectrumProvider.GetInputSpectrumDefinition());
        }
    }
}
