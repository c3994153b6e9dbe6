using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using CYNORIA.FenleRel;
using CYNORIA.FenleRel.TalnomexVersion2;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    public class LamarrFeedbackCanceller<TPiccoloFeedbackCancellationParameters> :
        IFeedbackCanceller
        where TPiccoloFeedbackCancellationParameters : IPiccoloFeedbackCancellationParameters, new()
    {
        [NeedsDependency]
        private readonly IPiccoloEventNotificationServiceNotifier _piccoloEventNotifier;
        [NeedsDependency]
        private IPiccoloVirtualCommands _piccoloVirtualCommands;
        [NeedsDependency]
        private IPiccoloProtocolServices _piccoloProtocolServices;
        private TaskCompletionSource<object> _appletRunningTaskSource;
        private bool _appletIsRunningNotificationReceived;
        private bool _initialMuteState;
        private readonly ParameterIdentifier _fbcInitializationSecondAttemptIdentifier = new("System", "FbcInitializationSecondAttempt");
        private readonly ParameterIdentifier _directionalityRearMicMatchingVectorIdentifier = new("MemoryGlobal", "DirectionalityRearMicMatchingVector");
        private byte _initialMemoryIndex;
        private CancellationToken _sessionCancellationToken;

        protected TPiccoloFeedbackCancellationParameters InitialParameters;
        protected TPiccoloFeedbackCancellationParameters PostFbcParameters;
        [SubMembersNeedDependencies]
        protected INoiseGeneratorLevelAccess NoiseGeneratorLevelAccess;
        [NeedsDependency]
        protected IDigitalParameterAccess ParameterAccess;
        [NeedsDependency]
        protected ParameterSerializerFactory SerializationMode;
        protected bool SecondAttempt;

        private IParameterSerializer<TPiccoloFeedbackCancellationParameters> _serializer;

        protected ICategorizedLogger Logger { get; }

        /// <summary>
        /// The serializer is created on first use, after dependency injection has set
        /// SerializationMode.
        /// </summary>
        protected IParameterSerializer<TPiccoloFeedbackCancellationParameters> Serializer
            => _serializer ?? (_serializer = SerializationMode.ParameterSerializerFor<TPiccoloFeedbackCancellationParameters>());

        public event EventHandler<FeedbackCancellationProgressEventArgs> ProgressChanged;

        public FeedbackCancellationInitialized Initialized
        {
            get
            {
                if (!ParameterAccess.Contains(new ParameterIdentifier("System", "FbcInitializationCompleted")))
                {
                    return FeedbackCancellationInitialized.NA;
                }
                else
                {
                    // NA means the device has no completion parameter. The other two states
                    // reflect its stored value.
                    return ParameterAccess.ReadValue<bool>(new ParameterIdentifier("System", "FbcInitializationCompleted"))
                        ? FeedbackCancellationInitialized.Initialized
                        : FeedbackCancellationInitialized.NotInitialized;
                }
            }
        }

        protected void FireProgressChanged(FeedbackCancellationProgressEventArgs ea)
        {
            ProgressChanged?.Invoke(this, ea);
        }

        public LamarrFeedbackCanceller(
            ICategorizedLogger logger,
            ILpiRefreshContextsV1Command refreshContextsCommand,
            double noiseGenerationIncrement = 5)
        {
            // The refresh command is required by the noise-level access created below, so a null
            // value fails here in the constructor.
            refreshContextsCommand.ThrowIfNull("refreshContextsCommand");

            // A null logger becomes a discarding logger, so logging calls never need a null check.
            Logger = logger ?? (ICategorizedLogger)DiscardCategorizedLogger.Common;
            InitialParameters = new TPiccoloFeedbackCancellationParameters();
            PostFbcParameters = new TPiccoloFeedbackCancellationParameters();

            NoiseGeneratorLevelAccess = new LamarrNoiseGeneratorLevelAccess(noiseGenerationIncrement, refreshContextsCommand);
        }

        /// <summary>
        ///     Execute a Feedback Cancellation session against the target aid, given the host environment
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for session</param>
        /// <param name="treatAsRetry">Indicates whether this session should increment the noise level to attempt improvement.</param>
        /// <param name="hasDirectionalMic">Indicates whether the device under fit has directional mic</param>
        /// <param name="hasInwardFacingMic">Indicates whether the device under fit has inward facing mic</param>
        /// <returns>Results of the session. May be cancelled or unsuccessful.</returns>
        public async Task<FeedbackCancellationResult> ExecuteAsync(CancellationToken cancellationToken, bool treatAsRetry, bool hasDirectionalMic, bool hasInwardFacingMic, Side side = Side.Left)
        {
            return await ExecuteInternalAsync(treatAsRetry, cancellationToken, hasDirectionalMic, hasInwardFacingMic, side)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        ///     Actions that will be executed to undo any state changes to the target aid
        /// </summary>
        protected List<Func<Task>> CancelActions { get; } = new();

        protected async Task<FeedbackCancellationResult> ExecuteInternalAsync(bool isRetry,
                                                                              CancellationToken cancellationToken,
                                                                              bool hasDirectionalMic,
                                                                              bool hasInwardFacingMic,
                                                                              Side side = Side.Left)
        {
            _sessionCancellationToken = cancellationToken;

            // if this is not a retry, reset noise level
            if (!isRetry)
            {
                // Only a first attempt resets the noise level. A retry keeps the level from the
                // previous attempt and raises it by one step below.
                NoiseGeneratorLevelAccess.ResetInitialization();
            }

            // Prepare result object
            var outputs = new TeslaMaxStableGainResults { Success = true };
            var diagnosticData = new FBCDiagnosticData();
            var result = new FeedbackCancellationResult { FBCDiagnosticData = diagnosticData, Side = side };

            try
            {
                ExtendCategorizedLogger.Info(Logger, "Preparing device for module execution");
                var prepTimer = Stopwatch.StartNew();
                await PrepareAid(isRetry, side).ConfigureAwait(false);
                await CaptureInitialValuesAsync().ConfigureAwait(false);
                ExtendCategorizedLogger.Info(Logger, "Initialization completed ({0})", prepTimer.Elapsed);
                cancellationToken.ThrowIfCancellationRequested();

                // The retry flag is forced and committed to the device before the stimulus and
                // applet run.
                ParameterAccess.WriteValues(new DigitalInstrumentValues { [_fbcInitializationSecondAttemptIdentifier] = isRetry }, MirroredParameterOption.Force, false);
                await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);
                InitialParameters.SecondAttempt = isRetry;
                cancellationToken.ThrowIfCancellationRequested();

                // if this is a retry and the Noise Generation Level is being controlled
                // increment the Noise Generation Level
                if (isRetry && NoiseGeneratorLevelAccess != null)
                {
                    // The raised level is written and committed before the stimulus is read, so
                    // ExtractStimulusAsync scales by the new level.
                    NoiseGeneratorLevelAccess.IncreaseNoiseLevel();
                    await NoiseGeneratorLevelAccess.WriteCurrentValueAsync(commitWrite: true).ConfigureAwait(false);
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // The stimulus must be built before the responses are read, because
                // impulse-response estimation uses outputs.Stimulus.
                await RunAudioApplet(outputs, diagnosticData).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();

                var complexDirectionalityRearMicMatchingVector =
                    ParameterAccess.Contains(_directionalityRearMicMatchingVectorIdentifier)
                        ? ConvertDoubleArrayToComplexArray(
                            await ParameterAccess.RefreshCachedValueAsync<List<double>>(_directionalityRearMicMatchingVectorIdentifier).ConfigureAwait(false))
                        : null;
                await ReadFbcResultsAndCreateFilterAsync(outputs,
                    diagnosticData,
                    complexDirectionalityRearMicMatchingVector,
                    hasDirectionalMic,
                    hasInwardFacingMic)
                    .ConfigureAwait(continueOnCapturedContext: false);

                cancellationToken.ThrowIfCancellationRequested();

                ExtendCategorizedLogger.Info(Logger, "Processing FBC results");
                var postProcTimer = Stopwatch.StartNew();
                if (outputs.Success)
                {
                    PopulateParameterValues(outputs, isRetry, hasDirectionalMic);
                    cancellationToken.ThrowIfCancellationRequested();

                    await WriteValuesAsync().ConfigureAwait(false);
                    cancellationToken.ThrowIfCancellationRequested();

                    // Success!
                    result.Successful = true;
                    ExtendCategorizedLogger.Info(Logger, "FBC Results processed ({0})", postProcTimer.Elapsed);
                }
                else
                {
                    ExtendCategorizedLogger.Info(Logger, "Failed to process module results");
                    result.Successful = false;

                    // A failed first attempt leaves device values alone so a retry can follow.
                    // Only a failed retry restores the captured values and resets the FBC
                    // parameters.
                    if (isRetry)
                    {
                        ExtendCategorizedLogger.Info(Logger, "All attempts to process module results failed. All parameters will be reset to original values");
                        // The initial values are queued first and the reset writes come after them
                        // with no commit. A parameter written by both ends up with the reset value
                        // on the single commit below.
                        ParameterAccess.WriteValues(new DigitalInstrumentValues(Serializer.GetParameterValues(InitialParameters)), MirroredParameterOption.Force, false);
                        cancellationToken.ThrowIfCancellationRequested();

                        await ResetAllFeedbackCancellationParameters(true, false).ConfigureAwait(false);
                        cancellationToken.ThrowIfCancellationRequested();

                        await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }

                // This is no longer an FBC-only operation because the extra 2 dB parameter
                // is used in FOG tuning now
                await CalculateDigitalGainAsync(diagnosticData).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                result.Cancelled = true;
            }
            finally
            {
                // Cancel actions run before memory and mute are restored. This leaves programming
                // mode and resets the noise level first. These run on success, failure and
                // cancellation alike.
                await ExecuteCancelActions().ConfigureAwait(false);
                await RestoreMemoryAndRestoreMuteStateAsync().ConfigureAwait(false);
            }

            return result;
        }

        protected virtual async Task WriteValuesAsync()
        {
            ParameterAccess.WriteValues(new DigitalInstrumentValues(Serializer.GetParameterValues(PostFbcParameters)), MirroredParameterOption.Force, false);
            await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);
        }

        protected virtual async Task ExecuteCancelActions()
        {
            // execute the actions in the Cancel Actions queue in the order they were added
            foreach (Func<Task> cancelAction in CancelActions)
            {
                try
                {
                    await cancelAction().ConfigureAwait(continueOnCapturedContext: false);
                }
                catch
                {
                    ExtendCategorizedLogger.Info(Logger, "Feedback Cancellation action failed");
                }
            }

            CancelActions.Clear();
        }

        /// <summary>
        ///     Provide the Device Runtime with the appropriate stimulus signal
        /// </summary>
        private async Task ExtractStimulusAsync(TeslaMaxStableGainResults outputs, IFBCDiagnosticData diagnostics)
        {
            try
            {
                // set the NoiseLevel in the diagnostics
                diagnostics.Data[FeedbackCancellationDiagnosticType.NoiseGeneratorLevel] = NoiseGeneratorLevelAccess.NoiseGeneratorLevel;

                // Set the stimulus parameter to output the noise generator stimulus
                var stimulusParamId = new ParameterIdentifier("FbcCalibration", "FbcStimulusReferenceSignal");
                await ParameterAccess.RefreshCachedValuesAsync(new[] { stimulusParamId }).ConfigureAwait(false);

                // NoiseGeneratorStimulus is generated at 0 dB, so read in its values
                var noiseGeneratorStimulus = await ParameterAccess.ReadValueAsync<IEnumerable<double>>(stimulusParamId).ConfigureAwait(false);

                // get the noise level (in dB4FL)
                var noiseGeneratorLevel = NoiseGeneratorLevelAccess.NoiseGeneratorLevel;

                // validate the noise level, and update the success flag accordingly
                outputs.Success &= ValidateNoiseGeneratorLevel(noiseGeneratorLevel);

                // now convert from dB to an actual amplitude
                var noiseGeneratorLevel1Amp = Math.Pow(10.0, noiseGeneratorLevel / 20.0);

                // generate the actual stimulus
                outputs.Stimulus = noiseGeneratorStimulus.Select(v => v * noiseGeneratorLevel1Amp).ToArray();

                // validate the stimulus and update the success flag accordingly
                outputs.Success &= IsStimulusValid(outputs.Stimulus);
            }
            catch (Exception ex)
            {
                ExtendCategorizedLogger.Error(Logger, "FBC error in LamarrFeedbackCanceller.ExtractStimulus(): {0}", ex);
                throw;
            }
        }

        /// <summary>
        ///     Read steering vector from aid and put it into the outputs
        /// </summary>
        /// <param name="outputs">output from extraction algorithm</param>
        private void ReadSteeringVector(TeslaMaxStableGainResults outputs)
        {
            try
            {
                // Read the steering vector
                var steeringVector = PostFbcParameters.CalAdaptBeamRearSteeringVector;
                // The vector holds 16 interleaved real/imaginary pairs, so steeringVector needs at
                // least 32 values. The 17th slot is filled only by the end-point assignments
                // below.
                var complexSteeringVector = new ComplexVector(17);
                for (var i = 0; i < 16; ++i)
                {
                    complexSteeringVector[i] = new Complex(steeringVector[i * 2], steeringVector[(i * 2) + 1]);
                }

                // per ABD (DE5691, Expand capability to incorporate internal (front) mic), set the ends of the steering vector to have zero imaginary
                // components. Do this because this is the way they expect the filter to be formatted from COLTRANE onwards
                complexSteeringVector[0] = new Complex(steeringVector[0], 0);
                // Slot 16 takes steeringVector[1], the imaginary part of the first pair, as its
                // real value. Slot 0 keeps only the real part of that pair. Both end slots
                // therefore have zero imaginary parts.
                complexSteeringVector[16] = new Complex(steeringVector[1], 0);

                outputs.SteeringVector = complexSteeringVector;
            }
            catch (Exception ex)
            {
                ExtendCategorizedLogger.Error(Logger, "FBC error in LamarrFeedbackCanceller.ReadSteeringVector(): {0}", ex);
                throw;
            }
        }

        /// <summary>
        ///     Read results of FBC calculation from aid and put it into the outputs
        /// </summary>
        /// <param name="outputs">output from extraction algorithm</param>
        /// <param name="hasDirectionalMic">An value indciating whether the device has a directional mic.</param>
        /// <param name="hasInwardFacingMic">An value indciating whether the device has an inward facing mic.</param>
        private async Task ReadCalculationResultsAsync(TeslaMaxStableGainResults outputs, bool hasDirectionalMic, bool hasInwardFacingMic)
        {
            try
            {
                FireProgressChanged(new FeedbackCancellationProgressEventArgs(FBCInitProgressID.ReadingFBCInitResults));
                var readResultsTime = Stopwatch.StartNew();
                ExtendCategorizedLogger.Info(Logger, "Reading TalnoMex applet execution results from device.");

                // Read the FBC parameters from the device
                var deviceParameterValues = await ParameterAccess.RefreshCachedValuesAsync(Serializer.ParameterAssociations(PostFbcParameters).AsList()).ConfigureAwait(false);
                Serializer.DeserializeParametersInto(deviceParameterValues.ToDictionary(pd => pd.Key, pd => pd.Value), PostFbcParameters);

                // Get value for beta init
                var adaptBeamBetaInitValue = PostFbcParameters.AdaptBeamBetaInit;

                // Get value for adaptive frost gain comp data and compute Gain Comp Vector
                var adaptBeamFracGainComp = PostFbcParameters.CalAdaptBeamFracGainComp;

                var gainAdaptBeamGainCompShiftValue = PostFbcParameters.CalAdaptBeamGainCompShift / 6.0;

                // Each unit of the shift adds 20*log10(2), about 6.02 dB, after dividing the raw
                // shift by 6. For example, a raw shift of 12 becomes 2.0, which adds about 12.04
                // dB to every fractional gain-comp entry.
                double GainCompCalculator(double v) => v + (20 * Math.Log10(2) * gainAdaptBeamGainCompShiftValue);
                outputs.BetaInit = adaptBeamBetaInitValue;
                outputs.GainCompVector = adaptBeamFracGainComp.Select(GainCompCalculator).ToArray();
                var calCompOutFir5 = PostFbcParameters.CalDirFBCInitStaticFilter;

                // first log the normalization, then convert
                var rearOmniNormalization = PostFbcParameters.CalDirFBCInitStaticFilterNormalization;

                // The duration in blocks times 1000, divided by 0.4, gives a sample count. For
                // example, 2 blocks give 5000 samples, and 5000 / 40.0 = 125. The response
                // converters below divide by that figure. The result is truncated to uint before
                // use.
                var talnomexStimulusDurationInSamples = (uint)((PostFbcParameters.TalnoMexStimulusDurationInBlock * 1000) / 0.4f);
                // Undoes the fixed-point normalization exponent and scales by stimulus length.
                // With normalization 3 and 5000 samples, each raw value is multiplied by 2^-3 * 64
                // / 125 = 0.064. The front and inward-mic converters use the same formula, so a
                // change here must be made in all three.
                double RearOmniConverter(double v) => v * Math.Pow(2, -rearOmniNormalization) * 64 / (talnomexStimulusDurationInSamples / 40.0);
                outputs.MeasuredRearOmniResponse = calCompOutFir5.Select(RearOmniConverter).ToArray();

                var calSubBandMECOInitRaw = PostFbcParameters.CalFBCInitStaticFilter;
                var frontOmniNormalization = PostFbcParameters.CalFBCInitStaticFilterNormalization;
                double FrontOmniConverter(double v) => v * Math.Pow(2, -frontOmniNormalization) * 64 / (talnomexStimulusDurationInSamples / 40.0);
                outputs.MeasuredFrontOmniResponse = calSubBandMECOInitRaw.Select(FrontOmniConverter).ToArray();

                // Get value for measured inward facing response only for Delano inwardfacing variant
                if (hasInwardFacingMic && PostFbcParameters is PiccoloDelanoFeedbackCancellationParameters delanoPostFbcParameters)
                {
                    var calSubBandMECOInwardFacingRaw = delanoPostFbcParameters.InwardMicFeedbackSignal;
                    var inwardMicFeedbackNormalization = delanoPostFbcParameters.InwardMicFeedbackSignalNormalization;

                    double InwardMicConverter(double v) => v * Math.Pow(2, -inwardMicFeedbackNormalization) * 64 / (talnomexStimulusDurationInSamples / 40.0);
                    outputs.MeasuredInwardMicResponse = calSubBandMECOInwardFacingRaw.Select(InwardMicConverter).ToArray();
                }

                DoubleVector omniIr = null;
                DoubleVector dirIr = null;
                Talnomex.GetImpulseResponse(outputs.Stimulus, outputs.MeasuredFrontOmniResponse, outputs.MeasuredRearOmniResponse, out omniIr, out dirIr);
                // Index 0 holds the omni estimate and index 1 the directional estimate. Index 1
                // stays 0.0 when there is no directional mic, and ValidateImpulseResponse then
                // reads only index 0.
                var evm = new[] { 0.0, 0.0 }; // Error EstDB index 0=omni, 1=directional
                var measNoiseDb = new[] { 0.0, 0.0 };
                Talnomex.EvaluateImpulseResponse(outputs.Stimulus, outputs.MeasuredFrontOmniResponse, omniIr, out evm[0], out measNoiseDb[0]);
                if (hasDirectionalMic)
                {
                    Talnomex.EvaluateImpulseResponse(outputs.Stimulus, outputs.MeasuredRearOmniResponse, dirIr, out evm[1], out measNoiseDb[1]);
                }

                // copy impulse response to result
                outputs.FrontOmniImpulseResponse = omniIr;
                outputs.RearOmniImpulseResponse = dirIr;

                // extract bulk delay
                outputs.BulkDelay = Talnomex.EstimateBulkDelayCentroid(outputs.Stimulus, outputs.MeasuredFrontOmniResponse);
                outputs.Success &= ValidateBulkDelay(outputs.BulkDelay);

                // validate impulse response using the conditions in HSO Tech Due Diligence
                outputs.Success &= ValidateImpulseResponse(outputs.FrontOmniImpulseResponse,
                    outputs.RearOmniImpulseResponse,
                    evm,
                    hasDirectionalMic);

                ExtendCategorizedLogger.Info(Logger, "Reading FBC module execution results from device completed ({0}).", readResultsTime.Elapsed);
            }
            catch (Exception ex)
            {
                ExtendCategorizedLogger.Error(Logger, "FBC error in LamarrFeedbackCanceller.ReadCalculationResults(): {0}", ex);
                throw;
            }
        }

        private bool ValidateBulkDelay(uint bulkDelay)
        {
            // The stored delay is offset by 8 before the range check. A raw delay is accepted only
            // from 15 to 45 inclusive, which maps to 23 to 53. The same +8 is passed as the FIFO
            // offset to the sub-band and MSG calculations.
            var realBulkDelay = (int)bulkDelay + 8;

            var result = 23 <= realBulkDelay && realBulkDelay <= 53;

            if (!result)
            {
                ExtendCategorizedLogger.Warn(Logger, "BulkDelay value is not valid. BulkDelay = {0}", bulkDelay);
            }
            else
            {
                ExtendCategorizedLogger.Debug(Logger, "BulkDelay value is valid. BulkDelay = {0}", bulkDelay);
            }

            return result;
        }

        private bool ValidateImpulseResponse(double[] frontOmniImpulseResponse, double[] rearOmniImpulseResponse, double[] erledB, bool hasDirectionalMic)
        {
            // Every tap must satisfy |tap| < 2.0 and each checked error estimate must be at least
            // 5 dB. Without a directional mic, the rear response and the second estimate are not
            // checked.
            var result = hasDirectionalMic
                ? frontOmniImpulseResponse.All(taps => Math.Abs(taps) < 2.0) &&
                  rearOmniImpulseResponse.All(taps => Math.Abs(taps) < 2.0) &&
                  erledB.All(e => e >= 5.0)
                : frontOmniImpulseResponse.All(taps => Math.Abs(taps) < 2.0) &&
                  erledB.ElementAt(0) >= 5.0;

            if (!result)
            {
                ExtendCategorizedLogger.Warn(Logger,
                    "Impulse response values are invalid.\r\nFrontOmniImpulseResponse:\r\n[{0}]\r\nRearOmniImpulseResponse:\r\n[{1}]erledB:\r\n[{2}]",
                    string.Join("\r\n", frontOmniImpulseResponse.Select(x => x.ToString(CultureInfo.InvariantCulture))),
                    string.Join("\r\n", rearOmniImpulseResponse.Select(x => x.ToString(CultureInfo.InvariantCulture))),
                    string.Join("\r\n", erledB.Select(x => x.ToString(CultureInfo.InvariantCulture))));
            }

            return result;
        }

        /// <summary>
        ///     Calculate results from the FBC module execution the aid and put it into the outputs
        /// </summary>
        /// <param name="outputs">output from extraction algorithm</param>
        private void CalculateSubBandCoefficients(TeslaMaxStableGainResults outputs, Complex[] complexDirectionalityRearMicMatchingVector, bool hasDirectionalMic)
        {
            try
            {
                var cSubbandCoeffTimer = Stopwatch.StartNew();
                ExtendCategorizedLogger.Info(Logger, "Performing sub-band coefficient calculations.");

                // unpack results
                var mvdrVecRaw = 0.5 * (1 + outputs.BetaInit * outputs.SteeringVector);
                // BetaInit and the steering vector produce the front and rear weight vectors. The
                // loop below multiplies the rear weights by the matching vector element by
                // element.
                var mvdrVecRawRear = -0.5 * (outputs.BetaInit + outputs.SteeringVector);

                if (complexDirectionalityRearMicMatchingVector != null)
                {
                    // Taking the shorter length means a matching vector of a different size scales
                    // only the overlapping entries and never indexes past either array.
                    for (var i = 0; i < Math.Min(complexDirectionalityRearMicMatchingVector.Length, mvdrVecRawRear.Length); ++i)
                    {
                        mvdrVecRawRear[i] *= complexDirectionalityRearMicMatchingVector[i];
                    }
                }

                // specifically using this command is the way to pass illegal values.
                // A steering vector does not have this last element that gets calculated
                // so we zero it out instead.
                mvdrVecRaw[mvdrVecRaw.Length - 1] = Complex.Zero;
                // The last element of both weight vectors is forced to zero after matching, so the
                // matching vector never affects that element.
                mvdrVecRawRear[mvdrVecRawRear.Length - 1] = Complex.Zero;

                // copy mvdrVecRaw to the output, just so we have
                // access to it to generate a matching directional signal
                outputs.MvdrFront = mvdrVecRaw;
                outputs.MvdrRear = mvdrVecRawRear;

                Talnomex.CalculateSubbandCoefficients(
                                                  outputs.FrontOmniImpulseResponse,
                                                  outputs.RearOmniImpulseResponse,
                                                  outputs.BulkDelay + 8,
                                                  3,
                                                  mvdrVecRaw,
                                                  mvdrVecRawRear,
                                                  out var filterCoefficientsOmni,
                                                  out var filterCoefficientsDirectional);
                outputs.FilterCoefficientsOmni = filterCoefficientsOmni.Value;
                if (hasDirectionalMic)
                {
                    outputs.FilterCoefficientsDirectional = filterCoefficientsDirectional.Value;
                }

                ExtendCategorizedLogger.Info(Logger, "Performing sub-band coefficient calculations completed ({0}).", cSubbandCoeffTimer.Elapsed);
            }
            catch (Exception ex)
            {
                ExtendCategorizedLogger.Error(Logger, "FBC error in LamarrFeedbackCanceller.CalculateSubBandCoefficients(): {0}", ex);
                throw;
            }
        }

        private async Task ReadFbcResultsAndCreateFilterAsync(TeslaMaxStableGainResults outputs,
                                                              IFBCDiagnosticData diagnostics,
                                                              Complex[] complexDirectionalityRearMicMatchingVector,
                                                              bool hasDirectionalMic,
                                                              bool hasInwardFacingMic)
        {
            await ReadCalculationResultsAsync(outputs, hasDirectionalMic, hasInwardFacingMic).ConfigureAwait(false);

            FireProgressChanged(new FeedbackCancellationProgressEventArgs(FBCInitProgressID.GeneratingFBCInitFilter));
            CalculateSubBandCoefficients(outputs, complexDirectionalityRearMicMatchingVector, hasDirectionalMic);
            CalculateMaxStableGain(outputs, hasDirectionalMic);
            diagnostics?.PopulateWith(outputs);
        }

        private static Complex[] ConvertDoubleArrayToComplexArray(IReadOnlyList<double> doubleArray)
        {
            if (doubleArray is null)
            {
                return null;
            }
            else
            {
                const string oddItemCountMessage = "Odd number of double numbers cannot be converted to complex numbers.";

                // An odd count cannot form real/imaginary pairs and throws. A null list returns
                // null, which skips rear-mic matching.
                if (doubleArray.Count % 2 > 0)
                {
                    throw new ArgumentException(oddItemCountMessage, nameof(doubleArray));
                }

                var complexArray = new Complex[doubleArray.Count / 2];
                for (var i = 0; i < complexArray.Length; i++)
                {
                    complexArray[i] = new Complex(doubleArray[2 * i], doubleArray[(2 * i) + 1]);
                }

                return complexArray;
            }
        }

        /// <summary>
        ///     Validate Noise Generator Level results obtained from the device
        /// </summary>
        /// <param name="noiseGeneratorLevel">Noise Generator Level to be validated # in dB only because that is what DeviceRuntime gives us!</param>
        /// <returns>true if valid</returns>
        private bool ValidateNoiseGeneratorLevel(double noiseGeneratorLevel)
        {
            //require noiselevel to not be below -20 dB
            var result = noiseGeneratorLevel + 0.001 >= -20f; // Allow small rounding errors

            if (!result)
            {
                ExtendCategorizedLogger.Warn(Logger, "Noise Generator Level is not valid. Value = {0}", noiseGeneratorLevel);
            }

            return result;
        }

        private bool IsStimulusValid(double[] stimulus)
        {
            // Every scaled stimulus sample must lie strictly inside (-1, 1). A sample of exactly
            // 1.0 fails the check.
            var result = !stimulus.Any(s => Math.Abs(s) >= 1);

            if (!result)
            {
                ExtendCategorizedLogger.Warn(Logger, "Stimulus values are not valid. Values:\r\n[{0}]",
                    string.Join("\r\n", stimulus.Select(x => x.ToString(CultureInfo.InvariantCulture))));
            }

            return result;
        }

        private async Task PrepareAid(bool isRetry, Side side)
        {
            FireProgressChanged(new FeedbackCancellationProgressEventArgs(FBCInitProgressID.InitializingAid));

            // enter programming mode (if we need to)
            await AcquireProgrammingMode().ConfigureAwait(false);

            // record the values of the current memory, mute state on device
            ExtendCategorizedLogger.Debug(Logger, $"Capturing initial memory index for {side} device.");
            var memIndex = await GetActiveMemoryIndex().ConfigureAwait(false);
            _initialMemoryIndex = memIndex;
            ExtendCategorizedLogger.Debug(Logger, $"{side} device is on Memory {_initialMemoryIndex + 1} or memory index {_initialMemoryIndex}.");

            // Mute the device and capture the current mute state
            // if this is not a retry, then capture the mute state.
            // If this is a retry, then mute state has been changed by FBC retry, so do not re-capture mute state.
            await MuteDeviceAsync(isRetry, side).ConfigureAwait(false);

            // reload memory 1
            ExtendCategorizedLogger.Debug(Logger, $"Reloading memory 1 on {side} device");
            // Index 0 is memory 1; the logs show the index plus one.
            await _piccoloProtocolServices
                  .Programming
                  .Device
                  .UserInterface
                  .ExecFeatureV2
                  .ExecFeatureAsync(UiExecFeatureV2Flags.MemoryChange, FeatureIds.MemoryControl, 0)
                  .ConfigureAwait(false);
        }

        /// <summary>
        ///     Query the device to extract all the values that will be romped over, such as memory, active filters, etc.
        /// </summary>
        protected async Task CaptureInitialValuesAsync()
        {
            // if the noise generator is controlled by the TCL
            if (NoiseGeneratorLevelAccess != null)
            {
                // if not initialized, capture the initial value
                if (!NoiseGeneratorLevelAccess.IsInitialized)
                {
                    // The level is read from the aid only once per initialization. A retry keeps
                    // the first captured value, so the restore action returns to the pre-FBC
                    // level.
                    await NoiseGeneratorLevelAccess.InitializeFromAidAsync().ConfigureAwait(continueOnCapturedContext: false);
                }

                // Add an action to restore the noise level
                CancelActions.Add(NoiseGeneratorLevelAccess.ResetAidToInitialValueAsync);
            }

            // enumerate class members that we're going to need the initial values for
            DigitalInstrumentValues parameterReads;
            // A second attempt refreshes from the device so the initial values reflect what the
            // first attempt wrote, not stale cache.
            if (SecondAttempt)
            {
                // Incase of second attempt, refresh cache to ensure we have fresh value cached.
                parameterReads = await ParameterAccess
                                      .RefreshCachedValuesAsync(Serializer.ParameterAssociations(InitialParameters).AsList())
                                      .ConfigureAwait(false);
            }
            else
            {
                parameterReads = await ParameterAccess
                                      .ReadValuesAsync(Serializer.ParameterAssociations(InitialParameters))
                                      .ConfigureAwait(false);
            }

            ExtendCategorizedLogger.Debug(Logger, "Capturing initial values of parameters");
            Serializer.DeserializeParametersInto(parameterReads.ToDictionary(pd => pd.Key, pd => pd.Value), InitialParameters);

            /*
             * Some parameters, such as the CalAdaptBeamRearSteeringVectorSnapshot are only populated on TCL execution on the device. Keep a separate copy
             * of the post-FBC parameters to safely track necessary values such as that.
             */
            Serializer.DeserializeParametersInto(parameterReads.ToDictionary(pd => pd.Key, pd => pd.Value), PostFbcParameters);
        }

        private async Task AcquireProgrammingMode()
        {
            if (!(await _piccoloProtocolServices.Programming.Device.GetStatusV1.GetStatusAsync().ConfigureAwait(false)).ProgrammingMode)
            {
                // The exit action is queued before entering, so programming mode is left in the
                // finally block even if entering fails partway. Nothing is queued if the device
                // was already in programming mode.
                CancelActions.Add(() => _piccoloProtocolServices.Programming.Device.ExitProgrammingModeAsync());
                if (!await _piccoloProtocolServices.Programming.Device.EnterProgrammingModeAsync(false).ConfigureAwait(continueOnCapturedContext: false))
                {
                    throw new InvalidOperationException("Programming Mode could not be enabled.");
                }
            }
        }

        private async Task MuteDeviceAsync(bool isRetry, Side side)
        {
            ExtendCategorizedLogger.Debug(Logger, $"Capturing current mute state for {side} device.");
            var muteState = await _piccoloProtocolServices.Programming.Device.UserInterface.GetMicrophoneVolumeStateV1.GetMicrophoneVolumeStateAsync().ConfigureAwait(false);
            ExtendCategorizedLogger.Debug(Logger, $"Current mute state of {side} device is: {muteState.Muted}.");

            // On a retry the device is already muted by the earlier attempt, so only the first
            // attempt records the state that is restored at the end.
            if (!isRetry)
            {
                _initialMuteState = muteState.Muted;
                ExtendCategorizedLogger.Debug(Logger, $"Storing initial mute state for {side} device on first initialization attempt.");
            }
            else
            {
                ExtendCategorizedLogger.Debug(Logger, $"Not storing the current mute state for {side} device on reattempt. Initial mute state from first attempt is: {_initialMuteState}.");
            }

            // mute the device.
            ExtendCategorizedLogger.Debug(Logger, $"Muting {side} device");
            await _piccoloVirtualCommands.SetMicrophoneMuteAsync(isMuting: true).ConfigureAwait(false);
        }

        private async Task<byte> GetActiveMemoryIndex()
        {
            var actMemState = await _piccoloProtocolServices.Programming.Device.UserInterface.GetMemoryControlStateV1.GetMemoryControlStateAsync().ConfigureAwait(false);
            return actMemState.Index;
        }

        private async Task RestoreMemoryAndRestoreMuteStateAsync()
        {
            // restore the initial memory
            ExtendCategorizedLogger.Debug(Logger, $"Restoring device to initial active memory, Memory {_initialMemoryIndex + 1}");
            await _piccoloProtocolServices
                  .Programming
                  .Device
                  .UserInterface
                  .ExecFeatureV2
                  .ExecFeatureAsync(UiExecFeatureV2Flags.MemoryChange, FeatureIds.MemoryControl, _initialMemoryIndex)
                  .ConfigureAwait(false);

            // restore the initial mute state
            ExtendCategorizedLogger.Debug(Logger, $"Restoring mute state - Muted = {_initialMuteState}");
            await _piccoloVirtualCommands
                  .SetMicrophoneMuteAsync(isMuting: _initialMuteState)
                  .ConfigureAwait(false);
        }

        /// <summary>
        ///     Execute the applets to set up the filter.
        /// </summary>
        protected async Task RunAudioApplet(TeslaMaxStableGainResults outputs, IFBCDiagnosticData diagnostics)
        {
            ExtendCategorizedLogger.Info(Logger, "Extracting FBC stimulus");
            var stimulusTimer = Stopwatch.StartNew();
            await ExtractStimulusAsync(outputs, diagnostics).ConfigureAwait(false);
            ExtendCategorizedLogger.Info(Logger, "Extracting FBC stimulus completed ({0})", stimulusTimer.Elapsed);

            ExtendCategorizedLogger.Info(Logger, "Reading steering vector");
            stimulusTimer.Restart();
            ReadSteeringVector(outputs);
            ExtendCategorizedLogger.Info(Logger, "Reading steering vector completed ({0})", stimulusTimer.Elapsed);

            ExtendCategorizedLogger.Info(Logger, "Executing Applet");
            stimulusTimer.Restart();

            // The "Performing FB Canceller" progress indicates the FBC initialization normally takes.
            FireProgressChanged(new FeedbackCancellationProgressEventArgs(FBCInitProgressID.PerformingFBCInitialization));
            await RunFbcAppletAsync().ConfigureAwait(false);
            ExtendCategorizedLogger.Info(Logger, "Applet execution completed ({0})", stimulusTimer.Elapsed);
        }

        /// <summary>
        ///     Read results of FBC calculation from aid and put it into the outputs
        /// </summary>
        /// <param name="outputs">output from extraction algorithm</param>
        private void CalculateMaxStableGain(TeslaMaxStableGainResults outputs, bool hasDirectionalMic)
        {
            try
            {
                CalculateMaxStableGainInternal(outputs, fifoOffset: 8, nTaps: 3, hasDirectionalMic);
            }
            catch (Exception ex)
            {
                ExtendCategorizedLogger.Error(Logger, "FBC error in LamarrFeedbackCanceller.CalculateMaxStableGain(): {0}", ex);
                throw;
            }
        }

        /// <summary>
        ///     Run the applet to do FBC
        /// </summary>
        private async Task RunFbcAppletAsync()
        {
            // The flag is reset before subscribing, so a second run waits for a fresh "in
            // progress" event.
            _appletIsRunningNotificationReceived = false;
            _appletRunningTaskSource = new TaskCompletionSource<object>();
            // The cancel action is registered before the wait, so clearing CancelActions also
            // releases and nulls the task source.
            CancelActions.Add(() =>
                              {
                                  _appletRunningTaskSource?.TrySetCanceled();
                                  _appletRunningTaskSource = null;
                                  return Task.CompletedTask;
                              });

            _piccoloEventNotifier.PiccoloEventReceived += PiccoloEventNotifier_PiccoloEventReceived;

            try
            {
                // wait for the applet to report that it has finished, or for the session to be cancelled
                var appletRunningTaskSource = _appletRunningTaskSource;
                using (_sessionCancellationToken.Register(() => appletRunningTaskSource.TrySetCanceled()))
                {
                    await appletRunningTaskSource.Task.ConfigureAwait(false);
                }
            }
            finally
            {
                // The handler is always unsubscribed, even when the wait ends by cancellation, so
                // later runs do not stack handlers.
                _piccoloEventNotifier.PiccoloEventReceived -= PiccoloEventNotifier_PiccoloEventReceived;
            }

            // acknowledge that the applet has completed
            await _piccoloProtocolServices.Programming.Device.UserInterface.ExecFeatureV2.ExecFeatureAsync(UiExecFeatureV2Flags.AppletOpAcknowledge, FeatureIds.DoNothing, 0).ConfigureAwait(false);
        }

        private void PiccoloEventNotifier_PiccoloEventReceived(object sender, IPiccoloEventNotification e)
        {
            // Events that arrive after the cancel action has cleared the task source, or that
            // carry no audio status, are dropped.
            if (_appletRunningTaskSource is null || !e.TryGetAudioStatusFlags(out var audioStatus))
            {
                return;
            }

            // Completion needs two events in order: first an AppletInProgress=true, then a later
            // false. Any "not in progress" event before the first "in progress" event is ignored,
            // so an idle status from before the applet started cannot end the wait.
            if (_appletIsRunningNotificationReceived)
            {
                if (!audioStatus.AppletInProgress)
                {
                    _appletRunningTaskSource.TrySetResult(true);
                }
            }
            else if (audioStatus.AppletInProgress)
            {
                _appletIsRunningNotificationReceived = true;
            }
        }

        /// <summary>
        ///     Perform the actual calculation.
        /// </summary>
        /// <param name="outputs">output from extraction algorithm</param>
        /// <param name="fifoOffset">additional offset computed by offline training emc algorithm</param>
        /// <param name="nTaps">the number of high frequency taps to be included (3 for delano)</param>
        private void CalculateMaxStableGainInternal(TeslaMaxStableGainResults outputs, uint fifoOffset, int nTaps, bool hasDirectionalMic)
        {
            DoubleVector sharedResult1 = null;
            DoubleVector sharedResult2 = null;
            DoubleVector fbcOffDirectionalCurve120Int = null;
            DoubleVector fbcOnDirectionalCurve120Int = null;
            DoubleVector fbcOffDirectionalCurve24 = null;
            DoubleVector fbcOnDirectionalCurve24 = null;
            if (hasDirectionalMic)
            {
                Talnomex.CalculateMaxStableGainDirectional(outputs.FrontOmniImpulseResponse,
                    outputs.RearOmniImpulseResponse,
                    outputs.BulkDelay + fifoOffset,
                    outputs.BetaInit,
                    outputs.FilterCoefficientsDirectional,
                    outputs.SteeringVector,
                    outputs.MvdrFront,
                    outputs.MvdrRear,
                    outputs.GainCompVector,
                    outputs.WolaDbScale,
                    nTaps,
                    out sharedResult1,
                    out sharedResult2,
                    out fbcOffDirectionalCurve120Int,
                    out fbcOnDirectionalCurve120Int,
                    out fbcOffDirectionalCurve24,
                    out fbcOnDirectionalCurve24);
            }

            DoubleVector fbcOffHfDirectionalCurve120Int = null;
            DoubleVector fbcOnHfDirectionalCurve120Int = null;
            DoubleVector fbcOffHfDirectionalCurve24 = null;
            DoubleVector fbcOnHfDirectionalCurve24 = null;
            if (hasDirectionalMic)
            {
                Talnomex.CalculateMaxStableGainHighFrequencyDirectional(outputs.FrontOmniImpulseResponse,
                     outputs.RearOmniImpulseResponse,
                     outputs.BulkDelay + fifoOffset,
                     outputs.BetaInit,
                     outputs.FilterCoefficientsOmni,
                     outputs.FilterCoefficientsDirectional,
                     outputs.SteeringVector,
                     outputs.MvdrFront,
                     outputs.MvdrRear,
                     outputs.GainCompVector,
                     outputs.WolaDbScale,
                     nTaps,
                     out sharedResult1,
                     out sharedResult2,
                     out fbcOffHfDirectionalCurve120Int,
                     out fbcOnHfDirectionalCurve120Int,
                     out fbcOffHfDirectionalCurve24,
                     out fbcOnHfDirectionalCurve24);
            }

            DoubleVector fbcOffOmniCurve120Int = null;
            DoubleVector fbcOnOmniCurve120Int = null;
            DoubleVector fbcOffOmniCurve24 = null;
            DoubleVector fbcOnOmniCurve24 = null;
            Talnomex.CalculateMaxStableGainOmni(outputs.FrontOmniImpulseResponse,
                outputs.BulkDelay + fifoOffset,
                outputs.FilterCoefficientsOmni,
                out sharedResult1,
                out sharedResult2,
                out fbcOffOmniCurve120Int,
                out fbcOnOmniCurve120Int,
                out fbcOffOmniCurve24,
                out fbcOnOmniCurve24,
                outputs.WolaDbScale,
                nTaps);

            // drop the trailing element of each 24-band curve
            if (hasDirectionalMic)
            {
                // Each 24-band curve from the library carries one extra trailing element, which is
                // dropped here. A non-directional device gets zero-filled 24- and 120-element
                // arrays instead.
                fbcOffDirectionalCurve24.Resize(fbcOffDirectionalCurve24.Length - 1);
                fbcOnDirectionalCurve24.Resize(fbcOnDirectionalCurve24.Length - 1);

                fbcOffHfDirectionalCurve24.Resize(fbcOffHfDirectionalCurve24.Length - 1);
                fbcOnHfDirectionalCurve24.Resize(fbcOnHfDirectionalCurve24.Length - 1);
            }

            fbcOffOmniCurve24.Resize(fbcOffOmniCurve24.Length - 1);
            fbcOnOmniCurve24.Resize(fbcOnOmniCurve24.Length - 1);

            outputs.FbcOffOmniCurve24 = fbcOffOmniCurve24;
            outputs.FbcOnOmniCurve24 = fbcOnOmniCurve24;

            outputs.FbcOffOmniCurve120 = fbcOffOmniCurve120Int;
            outputs.FbcOnOmniCurve120 = fbcOnOmniCurve120Int;

            outputs.FbcOffDirectionalCurve24 = hasDirectionalMic ? (double[])fbcOffDirectionalCurve24 : new double[24];
            outputs.FbcOnDirectionalCurve24 = hasDirectionalMic ? (double[])fbcOnDirectionalCurve24 : new double[24];

            outputs.FbcOffDirectionalCurve120 = hasDirectionalMic ? (double[])fbcOffDirectionalCurve120Int : new double[120];
            outputs.FbcOnDirectionalCurve120 = hasDirectionalMic ? (double[])fbcOnDirectionalCurve120Int : new double[120];

            outputs.FbcOffHfDirectionalCurve24 = hasDirectionalMic ? (double[])fbcOffHfDirectionalCurve24 : new double[24];
            outputs.FbcOnHfDirectionalCurve24 = hasDirectionalMic ? (double[])fbcOnHfDirectionalCurve24 : new double[24];

            outputs.FbcOffHfDirectionalCurve120 = hasDirectionalMic ? (double[])fbcOffHfDirectionalCurve120Int : new double[120];
            outputs.FbcOnHfDirectionalCurve120 = hasDirectionalMic ? (double[])fbcOnHfDirectionalCurve120Int : new double[120];

            var overallMsgImprovementOmni = Talnomex.CalculateOverallMsgImprovement(fbcOffOmniCurve24, fbcOnOmniCurve24);
            // Without a directional mic the directional improvement is 0 and is not validated.
            var overallMsgImprovementDirectional = !hasDirectionalMic ? 0 : Talnomex.CalculateOverallMsgImprovement(fbcOffDirectionalCurve24, fbcOnDirectionalCurve24);

            // now validate the results are at least 5 dB greater.
            outputs.Success &= ValidateMaxStableGainImprovement(overallMsgImprovementOmni, $"MSG Omni improvement");
            if (hasDirectionalMic)
            {
                outputs.Success &= ValidateMaxStableGainImprovement(overallMsgImprovementDirectional, $"MSG Directional improvement");
            }
        }

        /// <summary>
        ///     Validate that the Improvement in Max Stable Gain is at least 5 dB
        ///     During the ADIS25150_Modulus_M_FBC_EconstraintTrueFullBand_08112020_1
        ///     experiment, it was determine to be even more conservative to say the
        ///     MSG with an average of 5 dB
        /// </summary>
        /// <param name="msgImprovement">estimate of the MSG Improvement computed - in dB</param>
        /// <returns>true if this value is valid</returns>
        public bool ValidateMaxStableGainImprovement(double msgImprovement, string typeOfMsg)
        {
            // The improvement must be at least 5 dB. Exactly 5.0 passes.
            var result = msgImprovement >= 5.0F;
            if (!result)
            {
                ExtendCategorizedLogger.Warn(Logger, "Validation failed for {0}. Value = {1}", typeOfMsg, msgImprovement);
            }

            return result;
        }

        /// <summary>
        ///     Transform the output of the FBC algorithm into parameter values and populate them in appropriate parameters
        /// </summary>
        /// <param name="outputs">output from the FBC algorithm</param>
        /// <param name="isRetry">whether this is a retry process or not</param>
        /// <param name="hasDirectionalMic">whether this is a directional aid or not</param>
        private void PopulateParameterValues(TeslaMaxStableGainResults outputs, bool isRetry, bool hasDirectionalMic)
        {
            // declare intermediate params used by Omni and Directional
            var flatComplexFilter = new ComplexMatrix(3, 16);
            for (var j = 0; j < 16; ++j)
            {
                for (var i = 0; i < 3; ++i)
                {
                    // The 3x16 complex filter is flattened with taps grouped per band and
                    // real/imaginary interleaved. For example, band j=1, tap i=2 gives ((1*3)+2)*2
                    // = 10, so values go to slots 10 and 11. The layout uses 96 doubles, the same
                    // size the static filters are reset to.
                    var index = ((j * 3) + i) * 2;
                    PostFbcParameters.CalFBCStaticFilter[index] =
                        outputs.Success
                            ? outputs.FilterCoefficientsOmni[i][j].Real
                            : flatComplexFilter[i, j].Real;
                    PostFbcParameters.CalFBCStaticFilter[index + 1] =
                        outputs.Success
                            ? outputs.FilterCoefficientsOmni[i][j].Imaginary
                            : flatComplexFilter[i, j].Imaginary;

                    // The directional filter gets the zero matrix whenever there is no directional
                    // mic, so FilterCoefficientsDirectional is never read in that case.
                    PostFbcParameters.CalDirFBCStaticFilter[index] =
                        outputs.Success && hasDirectionalMic
                            ? outputs.FilterCoefficientsDirectional[i][j].Real
                            : flatComplexFilter[i, j].Real;
                    PostFbcParameters.CalDirFBCStaticFilter[index + 1] =
                        outputs.Success && hasDirectionalMic
                            ? outputs.FilterCoefficientsDirectional[i][j].Imaginary
                            : flatComplexFilter[i, j].Imaginary;
                }
            }

            PopulateMsgParameters(outputs, hasDirectionalMic);

            // Store the Calculated Bulk Delay
            if (outputs.Success)
            {
                // The delay is divided by 20 only on success. On failure the value read from the
                // device stays in place.
                PostFbcParameters.CalFBCFilterDelay = outputs.BulkDelay / 20.0;
            }

            PostFbcParameters.FBCInFieldBulkDelayComplete = outputs.Success;

            // Update member parameters with FBC attempt info and results
            PostFbcParameters.FBCInitAttempted = true;
            PostFbcParameters.FBCInitializationComplete = outputs.Success;
            // Auto bulk delay is turned on exactly when the measured delay was not accepted.
            PostFbcParameters.FeedbackCancellerAutoDelayEnable = !outputs.Success;
            PostFbcParameters.SecondAttempt = isRetry;
        }

        /// <summary>
        ///     Derive digital gain, plus a 2 dB (default) noise level margin.
        /// </summary>
        protected async Task CalculateDigitalGainAsync(IFBCDiagnosticData diagnostics)
        {
            // read current volume control position
            var volState = await _piccoloProtocolServices.Programming.Device.UserInterface.GetMicrophoneVolumeStateV1.GetMicrophoneVolumeStateAsync().ConfigureAwait(false);
            // The position is taken relative to the stored VolumeControlPosition, so it can be
            // negative.
            int volCtrlPos = volState.Index - PostFbcParameters.VolumeControlPosition;

            var normGainVector = (DoubleVector)PostFbcParameters.GTK1.ToArray();
            // The gain vectors are trimmed or padded to the MECO channel count before the gain
            // calculation.
            normGainVector.Resize(PostFbcParameters.NumberOfMECOChannels);

            var channelGainAdjust = (DoubleVector)PostFbcParameters.ProductionGainAdjust.ToArray();
            Talnomex.AdjustChannelLength(PostFbcParameters.NumberOfMECOChannels, ref channelGainAdjust);

            var shapingGain = (DoubleVector)PostFbcParameters.FOGShaping.ToArray();
            Talnomex.AdjustChannelLength(PostFbcParameters.NumberOfMECOChannels, ref shapingGain);

            Talnomex.CalculateDigitalGain(volCtrlPos, normGainVector, channelGainAdjust, shapingGain, out _, out var totalGain);
            totalGain.Resize(24);
        }

        /// <summary>
        ///     Reset all static filter values fo the device to 0
        /// </summary>
        /// <param name="commitChanges">Value indicating whether to commits changes (default value = true)</param>
        public async Task ResetStaticFiltersAsync(bool commitChanges = true)
        {
            //  Reset static filters
            var parameterValues = new DigitalInstrumentValues
                                  {
                                      { new ParameterIdentifier("MemoryGlobal", "FbcDirectionalStaticFilter"), new double[96] },
                                      { new ParameterIdentifier("MemoryGlobal", "FbcFilterDelay"), 1.2 },
                                      { new ParameterIdentifier("MemoryGlobal", "FbcOmniStaticFilter"), new double[96] }
                                  };

            // the FBC Directional Static Filter will not be present if the device does not have a 
            // directional mic, but the following write will ignore missing parameters silently
            ParameterAccess.WriteValues(parameterValues, MirroredParameterOption.Force, true);

            if (commitChanges)
            {
                await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Reset All FBC parameters to default value
        /// </summary>
        /// <param name="feedbackCancellationAttempted">Attempt the Feedback Cancellation routine yes/no</param>
        /// <param name="commitChanges">Value indicating whether to commits changes (default value = true)</param>
        public async Task<DigitalInstrumentValues> ResetAllFeedbackCancellationParameters(bool feedbackCancellationAttempted,
                                                                                          bool commitChanges = true)
        {
            // Reset static filters
            await ResetStaticFiltersAsync(commitChanges).ConfigureAwait(false);

            // Declare dictionary that stores parameter and their detault value
            var resetMaxStableGainAndGainParametersDefaultValues = new DigitalInstrumentValues();

            // If param exists (FAH only), put default value in dictionary
            if (ParameterAccess.AvailableSimpleParameterNames.Contains(new ParameterIdentifier("System", "FbcInitializationAttempted")))
            {
                resetMaxStableGainAndGainParametersDefaultValues.Add(new ParameterIdentifier("System", "FbcInitializationAttempted"), feedbackCancellationAttempted);
            }

            // If param exists (FAH only), put default value in dictionary
            if (ParameterAccess.AvailableSimpleParameterNames.Contains(new ParameterIdentifier("System", "FbcInitializationCompleted")))
            {
                resetMaxStableGainAndGainParametersDefaultValues.Add(new ParameterIdentifier("System", "FbcInitializationCompleted"), false);
            }

            // If param exists (FAH only), put default value in dictionary
            if (ParameterAccess.AvailableSimpleParameterNames.Contains(new ParameterIdentifier("System", "FbcAutoBulkDelayEnable")))
            {
                resetMaxStableGainAndGainParametersDefaultValues.Add(new ParameterIdentifier("System", "FbcAutoBulkDelayEnable"), true);
            }

            // declare dictionary that contains the default value for Max stable gain and gain parameters
            var defaultMaxStableGainParameterValues = new DigitalInstrumentValues
                                                      {
                                                          { new ParameterIdentifier("Characterization", "MaximumStableGainDirectionalFbcOff"), new double[24] },
                                                          { new ParameterIdentifier("Characterization", "MaximumStableGainDirectionalFbcOn"), new double[24] },
                                                          { new ParameterIdentifier("Characterization", "MaximumStableGainOmniFbcOn"), new double[24] },
                                                          { new ParameterIdentifier("Characterization", "MaximumStableGainOmniFbcOff"), new double[24] },
                                                          { new ParameterIdentifier("Characterization", "MaximumStableGainHighFrequencyDirectionalFbcOn"), new double[24] },
                                                          { new ParameterIdentifier("Characterization", "MaximumStableGainHighFrequencyDirectionalFbcOff"), new double[24] },
                                                      };

            // update resetMaxStableGainAndGainParametersDefaultValues with default value , stored in defaultMaxStableGainParameterValues
            resetMaxStableGainAndGainParametersDefaultValues.AddRange(defaultMaxStableGainParameterValues);

            ParameterAccess.WriteValues(resetMaxStableGainAndGainParametersDefaultValues, MirroredParameterOption.Force, true);

            if (commitChanges)
            {
                await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);
            }

            // Only the MSG defaults are returned, not the system flags that were also written.
            return defaultMaxStableGainParameterValues;
        }

        protected virtual void PopulateMsgParameters(TeslaMaxStableGainResults outputs, bool hasDirectionalMic)
        {
            // On failure the MSG parameters are written as 24 zeros rather than partial curves.
            PostFbcParameters.FBCMSGOmniOff = outputs.Success ? outputs.FbcOffOmniCurve24 : new double[24];
            PostFbcParameters.FBCMSGOmniOn = outputs.Success ? outputs.FbcOnOmniCurve24 : new double[24];
            if (hasDirectionalMic)
            {
                PostFbcParameters.FBCMSGDirOff = outputs.Success ? outputs.FbcOffDirectionalCurve24 : new double[24];
                PostFbcParameters.FBCMSGDirOn = outputs.Success ? outputs.FbcOnDirectionalCurve24 : new double[24];
                PostFbcParameters.FBCMSGHFDirOff = outputs.Success ? outputs.FbcOffHfDirectionalCurve24 : new double[24];
                PostFbcParameters.FBCMSGHFDirOn = outputs.Success ? outputs.FbcOnHfDirectionalCurve24 : new double[24];
            }
        }
    }
}
