/*
 * Builds a feedback canceller for the GaltetoZ family. It hands the shared base class a Galteto
 * max stable gain proxy, a Galteto noise generator level access object and the session type. It
 * then connects three shared strategies (retry, reading calculation results and processing
 * results) to this instance through adapters built from delegates. Most of these delegates read
 * properties such as PostFbcParameters, Serializer and ParameterAccess when they are invoked, not
 * when they are built. WriteValuesAsync serializes the post-FBC parameters, reads the two stored
 * initial static filters, overlays the computed filters on them, then writes and commits
 * everything together.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Proxies;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    /// <summary>
    /// Feedback canceller for the GaltetoZ family, using the Galteto max stable gain proxy and noise
    /// generator level access, and writing the static filters back by read-modify-write.
    /// </summary>
    public class GaltetoZFeedbackCanceller : CommonFeedbackCanceller<FeedbackCancellationParametersGaltetoZ, Interfaces.IFBCInitAndMSGCalculation>
    {
        /// <summary>
        /// The noise generation increment, 5 by default, goes only to the noise generator level
        /// access object, while the 3000u argument is passed to the base unchanged.
        /// </summary>
        public GaltetoZFeedbackCanceller(ICategorizedLogger logger, FeedbackCancellationModuleProcessor moduleProcessor, 
            FittingSessionType fittingSessionType, double noiseGenerationIncrement = 5)
            : base(logger, moduleProcessor, new GaltetoMaxStableGainCalculationsProxy(), 
                  new Parameters.GaltetoNoiseGeneratorLevelAccess(noiseGenerationIncrement), fittingSessionType, 3000u)
        {
            //Derived classes need to fill this in to set up the adapters below with the correct delegates
            Retry = new CommonRetry<FeedbackCancellationParametersGaltetoZ>();
            // Each strategy is paired with an adapter: the strategy holds the shared logic and the
            // adapter supplies this class's members. ParameterAccess, Serializer and SecondAttempt
            // are wrapped in lambdas, so the retry sees their values when it runs and can also set
            // SecondAttempt. InitialParameters and NoiseGeneratorLevelAccess are evaluated once,
            // as this constructor runs.
            RetryAdapter = new RetryAdapter<FeedbackCancellationParametersGaltetoZ>(async (isInitialEntryToExecute, cancellationToken) =>
                                await ExecuteInternalAsync(isInitialEntryToExecute, cancellationToken).ConfigureAwait(false),
                                () => ParameterAccess,
                                () => Serializer,
                                InitialParameters,
                                () => SecondAttempt,
                                (x) => SecondAttempt = x,
                                NoiseGeneratorLevelAccess);

            ReadCalculationResult = new CommonReadCalculationResult();
            // Slots with no matching GaltetoZ field get a constant zero or null. The partner of
            // the microphone linearity is a new all-zero array built on each call with the length
            // of CalMicrophoneLinearity, so the two arrays always match in length.
            ReadCalculationResultAdapter = new ReadCalculationResultAdapter
                                            (
                                                calFBCStaticFilterNormalization: () => PostFbcParameters.CalFBCStaticFilterNormalization,
                                                calFBCStaticFilter: () => PostFbcParameters.CalFBCStaticFilter,
                                                calDirFBCStaticFilterNormalization: () => PostFbcParameters.CalDirFBCStaticFilterNormalization,
                                                calDirFBCStaticFilter: () => PostFbcParameters.CalDirFBCStaticFilter,
                                                calDir2FBCStaticFilterNormalization: () => 0,
                                                null,
                                                null,
                                                null,
                                                () => 0d,
                                                null,
                                                () => new double[PostFbcParameters.CalMicrophoneLinearity.Length],
                                                () => PostFbcParameters.CalMicrophoneLinearity,
                                                () => NoiseGeneratorLevelAccess.NoiseGeneratorLevel,
                                                () => PostFbcParameters.FBCTwoTapFilterEnable
                                            );

            ProcessFeedbackCancellationResults = new CommonProcessFeedbackCancellationResults<FeedbackCancellationParametersGaltetoZ>();
            // Getter and setter pairs over PostFbcParameters fields let the shared processing
            // write its outcome straight into the post-FBC parameter object: the initialization
            // flags, the filter delay, the auto delay enable, both static filters and the four MSG
            // values. Curve, filter and bulk delay generation is delegated to the calculations
            // proxy with the adapter's inputs. PostFbcParameters itself is evaluated here, once,
            // while the lambdas look it up on each call.
            ProcessFeedbackCancellationResultsAdapter = new ProcessFeedbackCancellationResultsAdapter<FeedbackCancellationParametersGaltetoZ>
                                                        (
                                                            () => Serializer,
                                                            () => ParameterAccess,
                                                            () => LegacyRefreshMemoryCommand,
                                                            adapter => Calculations.GenerateCurvesFiltersAndBulkDelay(adapter.Inputs),
                                                            null,
                                                            PostFbcParameters,
                                                            () => PostFbcParameters.FBCInitializationComplete,
                                                            x => PostFbcParameters.FBCInitializationComplete = x,
                                                            () => PostFbcParameters.CalFBCFilterDelay,
                                                            x => PostFbcParameters.CalFBCFilterDelay = x,
                                                            () => PostFbcParameters.FeedbackCancellerAutoDelayEnable,
                                                            x => PostFbcParameters.FeedbackCancellerAutoDelayEnable = x,
                                                            () => PostFbcParameters.FBCInitAttempted,
                                                            x => PostFbcParameters.FBCInitAttempted = x,
                                                            () => 0,
                                                            () => PostFbcParameters.CalFBCStaticFilter,
                                                            x => PostFbcParameters.CalFBCStaticFilter = x,
                                                            () => PostFbcParameters.CalDirFBCStaticFilter,
                                                            x => PostFbcParameters.CalDirFBCStaticFilter = x,
                                                            () => PostFbcParameters.FBCMSGOmniOff,
                                                            x => PostFbcParameters.FBCMSGOmniOff = x,
                                                            () => PostFbcParameters.FBCMSGOmniOn,
                                                            x => PostFbcParameters.FBCMSGOmniOn = x,
                                                            () => PostFbcParameters.FBCMSGDirOff,
                                                            x => PostFbcParameters.FBCMSGDirOff = x,
                                                            () => PostFbcParameters.FBCMSGDirOn,
                                                            x => PostFbcParameters.FBCMSGDirOn = x
                                                        );
        }

        /// <summary>
        /// Write values to firmware, including a read-modify-write of the omni and directional static filters.
        /// </summary>
        /// <returns></returns>
        protected override async Task WriteValuesAsync()
        {
            //Need to read/modify/write under current design.

            var values = new DigitalInstrumentValues(Serializer.GetParameterValues(PostFbcParameters));

            // The firmware identifiers name the init static filters, but the values placed into
            // them come from CalFBCStaticFilter and CalDirFBCStaticFilter.
            var omni = new ParameterIdentifier("CalFBCInitStaticFilter");
            var dir = new ParameterIdentifier("CalDirFBCInitStaticFilter");

            // Both filters are read in one call, so their current contents can serve as the base
            // of the write.
            var readInstrumentValues = await ParameterAccess.ReadValuesAsync(new List<ParameterIdentifier> { omni, dir }, true, true).ConfigureAwait(false);

            // The read value must be a List<double> at least as long as CalFBCStaticFilter.
            // Otherwise the as cast yields null and indexing throws NullReferenceException, or a
            // shorter list throws ArgumentOutOfRangeException.
            var readOmni = readInstrumentValues[omni] as List<double>;
            // Only the leading entries are replaced. For a 32-entry firmware list and a 20-entry
            // filter, indices 0 to 19 take the computed values and 20 to 31 keep what was read.
            for (int i = 0; i < PostFbcParameters.CalFBCStaticFilter.Length; ++i)
            {
                readOmni[i] = PostFbcParameters.CalFBCStaticFilter[i];
            }

            // The merged list replaces or adds the omni entry in the serialized set that will be
            // written.
            values[omni] = readOmni;

            // The same rule as for the omni filter holds: the value must be a List<double> no
            // shorter than CalDirFBCStaticFilter.
            var readDir = readInstrumentValues[dir] as List<double>;
            for (int i = 0; i < PostFbcParameters.CalDirFBCStaticFilter.Length; ++i)
            {
                readDir[i] = PostFbcParameters.CalDirFBCStaticFilter[i];
            }

            values[dir] = readDir;

            // The serialized post-FBC values and both merged filters go out in one write.
            // CommitWritesAsync must follow it, and the method completes only once the commit has
            // been awaited.
            ParameterAccess.WriteValues(values, MirroredParameterOption.InAllRanges, true);
            await ParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
        }
    }
}
