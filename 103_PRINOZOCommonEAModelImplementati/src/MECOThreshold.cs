/*
 * Computes a compressor threshold at each 16-channel broadband frequency from two fixed
 * speech-spectrum tables. The 80-point table goes through the microphone output stage without
 * calibration and then through a sub-model from BroadbandBandSum to Anl20Level, built with cloned
 * input power and log-mean stages. At each frequency, the result is the 16-point table value minus
 * the sub-model output plus the microphone calibration value. It is cached, and change events from
 * the sub-model or the microphone stage clear the cache and are re-raised.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Implementation.AcousticModel;
using PRINOZO.Common.EAModel.Implementation.ElectricalFirmware;
using PRINOZO.Common.EAModel.Inputs;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Compressor threshold per 16-channel frequency, derived from a standard speech spectrum. The
    /// input spectrum is ignored, and the result is kept until the model changes.
    /// </summary>
    public class MECOThreshold : IModelCalculation, IModelChangeNotifier
    {
        /// <summary>
        /// Null means the next call recomputes. Change handlers on the sub-model and the microphone
        /// stage reset it.
        /// </summary>
        private Spectrum _spectrum;
        [NeedsDependency] private IModelStageCollection _fullModel;
        private IModelCalculation _calculation;
        private MicrophoneOutputLevelStage _micOutputStage;

        // Long Term Average Speech Spectrum
        private static readonly Spectrum LTASSSpectrum50dB100Hz = new Spectrum(new[] {
            41.8680000305176, 42.2680015563965, 42.1667817831039, 42.4679984748363, 41.467998445034, 39.4367761611938, 36.8241603374481, 34.1679992675781,
            32.0317115783691, 30.068000793457, 29.3690123558044, 28.6960592269897, 28.0661215782166, 27.4809203147888, 26.9154362678528, 26.3680000305176,
            25.2214431762695, 24.1261444091797, 23.0765609741211, 22.068000793457, 21.7368097305298, 21.4117255210876, 21.0921998023987, 20.7777624130249,
            20.4679985046387, 20.0933833122253, 19.7280950546265, 19.3695278167725, 19.0181407928467, 18.6734437942505, 18.3350028991699, 18.0298938751221,
            17.758318901062, 17.4903631210327, 17.2267484664917, 16.9682416915894, 16.7126111984253, 16.5176544189453, 16.2131729125977, 15.9679985046387,
            15.7462749481201, 15.5274820327759, 15.3114881515503, 15.0981616973877, 14.887378692627, 14.6790332794189, 14.4730195999146, 14.269232749939,
            14.067590713501, 13.8680000305176, 13.7738647460938, 13.6800603866577, 13.5875730514526, 13.4943990707397, 13.4015188217163, 13.3089275360107,
            13.2166118621826, 13.1245594024658, 13.0327653884888, 12.9412202835083, 12.8499193191528, 12.758846282959, 12.6679992675781, 12.5694484710693,
            12.472508430481, 12.3751630783081, 12.2783899307251, 12.1821851730347, 12.0865182876587, 11.9913778305054, 11.8977518081665, 11.8036260604858,
            11.7099809646606, 11.6168088912964, 11.524094581604, 11.4328308105469, 11.3409976959229, 11.2495880126953, 11.1585941314697, 11.068000793457
        }, SpectrumDefinition.Broadband80);

        // Long Term Average Speech Spectrum
        private static readonly Spectrum LTASSSpectrum50dB500Hz = new Spectrum(new[] {
            45.0829043285698, 47.9056686330592, 38.3433527142323, 33.9060265569476, 29.5915511757411, 27.448317548286, 25.7009762656865, 24.2366846158566
            , 22.9981318464559, 21.8896320623255, 20.9266588606652, 20.3934863743284, 19.93308679001, 19.4645840056056, 18.9840520404868, 20.4235908454043
        }, SpectrumDefinition.Broadband16);

        /// <summary>
        /// The input is ignored. Only the first call after a reset uses modelInputSource and
        /// intermediateModelData; later calls return the cached spectrum for any source.
        /// </summary>
        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            if (_spectrum == null)
            {
                // The 80-point table enters the microphone stage without calibration, and
                // calibration is added back as a single value per frequency below.
                Spectrum ltass = MicOutputStage.ProcessTowardsEarSansCalibration(LTASSSpectrum50dB100Hz);
                Spectrum thresholdAt100Hz = Calculation.ProcessTowardsEar(ltass, modelInputSource, ref intermediateModelData);
                IMicrophoneCalibration microphoneCalibration = MicOutputStage.MicrophoneCalibration;
                // Slots are filled by the index of each frequency, so the order follows the
                // Broadband16 definition and not the iteration order.
                double[] dBSpl16ChF = new double[SpectrumDefinition.Broadband16.Count];
                foreach (int f in SpectrumDefinition.Broadband16.Frequencies)
                {
                    int ixForF = SpectrumDefinition.Broadband16.IndexForFrequency(f);
                    // Both spectra are read by frequency, so the sub-model output must hold each
                    // Broadband16 frequency. For example, a table value of 45.0, a sub-model level
                    // of 30.0 and a calibration of 2.0 give 17.0.
                    dBSpl16ChF[ixForF] = LTASSSpectrum50dB500Hz[f] - thresholdAt100Hz[f] + microphoneCalibration.Value;
                }
                _spectrum = new Spectrum(dBSpl16ChF, SpectrumDefinition.Broadband16);
            }
            return _spectrum;
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            DigitalInstrumentValues inputs = new DigitalInstrumentValues();
            inputs.AddRange(MicOutputStage.GetCurrentModelInputs());
            inputs.AddRange(Calculation.GetCurrentModelInputs());
            return inputs;
        }

        private IModelCalculation Calculation
        {
            get
            {
                if (_calculation == null)
                {
                    // Clones are used so that the replacement stages are separate objects from the
                    // full model's own. The log-mean clone is given the power clone as its
                    // argument.
                    FirmwareInputPowerStage powerSource = _fullModel.GetStageByClass<FirmwareInputPowerStage>().Clone();
                    FastLogMeanStage logMean = _fullModel.GetStageByClass<FastLogMeanStage>().Clone(powerSource);
                    // The two clones are passed to Replace on the sub-model from BroadbandBandSum
                    // to Anl20Level.
                    _calculation = _fullModel.SubModel(ModelStageType.BroadbandBandSum, ModelStageType.Anl20Level).Replace(new IModelStage[] { powerSource, logMean });
                    ((IModelChangeNotifier)_calculation).ModelChanged += (sender, args) => { _spectrum = null; ModelChanged?.Invoke(this, args); };
                }
                return _calculation;
            }
        }

        private MicrophoneOutputLevelStage MicOutputStage
        {
            get
            {
                if (_micOutputStage == null)
                {
                    _micOutputStage = _fullModel.GetStageByClass<MicrophoneOutputLevelStage>();
                    // The handler is attached once, when the stage is first fetched. A microphone
                    // change also resets the cached threshold, because the stage's output and
                    // calibration both feed the result.
                    _micOutputStage.ModelChanged += (sender, args) => { _spectrum = null; ModelChanged?.Invoke(this, args); };
                }
                return _micOutputStage;
            }
        }

        public event System.EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
