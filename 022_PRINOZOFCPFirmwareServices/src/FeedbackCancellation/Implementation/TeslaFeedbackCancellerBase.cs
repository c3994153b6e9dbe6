/*
 * Runs the feedback cancellation module on the connected device and turns its measurements into
 * static sub-band filters, a filter delay and maximum stable gain (MSG) curves that are written
 * back as device parameters. ExecuteInternalAsync first captures the initial parameter values and
 * uploads the module. It then reads a level-scaled stimulus and a steering vector, executes the
 * module and reads the results into PostFbcParameters. From those results it derives impulse
 * responses, MVDR weights, filter coefficients and MSG curves. A single TeslaMaxStableGainResults
 * instance carries every value between the steps, and each validation ANDs its outcome into its
 * Success flag, so one failed check marks the run failed without stopping the later calculations.
 * A failed run goes through the base retry path and, if that also fails, restores the initial
 * values, while cancel actions always run at the end.
 */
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
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Proxies;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Parameters.FirmwareMetadataProvider.Fixes;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    /// <typeparam name="T">type that contains feedback cancellation parameters</typeparam>
    public abstract class TeslaFeedbackCancellerBase<T> : CommonFeedbackCanceller<T, IFBCInitAndMSGCalculation> where T : FeedbackCancellationParametersTesla, new()
    {
        #region constructor

        /// <summary>
        /// Forwards to the base canceller the Tesla max-stable-gain proxy, a noise generator level
        /// accessor built with noiseGenerationIncrement (5 unless given) and the fixed value 3000u;
        /// this class adds no state of its own.
        /// </summary>
        protected TeslaFeedbackCancellerBase(
            ICategorizedLogger logger,
            FeedbackCancellationModuleProcessor moduleProcessor,
            FittingSessionType fittingSessionType,
            double noiseGenerationIncrement = 5) : 
            base(logger, moduleProcessor, new TeslaMaxStableGainCalculationsProxy(), new TeslaNoiseGeneratorLevelAccess(noiseGenerationIncrement), fittingSessionType, 3000u)
        {
        }
        #endregion
        #region internal methods

        /// <summary>
        /// Runs one full measurement pass and returns its result; an exception from any stage,
        /// including OperationCanceledException from the cancellation checks, leaves through the
        /// finally block after the cancel actions have run, so the caller gets no result in that
        /// case.
        /// </summary>
        protected override async Task<FeedbackCancellationResult> ExecuteInternalAsync(bool isInitialEntryToExecute, CancellationToken cancellationToken, Side side = Side.Unknown)
        {
            // Called before anything else so the base state is set up for either a first entry or
            // a re-entry, as told by isInitialEntryToExecute.
            PerformObjectInitialization(isInitialEntryToExecute);

            FeedbackCancellationResult result = new FeedbackCancellationResult()
            { 
                FBCDiagnosticData = new FBCDiagnosticData(),
                Side = side,
            };

            // Success starts true and is only ever narrowed with &= by the validations below, so
            // it ends false if any single check failed.
            var outputs = new TeslaMaxStableGainResults()
            { 
                Success = true
            };

            try
            {
                Logger.Info("Preparing device for module execution");

                //capture information about the device before executing module
                var timer = Stopwatch.StartNew();
                // Done before the upload so that InitialParameters holds the pre-run values that
                // the failure path below restores.
                await CaptureInitialValuesAsync().ConfigureAwait(false);

                Logger.Info("Initialization completed ({0})", timer.Elapsed);

                // Check if cancel has been requested
                cancellationToken.ThrowIfCancellationRequested();

                // Must run before the results are read, because it fills outputs.Stimulus and
                // outputs.SteeringVector, which the impulse response and sub-band steps use.
                await UploadAndExecuteFbcModuleAsync(outputs, result.FBCDiagnosticData).ConfigureAwait(false);

                // Check if cancel has been requested
                cancellationToken.ThrowIfCancellationRequested();

                // Read results from Device and compute the optimal static filters
                await ReadFbcResultsAndCreateFilterAsync(outputs, result.FBCDiagnosticData).ConfigureAwait(false);

                cancellationToken.ThrowIfCancellationRequested();

                Logger.Info("Processing module results");
                timer.Restart();

                // A false Success does not throw, because validations only clear the flag, so a
                // failed run still reaches this point with every stage computed.
                if (outputs.Success)
                {
                    PopulateParameterValues(outputs);
                    await WriteValuesAsync().ConfigureAwait(false);
                    result.Successful = true;
                    Logger.Info("Module results processed ({0})", timer.Elapsed);
                }
                else
                {
                    Logger.Info("Failed to process module results, retrying");
                    // The retry result replaces the local result, so its diagnostics, not the ones
                    // filled above, are passed to CalculateDigitalGainAsync and returned.
                    result = await Retry.ExecuteAndRetryOnErrorAsync(RetryAdapter, cancellationToken).ConfigureAwait(false);

                    if (!result.Successful)
                    {
                        Logger.Info("All attempts to process module results failed. All parameters will be reset to original values");
                        // For secondattempt, RetryAdapter did not reset FBC params due to using "isInitial" in ProcessSecondAttemptAsync().
                        //  We need to reset FBC related params manually if RetryAdapter had failed and there's no in-field adaptive filter
                        ParameterAccess.WriteValues(new DigitalInstrumentValues(Serializer.GetParameterValues(InitialParameters)),
                            MirroredParameterOption.NoCheckInvalidMirrorParameter, false);
                        // The full reset of feedback cancellation parameters happens only on the
                        // initial entry; on a re-entry only the restored initial values are
                        // written.
                        if (isInitialEntryToExecute)
                        {
                            await ResetAllFeedbackCancellationParameters(true, false).ConfigureAwait(false);
                        }
                        // The values staged by WriteValues and by the reset reach the device only
                        // through this commit.
                        await ParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
                    }
                }

                // Runs on both the success path and the failure path, but not when an exception
                // escaped earlier.
                await CalculateDigitalGainAsync(result.FBCDiagnosticData).ConfigureAwait(false);
            }
            finally
            {
                // Placed in finally so the cancel actions run after success, failure, cancellation
                // or an exception.
                await ExecuteCancelActions()
                    .ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Records the noise generator level in diagnostics and sets outputs.Stimulus to the device
        /// stimulus scaled by that level, clearing Success if the level or the scaled stimulus
        /// fails validation; exceptions are logged and rethrown rather than turned into a false
        /// Success.
        /// </summary>
        private async Task ExtractStimulusAsync(TeslaMaxStableGainResults outputs, IFBCDiagnosticData diagnostics)
        {
            try
            {
                // Recorded before validation, so the diagnostics hold the level even when it is
                // rejected.
                diagnostics.Data[FeedbackCancellationDiagnosticType.NoiseGeneratorLevel] = NoiseGeneratorLevelAccess.NoiseGeneratorLevel;

                // However, the actual stimulus level used in FBCInitialization will be multiplied by the value of this parameter.
                // refresh blocking to get noise generator level later to make sure dictionaries are in valid state. Need to make 
                // sure that the destination dictionaries have a bluetooth paring parameters removed from firmware so the actual 
                // "count" is accurately reflecting how many parameters we read from device
                var firmwareParamMetaProvider = new TeslaFirmwareProvider(
                    new BluetoothPairingMetadataProvider(
                        new VoiceNotificationMetadataProvider(
                            ParameterAccess.Configuration.FirmwareMetadataProvider)));

                // A separate parameter access built from the main one's configuration but with the
                // wrapped metadata provider; the stimulus is read through it rather than through
                // ParameterAccess.
                var paramAccesseTemp = DigitalParameterAccess.Create(
                    ParameterAccess.Configuration.Protocol,
                    firmwareParamMetaProvider,
                    ParameterAccess.Configuration.ParameterNameResolver,
                    Logger,
                    ParameterAccess.Configuration.ValueTranslatorFactory,
                    ParameterAccess.Configuration.ParameterMapFactory,
                    ParameterAccess.Configuration.ParameterNameConflictResolver,
                    useCaseName: "DPA");

                ParameterIdentifier stimulusParamId = new ParameterIdentifier("FBC_Stimulus");

                // The cache is refreshed from the device, so the read below never uses stale values.
                await paramAccesseTemp.RefreshCachedValuesAsync(new[] { stimulusParamId })
                    .ConfigureAwait(false);

                var stimulus = await paramAccesseTemp.ReadValueAsync<IEnumerable<double>>(stimulusParamId).ConfigureAwait(false);

                var noiseGeneratorLevel = NoiseGeneratorLevelAccess.NoiseGeneratorLevel;
                outputs.Success &= ValidateNoiseGeneratorLevel(noiseGeneratorLevel);

                // Converts the level in dB to a linear factor: for example, -20 gives 10^(-1) =
                // 0.1, so a raw stimulus sample of 0.5 becomes 0.05, and 0 dB leaves the samples
                // unchanged.
                double ngLevel = Math.Pow(10, noiseGeneratorLevel / 20.0);
                outputs.Stimulus = stimulus.Select(v => v * ngLevel).ToArray();
                outputs.Success &= ValidateStimulus(outputs.Stimulus);

            }
            catch (Exception ex)
            {
                Logger.Error("FBC error in TeslaFeedbackCanceller.ExtractStimulus(): {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a 17-element complex steering vector from the packed real and imaginary pairs in
        /// PostFbcParameters; the array must hold at least 32 values, otherwise the indexing throws
        /// and the exception is logged and rethrown.
        /// </summary>
        private void ReadSteeringVector(TeslaMaxStableGainResults outputs)
        {
            try
            {
                double[] steeringValues = PostFbcParameters.CalAdaptBeamRearSteeringVector;

                ComplexVector steeringVector = new ComplexVector(17);

                // Pair i sets element i from values 2i and 2i+1; for example, i = 3 uses values 6
                // and 7.
                for (int i = 0; i < 16; i++)
                {
                    steeringVector[i] = new Complex(steeringValues[i * 2], steeringValues[i * 2 + 1]);
                }

                // The first pair is unpacked differently: value 0 becomes the purely real element
                // 0 and value 1 becomes the purely real element 16, which overwrites what the loop
                // put into element 0.
                steeringVector[0] = new Complex(steeringValues[0], 0);
                steeringVector[16] = new Complex(steeringValues[1], 0);

                outputs.SteeringVector = steeringVector;
            }
            catch (Exception ex)
            {
                Logger.Error("FBC error in TeslaFeedbackCanceller.ReadSteeringVector(): {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the post-module parameters from the device, derives the gain compensation and the
        /// scaled omni responses, then the front and rear impulse responses, their ERLE values and
        /// the bulk delay; outputs.Stimulus must already be set.
        /// </summary>
        private async Task ReadCalculationResultsAsync(TeslaMaxStableGainResults outputs)
        {
            try
            {
                FireProgressChanged(new FeedbackCancellationProgressEventArgs(FBCInitProgressID.ReadingFBCInitResults));

                var timer = Stopwatch.StartNew();
                Logger.Info("Reading FBC module execution results from device.");

                var sbjParam = Serializer.ParameterAssociations(PostFbcParameters);

                // Refreshes every parameter associated with PostFbcParameters from the device, so
                // the fields read below come from current device values.
                var values = await ParameterAccess.RefreshCachedValuesAsync(sbjParam.AsList()).ConfigureAwait(false);

                Serializer.DeserializeParametersInto(values.ToDictionary(pd => pd.Key, pd => pd.Value), PostFbcParameters);

                double betaInit = PostFbcParameters.AdaptBeamBetaInit;

                double[] fracGainComp = PostFbcParameters.CalAdaptBeamFracGainComp;

                int gainCompShift = PostFbcParameters.CalAdaptBeamGainCompShift;

                double[] rearOmniResponse = PostFbcParameters.CalDirFBCInitStaticFilter;

                int rearOmniNormalization = PostFbcParameters.CalDirFBCInitStaticFilterNormalization;

                double[] frontOmniResponse = PostFbcParameters.CalFBCInitStaticFilter;

                int frontOmniNormalization = PostFbcParameters.CalFBCInitStaticFilterNormalization;

                int talnomexStimulusDurationInBlock = PostFbcParameters.TalnoMexStimulusDurationInBlock;

                outputs.BetaInit = betaInit;

                // Each fractional value gains gainCompShift steps of 20·log10(2), about 6.02 dB
                // per step; with a shift of 2, a value of 1.0 becomes about 13.04.
                outputs.GainCompVector = fracGainComp.Select(v => v + (20 * Math.Log10(2)) * gainCompShift).ToArray();

                // Removes the device normalization and rescales for the stimulus length; with a
                // normalization of 3 and a duration of 80, a sample v becomes v · 2^-3 · 64 / 2 =
                // 4v, and the front response below uses the same rule with its own normalization.
                outputs.MeasuredRearOmniResponse = rearOmniResponse.Select(v => v * Math.Pow(2, -rearOmniNormalization) * 64 / (talnomexStimulusDurationInBlock / 40.0)).ToArray();

                outputs.MeasuredFrontOmniResponse = frontOmniResponse.Select(v => v * Math.Pow(2, -frontOmniNormalization) * 64 / (talnomexStimulusDurationInBlock / 40.0)).ToArray();

                DoubleVector frontOmniImpulseResponse = default;
                DoubleVector rearOmniImpulseResponse = default;
                Talnomex.GetImpulseResponse(outputs.Stimulus, outputs.MeasuredFrontOmniResponse, outputs.MeasuredRearOmniResponse, out frontOmniImpulseResponse, out rearOmniImpulseResponse);

                var erledB = new double[2];
                var erlelogPerPowerRatio = new double[2];
                // Index 0 of both ERLE arrays holds the front result and index 1 holds the rear
                // result; ValidateImpulseResponse checks both.
                Talnomex.EvaluateImpulseResponse(outputs.Stimulus, outputs.MeasuredFrontOmniResponse, frontOmniImpulseResponse, out erledB[0], out erlelogPerPowerRatio[0]);
                Talnomex.EvaluateImpulseResponse(outputs.Stimulus, outputs.MeasuredRearOmniResponse, rearOmniImpulseResponse, out erledB[1], out erlelogPerPowerRatio[1]);
                outputs.FrontOmniImpulseResponse = frontOmniImpulseResponse;
                outputs.RearOmniImpulseResponse = rearOmniImpulseResponse;
                // The bulk delay comes only from the front impulse response but is used for both
                // paths in the sub-band and MSG steps.
                outputs.BulkDelay = Talnomex.EstimateBulkDelayCentroid(frontOmniImpulseResponse);

                outputs.Success &= ValidateBulkDelay(outputs.BulkDelay);
                outputs.Success &= ValidateImpulseResponse(outputs.FrontOmniImpulseResponse, outputs.RearOmniImpulseResponse, erledB);

                Logger.Info("Reading FBC module execution results from device completed ({0}).", timer.Elapsed);
            }
            catch (Exception ex)
            {
                Logger.Error("FBC error in TeslaFeedbackCanceller.ReadCalculationResults(): {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Derives the front and rear MVDR weights from BetaInit and the steering vector, stores
        /// them, and passes them together with both impulse responses to the sub-band filter
        /// solver; ReadSteeringVector and ReadCalculationResultsAsync must have run first.
        /// </summary>
        private void CalculateSubBandCoefficients(TeslaMaxStableGainResults outputs)
        {
            try
            {
                var timer = Stopwatch.StartNew();
                Logger.Info("Performing sub-band coefficient calculations.");

                // Computed element by element: with a BetaInit of 0.5 and a steering element of 1,
                // the front weight is 0.5 · (1 + 0.5) = 0.75 and the rear weight is -0.5 · (0.5 +
                // 1) = -0.75.
                Complex[] mvdrFront = (0.5 * (1.0 + (outputs.BetaInit * outputs.SteeringVector)));

                Complex[] mvdrRear = (-0.5 * (outputs.BetaInit + outputs.SteeringVector));

                // The last element, index 16 for the 17-element steering vector, is forced to zero
                // in both weight vectors.
                mvdrFront[mvdrFront.Length - 1] = new Complex(0.0, 0.0);

                mvdrRear[mvdrRear.Length - 1] = new Complex(0.0, 0.0);

                outputs.MvdrFront = mvdrFront;
                outputs.MvdrRear = mvdrRear;

                // The delay offset 8 and the tap count 3 used here match what
                // CalculateMaxStableGain passes to CalculateMaxStableGainInternal, so both steps
                // work with the same delay and filter length.
                Talnomex.CalculateSubbandCoefficients(outputs.FrontOmniImpulseResponse,
                    outputs.RearOmniImpulseResponse,
                    outputs.BulkDelay + 8, 3,
                    mvdrFront, mvdrRear,
                    out ComplexMatrix filterCoefficientsOmni, out ComplexMatrix filterCoefficientsDirectional);

                outputs.FilterCoefficientsOmni = filterCoefficientsOmni.Value;
                outputs.FilterCoefficientsDirectional = filterCoefficientsDirectional.Value;

                Logger.Info("Performing sub-band coefficient calculations completed ({0}).", timer.Elapsed);
            }
            catch (Exception ex)
            {
                Logger.Error("FBC error in TeslaFeedbackCanceller.CalculateSubBandCoefficients(): {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Fixes fifoOffset at 8 and nTaps at 3 for the overridable calculation, matching the
        /// values used in the sub-band step.
        /// </summary>
        private void CalculateMaxStableGain(TeslaMaxStableGainResults outputs)
        {
            try
            {
                CalculateMaxStableGainInternal(outputs, 8, 3);
              
            }
            catch (Exception ex)
            {
                Logger.Error("FBC error in TeslaFeedbackCanceller.CalculateMaxStableGain(): {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Computes the directional and omni MSG curves with FBC off and on, trims each 24-band
        /// curve by its last element and stores all eight curves; it then clears Success unless
        /// both the omni and the directional overall improvements reach 5.0.
        /// </summary>
        protected virtual void CalculateMaxStableGainInternal(TeslaMaxStableGainResults outputs, uint fifoOffset, int nTaps)
        {
            Talnomex.CalculateMaxStableGainDirectional(outputs.FrontOmniImpulseResponse, outputs.RearOmniImpulseResponse,
                                                              outputs.BulkDelay + fifoOffset, outputs.BetaInit, outputs.FilterCoefficientsDirectional,
                                                              outputs.SteeringVector, outputs.MvdrFront, outputs.MvdrRear,
                                                              outputs.GainCompVector, outputs.WolaDbScale, nTaps, out DoubleVector fbcOffIntermediate,
                                                              out DoubleVector fbcOnIntermediate, out DoubleVector FbcOffDirectionalCurve120,
                                                              out DoubleVector FbcOnDirectionalCurve120, out DoubleVector FbcOffDirectionalCurve24,
                                                              out DoubleVector FbcOnDirectionalCurve24);

            DoubleVector FbcOffOmniCurve120 = default;
            DoubleVector FbcOnOmniCurve120 = default;
            DoubleVector FbcOffOmniCurve24 = default;
            DoubleVector FbcOnOmniCurve24 = default;
            Talnomex.CalculateMaxStableGainOmni(outputs.FrontOmniImpulseResponse, outputs.BulkDelay + fifoOffset, outputs.FilterCoefficientsOmni,
                out fbcOffIntermediate, out fbcOnIntermediate, out FbcOffOmniCurve120,
                out FbcOnOmniCurve120, out FbcOffOmniCurve24, out FbcOnOmniCurve24, outputs.WolaDbScale, nTaps);

            // Only the 24-band curves lose a trailing element; the 120-band curves are stored as
            // returned.
            FbcOffDirectionalCurve24.Resize(FbcOffDirectionalCurve24.Length - 1);
            FbcOnDirectionalCurve24.Resize(FbcOnDirectionalCurve24.Length - 1);
            FbcOffOmniCurve24.Resize(FbcOffOmniCurve24.Length - 1);
            FbcOnOmniCurve24.Resize(FbcOnOmniCurve24.Length - 1);


            outputs.FbcOffDirectionalCurve24 = FbcOffDirectionalCurve24;
            outputs.FbcOnDirectionalCurve24 = FbcOnDirectionalCurve24;

            outputs.FbcOffDirectionalCurve120 = FbcOffDirectionalCurve120;
            outputs.FbcOnDirectionalCurve120 = FbcOnDirectionalCurve120;

            outputs.FbcOffOmniCurve24 = FbcOffOmniCurve24;
            outputs.FbcOnOmniCurve24 = FbcOnOmniCurve24;

            outputs.FbcOffOmniCurve120 = FbcOffOmniCurve120;
            outputs.FbcOnOmniCurve120 = FbcOnOmniCurve120;

            double msgOmniImprovement = Talnomex.CalculateOverallMsgImprovement(FbcOffOmniCurve24, FbcOnOmniCurve24);
            double msgDirImprovement = Talnomex.CalculateOverallMsgImprovement(FbcOffDirectionalCurve24, FbcOnDirectionalCurve24);

            outputs.Success &= ValidateMsgOmniImprovement(msgOmniImprovement);
            outputs.Success &= ValidateMsgDirImprovement(msgDirImprovement);
        }

        /// <summary>
        /// Copies the 3x16 omni and directional coefficients into the interleaved static filter
        /// arrays, or takes values from a freshly built matrix when the run failed; it then sets
        /// the MSG and status parameters from Success.
        /// </summary>
        private void PopulateParameterValues(TeslaMaxStableGainResults outputs)
        {
            var tempFilter = new ComplexMatrix(3, 16);
            for (int j = 0; j < 16; j++)
            {
                for (int i = 0; i < 3; i++)
                {
                    // The layout is band-major with the real part first: band j = 2 and tap i = 1
                    // give (2·3+1)·2 = 14, so the real part goes to index 14 and the imaginary
                    // part to index 15.
                    int index = (j * 3 + i) * 2;
                    PostFbcParameters.CalFBCStaticFilter[index] = (outputs.Success ? outputs.FilterCoefficientsOmni[i][j].Real : tempFilter[i, j].Real);
                    PostFbcParameters.CalFBCStaticFilter[index + 1] = (outputs.Success ? outputs.FilterCoefficientsOmni[i][j].Imaginary : tempFilter[i, j].Imaginary);
                    PostFbcParameters.CalDirFBCStaticFilter[index] = (outputs.Success ? outputs.FilterCoefficientsDirectional[i][j].Real : tempFilter[i, j].Real);
                    PostFbcParameters.CalDirFBCStaticFilter[index + 1] = (outputs.Success ? outputs.FilterCoefficientsDirectional[i][j].Imaginary : tempFilter[i, j].Imaginary);
                }
            }
            PopulateMsgParameters(outputs);

            // On failure the previous filter delay is kept, unlike the other parameters here,
            // which are overwritten either way.
            if (outputs.Success)
            {
                PostFbcParameters.CalFBCFilterDelay = (int)outputs.BulkDelay;
            }

            // FBCInitAttempted is set to true on every call; the three completion flags follow
            // Success, and auto delay is enabled only on failure.
            PostFbcParameters.FBCInFieldBulkDelayComplete = outputs.Success;
            PostFbcParameters.FBCInitAttempted = true;
            PostFbcParameters.FBCInitializationComplete = outputs.Success;
            PostFbcParameters.SecondAttempt = outputs.Success;
            PostFbcParameters.FeedbackCancellerAutoDelayEnable = !outputs.Success;
        }

        /// <summary>
        /// Overridable; a failed run writes zero-filled 24-element arrays in place of the curves.
        /// </summary>
        protected virtual void PopulateMsgParameters(TeslaMaxStableGainResults outputs)
        {
            PostFbcParameters.FBCMSGDirOff = outputs.Success ? outputs.FbcOffDirectionalCurve24 : new double[24];
            PostFbcParameters.FBCMSGDirOn = outputs.Success ? outputs.FbcOnDirectionalCurve24 : new double[24];
            PostFbcParameters.FBCMSGOmniOff = outputs.Success ? outputs.FbcOffOmniCurve24 : new double[24];
            PostFbcParameters.FBCMSGOmniOn = outputs.Success ? outputs.FbcOnOmniCurve24 : new double[24];
        }

        /// <summary>
        /// Fits the production gain adjust and the shaping to the number of channels and resizes
        /// both gain tables to that count. It then runs the digital gain calculation once per table
        /// with the same volume position, running synchronously and returning a completed task.
        /// </summary>
        protected override Task CalculateDigitalGainAsync(IFBCDiagnosticData diagnostics)
        {
            int numberOfChannels = PostFbcParameters.NumberOfMECOChannels;
            DoubleVector productionGainAdjust = PostFbcParameters.ProductionGainAdjust;
            Talnomex.AdjustChannelLength(numberOfChannels, ref productionGainAdjust);
            DoubleVector fOGShaping = PostFbcParameters.FOGShaping;
            Talnomex.AdjustChannelLength(numberOfChannels, ref fOGShaping);
            int volumeControlPosition = PostFbcParameters.VolumeControlPosition;
            DoubleVector gtk1 = PostFbcParameters.GTK1;
            gtk1.Resize(numberOfChannels);
            DoubleVector aecMusicGtk1 = PostFbcParameters.AECMusicGTK1;
            aecMusicGtk1.Resize(numberOfChannels);
            Talnomex.CalculateDigitalGain(volumeControlPosition, gtk1, productionGainAdjust, fOGShaping, out var digitalGain, out var postMpo);
            Talnomex.CalculateDigitalGain(volumeControlPosition, aecMusicGtk1, productionGainAdjust, fOGShaping, out var digitalGain2, out var postMpo2);

            return Task.CompletedTask;
        }


        #endregion

        #region Private methods

        /// <summary>
        /// Executes the additional module steps needed for the FBC module. 
        /// Will upload the module, calculate the stimulus and HAR level variables, then execute
        /// the module
        /// </summary>
        private async Task UploadAndExecuteFbcModuleAsync(TeslaMaxStableGainResults outputs, IFBCDiagnosticData diagnostics)
        {
            try
            {
                Logger.Info("Uploading module");

                var timer = Stopwatch.StartNew();

                // The upload comes first; the stimulus and the steering vector are read after it
                // and before the module runs.
                await UploadModuleAsync().ConfigureAwait(false);

                Logger.Info("Upload Module completed ({0})", timer.Elapsed);

                Logger.Info("Extracting FBC stimulus");

                timer.Restart();
                await ExtractStimulusAsync(outputs, diagnostics).ConfigureAwait(false);

                Logger.Info("Extracting FBC stimulus completed ({0})", timer.Elapsed);

                Logger.Info("Reading steering vector");

                timer.Restart();
                ReadSteeringVector(outputs);

                Logger.Info("Reading steering vector completed ({0})", timer.Elapsed);

                Logger.Info("Executing module");

                timer.Restart();

                // Progress is reported before execution, so listeners see the initialization stage
                // while ExecuteModuleAsync runs.
                FireProgressChanged(new FeedbackCancellationProgressEventArgs(FBCInitProgressID.PerformingFBCInitialization));

                await ExecuteModuleAsync()
                    .ConfigureAwait(false);

                Logger.Info("Module execution completed ({0})", timer.Elapsed);
            }
            catch (Exception ex)
            {
                Logger.Error("FBC error in TeslaFeedbackCanceller.UploadAndExecuteFbcModule(): {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// The order is fixed: first the results and impulse responses, then the sub-band
        /// coefficients that need them, then the MSG step that needs the directional coefficients;
        /// the diagnostics are filled from outputs last.
        /// </summary>
        private async Task ReadFbcResultsAndCreateFilterAsync(TeslaMaxStableGainResults outputs, IFBCDiagnosticData diagnostics)
        {
            await ReadCalculationResultsAsync(outputs).ConfigureAwait(false);

            FireProgressChanged(new FeedbackCancellationProgressEventArgs(FBCInitProgressID.GeneratingFBCInitFilter));

            //perform FBC sub-band coefficient calculations in C#
            CalculateSubBandCoefficients(outputs);

            //calculate Max Stable Gain (MSG) analysis in C#
            CalculateMaxStableGain(outputs);

            // Skipped when diagnostics is null.
            diagnostics?.PopulateWith(outputs);
        }

        private bool ValidateNoiseGeneratorLevel(double noiseGeneratorLevel)
        {
            // The 0.001 margin accepts values down to -20.001, so -20.0005 passes and -20.002
            // fails.
            bool success = noiseGeneratorLevel + 0.001 >= -20.0;
            if (!success)
            {
                Logger.Warn("Noise Generator Level is not valid. Value = {0}", noiseGeneratorLevel);
            }
            return success;
        }

        private bool ValidateStimulus(double[] stimulus)
        {
            // The stimulus is valid only when every scaled sample lies strictly inside (-1, 1); an
            // empty stimulus passes.
            bool success = !stimulus.Any(s => Math.Abs(s) >= 1);
            if (!success)
            {
                Logger.Warn("Stimulus values are not valid. Values:\r\n[{0}]", String.Join("\r\n", stimulus.Select(x => x.ToString(CultureInfo.InvariantCulture))));
            }
            return success;
        }

        private bool ValidateBulkDelay(uint bulkDelay)
        {
            uint directionalMicrophoneOffset = 8u;
            uint fifoOffset = 8u;
            // The two fixed offsets add 16, so the 23 to 53 range means the bulk delay must be
            // between 7 and 37: a delay of 5 gives 21 and fails, while 20 gives 36 and passes.
            ulong totalDelay = bulkDelay + directionalMicrophoneOffset + fifoOffset;
            ulong minimumDelay = 23;
            bool success = totalDelay >= minimumDelay && totalDelay <= minimumDelay + 30;
            if (!success)
            {
                Logger.Warn("BulkDelay value is not valid. BulkDelay = {0}", bulkDelay);
            }
            return success;
        }

        private bool ValidateImpulseResponse(double[] frontOmniImpulseResponse, double[] rearOmniImpulseResponse, double[] erledB)
        {
            // Every tap of both responses must have a magnitude below 2, and both ERLE values,
            // front and rear, must be at least 5.
            bool success = frontOmniImpulseResponse.All(taps => Math.Abs(taps) < 2) &&
                rearOmniImpulseResponse.All(taps => Math.Abs(taps) < 2) &&
                erledB.All(e => e >= 5);
            if (!success)
            {
                Logger.Warn("Impulse response values are invalid.\r\nFrontOmniImpulseResponse:\r\n[{0}]\r\nRearOmniImpulseResponse:\r\n[{1}]erledB:\r\n[{2}]",
                    String.Join("\r\n", frontOmniImpulseResponse.Select(x => x.ToString(CultureInfo.InvariantCulture))),
                    String.Join("\r\n", rearOmniImpulseResponse.Select(x => x.ToString(CultureInfo.InvariantCulture))),
                    String.Join("\r\n", erledB.Select(x => x.ToString(CultureInfo.InvariantCulture))));
            }
            return success;
        }

        private bool ValidateMsgOmniImprovement(double msgOmniImprovement)
        {
            // Both improvement checks use the same 5.0 threshold, and a value of exactly 5.0
            // passes.
            bool success = msgOmniImprovement >= 5.0;
            if (!success)
            {
                Logger.Warn("Validation failed for MsgOmniImprovement. Value = {0}", msgOmniImprovement);
            }
            return success;
        }
        private bool ValidateMsgDirImprovement(double msgDirImprovement)
        {
            bool success = msgDirImprovement >= 5.0;
            if (!success)
            {
                Logger.Warn("Validation failed for MsgDirImprovement. Value = {0}", msgDirImprovement);
            }
            return success;
        }
        #endregion
    }
}
