using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.EAModel.Inputs.Factory;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using System;
using System.Collections.Generic;
using System.Linq;
using IChannel = PRINOZO.TeldeLia.Definition.ProductStructures.IChannel;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    /// <summary>
    /// Provides modeled output values for tinnitus therapy app.
    /// </summary>
    /// <seealso cref="ITinnitusModelingService" />
    public class TinnitusModelingService : ITinnitusModelingServiceInternal, IDependencyResolutionListener
    {
        #region Fields

        /// <summary>
        /// Optional: when absent, the inputs are built from the measurement providers in
        /// OnDependenciesResolved.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IElectroAcousticModel _electroAcousticModel;

        [NeedsDependency]
        private readonly IChannelConfiguration _channelConfiguration;

        [NeedsDependency]
        private readonly IModelInputTinnitusStimulus _modelInputTinnitusStimulus;

        [NeedsDependency(Required = false)]
        private readonly IAcousticViewConversionService _acousticViewConversionService;

        [NeedsDependency]
        private readonly INotifyingPatientData _notifyingPatientData;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// If injected, this model is used as is and the factory is skipped.
        /// </summary>
        [NeedsDependency(Required = false)]
        private ITinnitusModel _tinnitusModel;

        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;

        [NeedsDependency]
        private readonly IReceiverMeasurementProvider _receiverMeasurementProvider;

        [NeedsDependency]
        private readonly ICircuitMeasurementProvider _circuitMeasurementProvider;

        private readonly ITinnitusModelFactory _tinnitusModelFactory;

        private IModelInputReceiverData _modelInputReceiverData;
        private IModelInputCircuitData _modelInputCircuitData;
        private IModelInputAcousticPlumbingData _modelInputAcousticPlumbingData;

        private readonly int _hearingAidConfigurationId;

        /// <summary>
        /// Threshold in dB(A); reaching it exactly already counts as meeting the limit.
        /// </summary>
        public const double RecommendedLimitInDbA = 80.0;

        #endregion

        #region Lifecycle

        /// <summary>
        /// Initializes a new instance of the <see cref="TinnitusModelingService"/> class.
        /// </summary>
        /// <param name="tinnitusModelFactory">The tinnitus model factory.</param>
        /// <param name="hearingAidConfigurationId">The hearing aid configuration identifier.</param>
        public TinnitusModelingService(ITinnitusModelFactory tinnitusModelFactory, int hearingAidConfigurationId)
        {
            tinnitusModelFactory.ThrowIfNull(nameof(tinnitusModelFactory));

            _tinnitusModelFactory = tinnitusModelFactory;
            _hearingAidConfigurationId = hearingAidConfigurationId;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the modeled tinnitus stimulus.
        /// </summary>
        /// <param name="presetIndex">Index of the tinnitus therapy preset.</param>
        /// <param name="couplerMode">Coupler mode of the returned data.</param>
        /// <returns>
        /// The <see cref="Spectrum"/> instance containing modeled tinnitus stimulus.
        /// </returns>
        public Spectrum GetModeledTinnitusStimulus(int presetIndex, CouplerMode couplerMode)
        {
            // Every coupler mode starts from the 2cc model; real ear values are derived from it.
            var modeledIn2ccValues = TinnitusModel.GetModeledTinnitusStimulusIn2cc(presetIndex);

            // If asking 2cc data, return here.
            if (couplerMode == CouplerMode.TwoCc)
            {
                return modeledIn2ccValues;
            }

            // Convert spectrum in 2cc to a spectrum in RealEar.
            return ConvertSpectrum2ccToSpectrumRealEar(modeledIn2ccValues, presetIndex);
        }

        /// <summary>
        /// Gets the stimulus level.
        /// </summary>
        /// <param name="presetIndex">Index of the tinnitus therapy preset.</param>
        /// <param name="bandIndex">Index of the specified band.</param>
        /// <param name="couplerMode">Coupler mode of the returned data.</param>
        /// <returns>
        /// Stimulus level.
        /// </returns>
        public double GetStimulusLevel(int presetIndex, int bandIndex, CouplerMode couplerMode)
        {
            var levelIn2cc = TinnitusModel.GetStimulusLevelIn2cc(presetIndex, bandIndex);

            // If asking 2cc data, return here.
            if (couplerMode == CouplerMode.TwoCc)
            {
                return levelIn2cc;
            }

            // This solution is drastically non-optimal!!
            var frequency = _channelConfiguration.TinnitusProductChannels[bandIndex].ModelCenterFrequency;
            // Converting a one-point spectrum makes a full conversion call for each band.
            var spectrumIn2cc = new Spectrum(new[] { levelIn2cc }, new SpectrumDefinition(new[] { frequency }));
            var spectrumInRealEar = ConvertSpectrum2ccToSpectrumRealEar(spectrumIn2cc, presetIndex);

            // Indexes by the center frequency, which assumes the output keeps the input's
            // definition.
            return spectrumInRealEar[frequency];
        }

        /// <summary>
        /// Gets the digital stimulus level.
        /// </summary>
        /// <param name="acousticLevel">The acoustic level.</param>
        /// <param name="bandIndex">Index of the specified band.</param>
        /// <returns>
        /// Stimulus level.
        /// </returns>
        public int GetDigitalStimulusLevel(double acousticLevel, int bandIndex)
        {
            return TinnitusModel.GetDigitalLevel(acousticLevel, bandIndex);
        }

        /// <summary>
        /// Gets the acoustic stimulus level.
        /// </summary>
        /// <param name="digitalLevel">The digital level.</param>
        /// <param name="bandIndex">Index of the specified band.</param>
        /// <returns>
        /// Stimulus level.
        /// </returns>
        public double GetAcousticStimulusLevel(double digitalLevel, int bandIndex)
        {
            return TinnitusModel.GetAcousticLevel(digitalLevel, bandIndex);
        }

        /// <summary>
        /// Gets the acoustic levels in real ear mode.
        /// </summary>
        /// <param name="acousticLevelsIn2cc">The acoustic levels in2cc.</param>
        /// <param name="presetIndex">Index of the tinnitus therapy preset.</param>
        /// <returns>
        /// The list of acoustic levels in real ear mode.
        /// </returns>
        public IReadOnlyList<double> GetAcousticLevelsInRealEarMode(IReadOnlyList<double> acousticLevelsIn2cc, int presetIndex)
        {
            // This solution is drastically non-optimal!!
            var spectrumIn2Cc = new Spectrum(acousticLevelsIn2cc,
                    new SpectrumDefinition(_channelConfiguration.TinnitusProductChannels.Select(x => x.ModelCenterFrequency)));
            // Input levels must line up one to one with TinnitusProductChannels in order.
            var spectrumInRealEar = ConvertSpectrum2ccToSpectrumRealEar(spectrumIn2Cc, presetIndex);

            return spectrumInRealEar.ValuesList.ToArray();
        }

        /// <summary>
        /// Gets the acoustic levels in 2cc mode.
        /// </summary>
        /// <param name="acousticLevelsInRealEar">The acoustic levels in real ear.</param>
        /// <param name="presetIndex">Index of the tinnitus therapy preset.</param>
        /// <returns>
        /// The list of acoustic levels in 2cc mode.
        /// </returns>
        public IReadOnlyList<double> GetAcousticLevelsIn2ccMode(IReadOnlyList<double> acousticLevelsInRealEar, int presetIndex)
        {
            // This solution is drastically non-optimal!!
            var spectrumInRealEar = new Spectrum(acousticLevelsInRealEar,
                    new SpectrumDefinition(_channelConfiguration.TinnitusProductChannels.Select(x => x.ModelCenterFrequency)));

            // An empty spectrum with the same frequencies, filled by the conversion.
            var spectrumIn2cc = new Spectrum(spectrumInRealEar.Definition);

            var stimulus = new FittingSpectrum(spectrumInRealEar, Bandwidth.SixtyFourBands,
                spectrumIn2cc, 50, CouplerMode.RealEar,
                InputStimulusType.Soft, LevelUnit.dBSPL);

            // Requires the optional conversion service; it throws NullReferenceException when none
            // was injected.
            var m = _acousticViewConversionService.ConvertToTwoCCGain(stimulus,
                _fittingConfigurationFeature.GetFittingFormulaForPreset(presetIndex));

            return m.GetOutputSpectrum(Bandwidth.SixtyFourBands).ValuesList.ToArray();
        }

        /// <summary>
        /// Gets the overall stimulus level in dbasPl.
        /// </summary>
        /// <param name="presetIndex">Index of the tinnitus therapy preset.</param>
        /// <returns>Tinnitus stimulus level in dbAspl.</returns>
        public double GetOverallStimulusLevelInDbASpl(int presetIndex)
        {
            // The overall level is taken from the real ear spectrum, not from 2cc.
            var spectrumInRealEar = GetModeledTinnitusStimulus(presetIndex, CouplerMode.RealEar);
            return TinnitusStimulusToWeightedFreefieldCalculator.GetOverallFreefieldLevelInDbA(spectrumInRealEar);
        }

        public bool StimulusMeetsOrExceedsRecommendedLimit(int presetIndex)
        {
            var level = GetOverallStimulusLevelInDbASpl(presetIndex);
            // True when the level equals or is greater than 80 dB(A).
            return level >= RecommendedLimitInDbA;
        }

        #endregion

        #region Events

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        #endregion

        #region IDependencyResolutionListener Implementation

        public void OnDependenciesResolved()
        {
            // These handlers are never removed, so the service lives as long as those sources do.
            _modelInputTinnitusStimulus.ModelChanged += (sender, args) => ModelChanged?.Invoke(sender, args);
            // Patient data changes carry no source, so they are reported as Global.
            _notifyingPatientData.Changed += (sender, args) => ModelChanged?.Invoke(sender, new ModelChangedEventArgs(MecoModelInputSource.Global));

            if (_electroAcousticModel != null)
            {
                // Inputs from an electro-acoustic model take precedence over the measurement-based
                // defaults.
                _modelInputReceiverData = _electroAcousticModel.GetComponent<IModelInputReceiverData>();
                _modelInputCircuitData = _electroAcousticModel.GetComponent<IModelInputCircuitData>();
                _modelInputAcousticPlumbingData = _electroAcousticModel.GetComponent<IModelInputAcousticPlumbingData>();
            }
            else
            {
                // Both providers are required in this branch, because the defaults are built from
                // them.
                _receiverMeasurementProvider.ThrowIfNull(nameof(_receiverMeasurementProvider));
                _circuitMeasurementProvider.ThrowIfNull(nameof(_circuitMeasurementProvider));

                _modelInputReceiverData = DefaultModelInputFactory.GetModelInputReceiverData(_receiverMeasurementProvider, _hearingAidConfigurationId);
                _modelInputCircuitData = DefaultModelInputFactory.GetModelInputCircuitData(_hearingAidConfigurationId, _circuitMeasurementProvider);
                // The acoustic options feature must also provide the plumbing data; anything else
                // fails at resolution time.
                if (_acousticOptionsFeature is IModelInputAcousticPlumbingData modelInputAcousticPlumbingData)
                {
                    _modelInputAcousticPlumbingData = modelInputAcousticPlumbingData;
                }
                else
                {
                    throw new InvalidCastException("Expected AcousticOptionsFeature to implement IModelInputAcousticPlumbingData.");
                }
            }

            // The model is built only after all three inputs are set, since the TinnitusModel
            // constructor rejects nulls.
            if (_tinnitusModel == null)
            {
                _tinnitusModel = _tinnitusModelFactory.CreateTinnitusModel(_modelInputReceiverData, _modelInputCircuitData, _modelInputAcousticPlumbingData,
                    _channelConfiguration.TinnitusProductChannels, _channelConfiguration.TinnitusFirmwareChannelCount, _modelInputTinnitusStimulus);
            }

            // Plumbing and receiver changes inside the model, injected or built, are passed on as
            // this service's ModelChanged.
            _tinnitusModel.ModelChanged += TinnitusModel_ModelChanged;
        }

        #endregion

        #region Private Methods

        private Spectrum ConvertSpectrum2ccToSpectrumRealEar(Spectrum spectrumIn2cc, int presetIndex)
        {
            // An empty target with the same frequencies, filled by the conversion service.
            var spectrumInRealEar = new Spectrum(spectrumIn2cc.Definition);

            // The fixed 50 input level, Soft stimulus and 64-band resolution must match those in
            // GetAcousticLevelsIn2ccMode, or the round trip is not symmetric.
            var stimulus = new FittingSpectrum(spectrumIn2cc, Bandwidth.SixtyFourBands,
                spectrumInRealEar, 50, CouplerMode.TwoCc,
                InputStimulusType.Soft, LevelUnit.dBSPL);

            var stimulusConverted = _acousticViewConversionService.ConvertToRealEarAidedResponse(stimulus,
                    _fittingConfigurationFeature.GetFittingFormulaForPreset(presetIndex));

            return stimulusConverted.GetOutputSpectrum(Bandwidth.SixtyFourBands);
        }

        /// <summary>
        /// Null until OnDependenciesResolved has run without an injected model, and every query
        /// goes through here.
        /// </summary>
        private ITinnitusModel TinnitusModel => _tinnitusModel;

        private void TinnitusModel_ModelChanged(object sender, ModelChangedEventArgs e)
        {
            ModelChanged?.Invoke(sender, e);
        }

        #endregion
    }
}
