using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.FeedbackCancellation;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SpeechLanguageLoading;
using PRINOZO.FCP.FirmwareServices;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Directionality;
using DirectionalityMode = PRINOZO.VirtualFitting.Features.Directionality.DirectionalityMode;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.BestFit;
using PRINOZO.VirtualFitting.Services.FullOnGain;
using PRINOZO.VirtualFitting.Services.FullOnGain.Implementation;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace PRINOZO.Fitting.Services.AnsiTest.Implementation
{
    /// <summary>
    /// Service for putting the aid into test mode, used for ANSI test mode.
    /// </summary>
    public partial class AnsiTestService : IAnsiTestService, IFittingService, IMatrixChangeListener
    {
        /// <summary>Fitting configuration feature.</summary>
        [NeedsDependency(Required = false)]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>Preset linking suppression feature.</summary>
        [NeedsDependency]
        private readonly IPresetLinkingSuppression _presetLinkingSuppression;

        /// <summary>
        /// Configuration of the aid in Test
        /// </summary>
        [NeedsDependency]
        private IHearingAidConfiguration _hearingAidConfiguration;

        /// <summary>Gain Acclimation feature.</summary>
        [NeedsDependency]
        private readonly IGainAcclimationFeature _gainAcclimationFeature;

        /// <summary>
        /// The environments
        /// </summary>
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        /// <summary>The orchestrator for serialization and deserialization of the virtual hearing aid when entering and exiting test mode.</summary>
        [NeedsDependency]
        private readonly ISerializationOrchestrator _serializationOrchestrator;

        /// <summary>
        /// The electro acoustic model.
        /// </summary>
        [NeedsDependency]
        private readonly IElectroAcousticModel _electroAcousticModel;

        /// <summary>
        /// The advanced environment classification feature.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IAdvancedEnvironmentClassificationFeature _advancedEnvironmentClassificationFeature;

        /// <summary>
        /// The meco feature.
        /// </summary>
        [NeedsDependency]
        private readonly IMecoFeature _mecoFeature;

        /// <summary>
        /// The OCL provider.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IOclProvider _oclProvider;

        /// <summary>
        /// Frequency translation settings.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationFeature _frequencyTranslationFeature;

        /// <summary>
        /// Volume control feature.
        /// </summary>
        [NeedsDependency]
        private readonly IVolumeControlFeature _volumeControlFeature;

        /// <summary>
        /// Reference test volume control feature.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IReferenceTestVolumeControlFeature _referenceTestVolumeControlFeature;

        /// <summary>
        /// The directionality feature.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDirectionalityFeature? _directionalityFeature;

        /// <summary>
        /// The user controls feature.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IUserControlsFeature _userControlsFeature;

        /// <summary>Audio input feature.</summary>
        [NeedsDependency]
        private readonly IAudioInputFeature _audioInputFeature;

        /// <summary>
        /// The digital parameter access instance.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDigitalParameterAccess? _digitalParameterAccess;

        /// <summary>The modeling response service.</summary>
        [NeedsDependency]
        private readonly IModelingResponseService _modelingResponseService;

        /// <summary>The best-fit service.</summary>
        [NeedsDependency]
        private readonly IBestFitService _bestFitService;

        /// <summary>
        /// The virtual hearing aid's fitting controller.
        /// </summary>
        [NeedsDependency]
        private readonly IHearingAidController _hearingAidController;

        /// <summary>
        /// The feedback cancellation feature
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFeedbackCancellationFeature _feedbackCancellationFeature;

        /// <summary>
        /// The read only meco puse parameters sensed by instrument simulator.
        /// </summary>
        [NeedsDependency]
        private readonly IReadOnlyList<IModelInputMecoPreset> _readOnlyMecoMaximumParameterValueAccesses;

        /// <summary>
        /// The preset configuration
        /// </summary>
        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration;

        /// <summary>
        /// The virtual hearing aid.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        /// <summary>
        /// The virtual hearing aid creation data.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly VirtualHearingAidCreationData? _virtualHearingAidCreationData;

        /// <summary>The name of the Automatic Telephone Response Memory Index parameter.</summary>
        private readonly ParameterIdentifier _automaticTelephoneResponseMemoryIndexParameter;

        /// <summary>
        /// The zero-indexed preset index used for ANSI test mode
        /// </summary>
        private const int AnsiTestPresetIndex = 0;

        /// <summary>
        /// Whether to force using the volume for full gain specified in the Full-On-Gain parameter file.
        /// </summary>
        private readonly bool _forceFullOnGainDefaultVolume;

        /// <summary>
        /// Gets the reference test mode gain level.
        /// </summary>
        public double ReferenceTestModeGainLevel { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnsiTestService"/> class.
        /// </summary>
        /// <param name="vha">The virtual hearing aid associated with this object</param>
        /// <param name="automaticTelephoneResponseMemoryIndexParameter">the parameter for AUTOMATICTELEPHONERESPONSEMEMORYINDEX</param>
        /// <param name="widebandOCLPlusEnableParameter">The Wideband OclPlus Enable parameter.</param>
        /// <param name="forceFullOnGainDefaultVolume">whether to force using the volume for full gain specified in the Full-On-Gain parameter file.</param>
        public AnsiTestService(
            IVirtualHearingAid vha,
            ParameterIdentifier automaticTelephoneResponseMemoryIndexParameter,
            ParameterIdentifier? widebandOCLPlusEnableParameter,
            bool forceFullOnGainDefaultVolume)
        {
            // The virtual aid is the only constructor argument checked for null; the parameter
            // identifiers and flag are stored as given, and the wideband OCL plus parameter is
            // accepted but never stored.
            _virtualHearingAid = vha.ThrowIfNull(nameof(vha));
            _automaticTelephoneResponseMemoryIndexParameter = automaticTelephoneResponseMemoryIndexParameter;
            _forceFullOnGainDefaultVolume = forceFullOnGainDefaultVolume;
            // Zero means no reference test gain has been computed yet; it is only set to a real
            // value while entering reference test gain mode, and is reset to zero on the virtual
            // exit path.
            ReferenceTestModeGainLevel = 0;
        }

        /// <summary>
        /// Returns the virtual virtual hearing aid state without considering any live hearing aid parameters.
        /// </summary>
        /// <returns>The serialized virtual aid in its virtual state.</returns>
        public VirtualFittingAidState GetVirtualPreTestModeSerialization()
        {
            // This serializes only the modeled state of the virtual aid and reads nothing from a
            // live aid, so it works offline and costs no device traffic.
            return new VirtualFittingAidState(_serializationOrchestrator.Serialize());
        }

        /// <summary>
        /// Asynchronously returns the state of the live hearing aid without considering the virtual state of the virtual hearing aid.
        /// </summary>
        /// <returns>A task whose result is the serialized form of the live hearing aid.</returns>
        /// <exception cref="InvalidOperationException">Thrown if HIFW is not live.</exception>
        public async Task<LiveFittingAidState> GetLivePreTestModeSerializationAsync()
        {
            // This method only works when there is an actual session loaded.
            if (!_hearingAidController.IsLiveFitting)
            {
                // A live state must hold values read from the device, so a virtual fitting has
                // nothing to read and is rejected here rather than returning an empty state.
                throw new InvalidOperationException("A live fitting aid state cannot be obtained from a virtual fitting.");
            }

            // Reading the shipping values this way instead of using VHA.GetShippingParameters in order to conserve Hearing Aid Connector requests to the live aid.
            IParameterSetProvider parameterSetProvider = _virtualHearingAid.VirtualHearingAidCreationData.RepositoryContainer.GetRepository<IParameterSetProvider>();
            // Only the parameter identifiers (keys) of the shipping and fitting test sets are used
            // below; their values just define which parameters get backed up.
            var shippingValues = parameterSetProvider.GetShippingParameterValues(_virtualHearingAid.HearingAidConfiguration, _virtualHearingAid.FirmwareConfigurationVersion, AnsiTestService.AnsiTestPresetIndex).AnchoredInstrumentValues;
            var allFittingTestParameterValues = parameterSetProvider.GetAllWriteableFittingTestParameterValues(_virtualHearingAid.HearingAidConfiguration, _virtualHearingAid.FirmwareConfigurationVersion, AnsiTestService.AnsiTestPresetIndex).AnchoredInstrumentValues;

            // It is enough to back up only ShippingParameters and AllFittingTestParametersToBeBackedUp in Anlego or Hydrant platforms.
            // This will prevent unnecessary network calls.
            HashSet<ParameterIdentifier> paramIdHashSetToBackUp =
                shippingValues.Keys
                    .Union(allFittingTestParameterValues.Keys)
                    .Union(_serializationOrchestrator.RegisteredParameters)
                    .ToHashSet();

            // This stays null when there is no digital parameter access, so the returned state
            // then carries only the OCL threshold maxima.
            DigitalInstrumentValues? divBeforeTestMode = null;

            if (_digitalParameterAccess != null)
            {
                // Pending feature changes are committed first so that the read below returns the
                // values the user actually sees, not stale device values.
                await _hearingAidController.CommitFeatureChangesAsync(refreshContexts: false, refreshDynamicContexts: false).ConfigureAwait(false);
                // Only the union of shipping, fitting test and orchestrator-registered identifiers
                // is read, to keep the number of device requests down.
                divBeforeTestMode = await _digitalParameterAccess.ReadValuesAsync(paramIdHashSetToBackUp, true).ConfigureAwait(false);
            }

            // ToDictionary throws on a duplicate preset index, so each MECO preset index must
            // appear only once in the sensed list.
            IReadOnlyDictionary<int, IReadOnlyList<double>> oclThresholdMaximumDigitalValues = _readOnlyMecoMaximumParameterValueAccesses
                .ToDictionary(
                    keySelector: meco => meco.PresetIndex,
                    elementSelector: p => p.OclThresholdMaximumDigitalValues);

            // This state is later checked by CanUseParameterBasedExit and replayed by
            // ExitTestModeViaParameterResetAsync.
            return new LiveFittingAidState(divBeforeTestMode, oclThresholdMaximumDigitalValues);
        }

        /// <summary>
        /// Gets the pre test mode serialization.
        /// </summary>
        /// <returns>The serialized modeled parameters.</returns>
        public async Task<ReadOnlyModeledInstrumentValues> GetPreTestModeSerializationAsync()
        {
            // A snapshot taken while already in test mode would capture maximized gain as the
            // state to restore, so it is refused.
            if (FittingConfigIsInAnyTestMode())
            {
                // This covers both ANSI test mode and user gain test mode.
                throw new InvalidOperationException("Pre-test mode serialization could not be obtained because the aid is already in test mode.");
            }

            // Serialization happens before any live read, so the FBC value below only fills a gap
            // and never replaces a modeled value.
            ReadOnlyModeledInstrumentValues modeledParameters = _serializationOrchestrator.Serialize();

            // If FBC Auto Bulk Delay is live, then get that parameter separately.  It is so obscure and important that we need to make sure we have an accurate, live value to restore later.
            ParameterIdentifier fbcAutoBulkDelayEnableIdentifier = FeedbackCancellationInitializationService.FbcAutoBulkDelayEnableParameterIdentifier;
            // The null-forgiving access assumes a live fitting always has digital parameter
            // access; the value is read only if the aid has the parameter and the model lacks it.
            if (_hearingAidController.IsLiveFitting && _digitalParameterAccess!.Contains(fbcAutoBulkDelayEnableIdentifier) && !modeledParameters.Contains(fbcAutoBulkDelayEnableIdentifier))
            {
                // The second argument asks for a fresh read, so the value restored later matches
                // the device rather than a cached copy.
                bool fbcAutoBulkDelayEnable = await _digitalParameterAccess!.ReadValueAsync<bool>(fbcAutoBulkDelayEnableIdentifier, true).ConfigureAwait(false);
                modeledParameters[fbcAutoBulkDelayEnableIdentifier] = fbcAutoBulkDelayEnable;
            }

            return modeledParameters;
        }

        /// <summary>
        /// Enters the test mode.
        /// </summary>
        /// <param name="testMode">the arguments associated with the test mode.</param>
        /// <param name="fullOnGainParameterService">The test mode setup service. Can be specified for test purposes only.</param>
        /// <returns>return the time the save will take</returns>
        public async Task<double> EnterTestModeAsync(TestMode testMode, IFullOnGainParameterService? fullOnGainParameterService = null)
        {
            // Entering twice is a no-op that returns the gain level already computed, so test
            // setup is never layered on itself.
            if (_fittingConfigurationFeature.IsInTestMode())
            {
                // In user gain test mode IsInTestMode may not be set, so that mode is not caught
                // by this early return.
                return ReferenceTestModeGainLevel;
            }

            // The transactions nest in this order and close in reverse, so preset linking,
            // serialization and model change events are all held until the chosen mode's setup is
            // finished.
            using (_presetLinkingSuppression.BeginPresetLinkingSuppressionTransaction(false, true))
            {
                using (_serializationOrchestrator.BeginSerializationTransaction())
                {
                    // Suppressing model change events avoids recomputing the modeled response on
                    // each of the many adjustment changes made during setup.
                    using (_modelingResponseService.ModelChangedEventSuppressor.BeginTransaction())
                    {
                        // Each mode sets its own flag on the fitting configuration feature, and
                        // that flag is what later exit checks test.
                        switch (testMode)
                        {
                            case TestMode.FullOnGain:
                                await EnterFullOnGainAsync(fullOnGainParameterService).ConfigureAwait(false);
                                break;

                            case TestMode.ReferenceTestGain:
                                await EnterReferenceTestGainAsync(fullOnGainParameterService).ConfigureAwait(false);
                                break;

                            case TestMode.UserGain:
                                await EnterUserGainTestModeAsync().ConfigureAwait(false);
                                break;

                            default:
                                // An undefined enum value is rejected before any setting is
                                // changed, though the transactions opened above are still
                                // disposed.
                                throw new ArgumentOutOfRangeException(nameof(testMode), testMode.ToString(), "Test mode " + testMode + " is not valid.");
                        }
                    }
                }
            }

            // This commit runs after all transactions close, so the suppressed changes reach the
            // live aid in one pass.
            await CommitFeatureChangesIfLiveFittingAsync(true).ConfigureAwait(false);

            // Only reference test gain mode sets a non-zero level; full on gain and user gain
            // return whatever was stored before.
            return ReferenceTestModeGainLevel;
        }

        /// <inheritdoc/>
        public async Task ExitTestModeAsync(LiveFittingAidState liveFittingAidState)
        {
            // A state that is invalid or was captured while in test mode would restore test
            // settings, so the exit throws instead of writing it.
            if (!CanUseParameterBasedExit(liveFittingAidState))
            {
                throw new InvalidOperationException("The parameter set provided to ExitTestModeAsync does not qualify for Parameter-Based Exit.");
            }

            // The whole parameter reset runs inside one serialization transaction so the virtual
            // aid sees the restored values as one change.
            using (_serializationOrchestrator.BeginSerializationTransaction())
            {
                await ExitTestModeViaParameterResetAsync(liveFittingAidState).ConfigureAwait(false);
                Logger.Common().Info("AnsiTestMode", "Exited test mode using streamlined exit.");
            }

            // A final commit pushes the flags cleared during the reset to the live aid.
            await CommitFeatureChangesIfLiveFittingAsync(true).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public Task ExitTestModeAsync(VirtualFittingAidState virtualFittingAidState)
        {
            // A virtual state holds no device values, so it cannot restore a live aid.
            if (_hearingAidController.IsLiveFitting)
            {
                // Callers with a live fitting must use the LiveFittingAidState overload instead.
                throw new InvalidOperationException("A live fitting needs a live aid state for adequate restoration.");
            }

            // A null state makes the restore fall back on shipping settings for everything.
            return InternalExitTestModeAsync(virtualFittingAidState, virtualFittingAidState == null);
        }

        /// <summary>
        /// Exits test mode by restoring the given virtual aid state, optionally supplemented with shipping settings.
        /// </summary>
        /// <param name="virtualFittingAidState">The virtual aid state to restore.</param>
        /// <param name="supplementWithShipSettings">Whether to supplement the state with shipping settings.</param>
        private async Task InternalExitTestModeAsync(
            VirtualFittingAidState? virtualFittingAidState,
            bool supplementWithShipSettings)
        {
            // This path is logged every time, even when it is called on purpose from
            // ExitTestModeDuringReadAsync.
            Logger.Common().Info("AnsiTestMode", "Could not use streamlined exit, restoring from vha and factory settings.");

            // The OCL maxima reset and the deserialize happen first, so the virtual aid holds the
            // restored values before any live write below.
            ExitVirtualTestModeWithSupplementalParameters(
                virtualFittingAidState,
                _hearingAidController,
                _virtualHearingAid,
                _serializationOrchestrator,
                _electroAcousticModel,
                _mecoFeature.FeaturePresets,
                AnsiTestService.AnsiTestPresetIndex,
                _virtualHearingAidCreationData?.RepositoryContainer?.GetRepository<IMatrixDefiningParameterValuesProvider>(),
                supplementWithShipSettings: supplementWithShipSettings);

            // Set the switches and parameters to the same state as they were before test mode was entered.
            if (_hearingAidController.IsLiveFitting)
            {
                // Read-only parameters are filtered out because writing them would fail on the
                // device.
                DigitalInstrumentValues digitalInstrumentValuesToRestoreToLive = new DigitalInstrumentValues();
                // The null-forgiving access relies on a non-null state;
                // ExitTestModeDuringReadAsync always passes a new one, but the public overload
                // passes null through when the fitting is virtual, and this block runs only for a
                // live fitting.
                foreach (KeyValuePair<ParameterIdentifier, object> kvp in virtualFittingAidState!.ToDigitalValues())
                {
                    if (!_digitalParameterAccess!.IsReadOnly(kvp.Key))
                    {
                        digitalInstrumentValuesToRestoreToLive.Add(kvp);
                    }
                }
                // MatchValueInverse is passed on every write in this class, so mirrored parameters
                // are kept consistent with the written value.
                _digitalParameterAccess!.WriteValues(digitalInstrumentValuesToRestoreToLive, MirroredParameterOption.MatchValueInverse, true);

                // Telephone requires special handling.  Special case - but don't undo from the source aid.
                foreach (IEnvironmentsFeaturePreset preset in _environmentsFeature.FeaturePresets)
                {
                    // Only automatic telecoil or telephone presets get the response memory index
                    // pointed back at themselves, undoing the index set to the ANSI preset while
                    // in test mode.
                    if (preset.Environment.Position == EnvironmentName.AutomaticTelecoil ||
                        preset.Environment.Position == EnvironmentName.AutomaticTelephone)
                    {
                        // When more than one preset qualifies, each call overwrites the same index
                        // parameter, so the last matching preset wins.
                        await TurnTelephoneSwitchParametersOnOrOffAsync(true, preset.PresetIndex).ConfigureAwait(false);
                    }
                }

                // This commit flushes the restored switches before the flags below are cleared.
                await _hearingAidController.CommitFeatureChangesAsync(refreshContexts: false, refreshDynamicContexts: false).ConfigureAwait(false);
            }

            // Output-referred OCL is turned back on unconditionally, whatever its state before
            // test mode.
            _oclProvider?.UpdateOutputReferredOclEnable(true);
            // User gain test mode is always disabled on exit, whichever mode was entered.
            SetFbcUserGainModeEnable(false);
            // The level is reset here but not on the parameter-based exit, where the stale value
            // stays until the next entry.
            ResetReferenceTestGainToZero();
            LeaveTestMode();
            LeaveUserTestMode();

            await CommitFeatureChangesIfLiveFittingAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Exits test mode via parameter reset.
        /// </summary>
        /// <param name="serialization">The serialized parameters.</param>
        /// <returns>The Task.</returns>
        private async Task ExitTestModeViaParameterResetAsync(LiveFittingAidState serialization)
        {
            // The OCL threshold maxima are restored first because the MECO presets limit max
            // output by them.
            if (serialization.OriginalOclThresholdMaximumValues != null)
            {
                foreach (IMecoFeaturePreset preset in _mecoFeature.FeaturePresets)
                {
                    // The dictionary indexer throws if a MECO preset index was not in the
                    // snapshot, so the snapshot must cover every current preset.
                    preset.UpdateOclThresholdMaximumValues(serialization.OriginalOclThresholdMaximumValues[preset.PresetIndex]);
                }
            }

            // Read-only parameters are dropped because writing them would fail on the device.
            DigitalInstrumentValues writeableParamValuesSavedBeforeEnteringTestMode = new DigitalInstrumentValues();
            foreach (KeyValuePair<ParameterIdentifier, object> kvp in serialization.ToDigitalValues())
            {
                if (!_digitalParameterAccess!.IsReadOnly(kvp.Key))
                {
                    writeableParamValuesSavedBeforeEnteringTestMode.Add(kvp);
                }
            }

            // Very special case key for key on SPC update.
            var speechLanguageLoadingService = _hearingAidController.GetComponent<IIndicatorPhraseLoadingService>() as ICommitFeatureChangesListener;
            // Only the indicator phrase loading service is notified, and only when it also listens
            // for commits; it sees the restored values as modeled values before they are written.
            if (speechLanguageLoadingService != null)
            {
                await speechLanguageLoadingService.OnCommitingFeatureChangesAsync(
                    writeableParamValuesSavedBeforeEnteringTestMode.ToModeledValues(_electroAcousticModel).ToReadOnlyModeledInstrumentValues()
                ).ConfigureAwait(false);
            }

            // The write and commit go to the device before the model is updated, so the device is
            // never behind the model.
            _digitalParameterAccess!.WriteValues(writeableParamValuesSavedBeforeEnteringTestMode, MirroredParameterOption.MatchValueInverse, true);
            // The true argument commits the normal writes now; the later commit with false flushes
            // what this one held back.
            await _digitalParameterAccess!.CommitWritesAsync(true).ConfigureAwait(false);

            // Modeled parameter warming (for a faster commit)
            _serializationOrchestrator.Deserialize(writeableParamValuesSavedBeforeEnteringTestMode.ToModeledValues(_electroAcousticModel));

            // Both flags are cleared before the feature commit, so the committed feature state
            // leaves test mode.
            _fittingConfigurationFeature.IsAidInTestMode = false;
            _fittingConfigurationFeature.InUserTestMode = false;

            // Contexts are not refreshed here; ExitTestModeAsync commits again with its own
            // refresh after this returns.
            await _hearingAidController.CommitFeatureChangesAsync(refreshContexts: false, refreshDynamicContexts: false).ConfigureAwait(false);

            // Also write any params writesWithhold at MFG...
            await _digitalParameterAccess!.CommitWritesAsync(false).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task ExitTestModeDuringReadAsync(ITarget targetForBestFit)
        {
            // Setting this to true means the aid state being exited to will be restored to a true shipping state.
            await InternalExitTestModeAsync(new VirtualFittingAidState(), true).ConfigureAwait(false);

            // The environments feature is read from the source aid here instead of the injected
            // one, since the star preset index comes from the source aid.
            IEnvironmentsFeature sourceEnvironmentsFeature = _virtualHearingAid.GetComponent<IEnvironmentsFeature>();
            if (sourceEnvironmentsFeature == null)
            {
                throw new InvalidOperationException("Source aid is missing the IEnvironmentsFeature Feature.  This should never happen.");
            }

            // This preset is excluded from the Disabled setting below and is then given the best
            // fit.
            int starPresetIndex = sourceEnvironmentsFeature.GetStarNormalPresetIndex();

            // Set the initial environment to Disabled
            SetEnvironmentForFittingPresets(EnvironmentName.Disabled, _presetConfiguration, _environmentsFeature.FeaturePresets, starPresetIndex);

            // Reapply the user control switch settings
            ReApplyUserControls(_userControlsFeature, _virtualHearingAid.HearingAidConfiguration, _virtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform);

            // This repeats the OCL enable done in InternalExitTestModeAsync, so it also takes
            // effect after the best fit.
            _oclProvider?.UpdateOutputReferredOclEnable(true);

            // The best fit is applied to the star preset only, after the shipping restore so it is
            // not overwritten.
            _bestFitService.ApplyBestFitAndEnvironmentSingle(
                starPresetIndex,
                targetForBestFit,
                PRINOZO.VirtualFitting.ComponentFramework.Data.TargetMatchContext.BilateralMatchContext); // Donno why this is always Bilateral when we only have a single preset

            // The user gain flag is cleared before the FBC bulk delay is set below.
            SetFbcUserGainModeEnable(false);
            PRINOZO.Fitting.Services.FeedbackCancellation.IFeedbackCancellationInitializationService fbcInitializer = _hearingAidController.GetComponent<PRINOZO.Fitting.Services.FeedbackCancellation.IFeedbackCancellationInitializationService>();
            if (fbcInitializer != null)
            {
                // The FBC initializer may be absent, and then the bulk delay is left as restored.
                await fbcInitializer.SetFBCBulkDelayParameterIfNecessaryAsync().ConfigureAwait(false);
            }

            // The flags are cleared again because the steps above may have changed them.
            LeaveTestMode();
            LeaveUserTestMode();

            await CommitFeatureChangesIfLiveFittingAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Enters full on gain.
        /// </summary>
        /// <param name="fullOnGainParameterService">fullOnGainParameterService.</param>
        /// <param name="refreshContexts">whether we should refresh the live aid's contexts.</param>
        private async Task EnterFullOnGainAsync(IFullOnGainParameterService? fullOnGainParameterService, bool refreshContexts = false)
        {
            // The flag is set and committed first so that any later feature commit already carries
            // test mode.
            _fittingConfigurationFeature.IsAidInTestMode = true;
            await CommitFeatureChangesIfLiveFittingAsync().ConfigureAwait(false);

            // Full on gain parameters are written before the per-feature changes, which then set
            // maximum positions on top of them.
            await SetToFullOnGainAsync(fullOnGainParameterService).ConfigureAwait(false);
            SetMusicGainAdaptation();
            // Expansion is forced off here; running the entry twice would make the second run see
            // it off already.
            HandleGaltetoSpecialCase();
            SharedReferenceGainAndFogSharedTestModeSetup();
            TurnAdaptiveFeaturesOff(AnsiTestPresetIndex, true);
            // False sets the telephone response memory index to the ANSI test preset.
            await TurnTelephoneSwitchParametersOnOrOffAsync(false, AnsiTestPresetIndex).ConfigureAwait(false);
            // This runs last so no later step lowers preset zero from its maximum gain.
            SetOnePresetToMaxGain(AnsiTestPresetIndex);

            if (_hearingAidController.IsLiveFitting)
            {
                // Only this commit refreshes dynamic contexts, so the live aid picks up all the
                // changes at once.
                await _hearingAidController.CommitFeatureChangesAsync(refreshContexts, refreshDynamicContexts: true).ConfigureAwait(false);
                if (_forceFullOnGainDefaultVolume)
                {
                    // The current memory is reset with both internal and external volume, then all
                    // contexts are refreshed, so the aid uses the full on gain volume from the
                    // parameter file.
                    var t_piccolo = _hearingAidController.FirmwareControl.Piccolo;
                    var t_reset_current_memory = t_piccolo.VirtualCommands.RefreshMemory.CreateRefreshCurrentMemoryCommand(VolumeResetOption.ForceResetLevel); ;
                    var t_broadcast_context_refresh = t_piccolo.Services.Programming.Lpi.RefreshContextsV1.CreateRefreshAllContextsCommand();
                    // Both commands go in one batch so the reset and the refresh reach the device
                    // together.
                    await t_piccolo.CommandProcessor.ExecuteCommandsAsync(t_reset_current_memory, t_broadcast_context_refresh).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Enters the reference test gain.
        /// </summary>
        /// <param name="fullOnGainParameterService">Full-on-gain parameter service.</param>
        /// <param name="refreshContexts">whether we should refresh the live aid's contexts.</param>
        private async Task EnterReferenceTestGainAsync(IFullOnGainParameterService? fullOnGainParameterService, bool refreshContexts = false)
        {
            // As in full on gain, the flag is committed before any settings change.
            _fittingConfigurationFeature.IsAidInTestMode = true;
            await CommitFeatureChangesIfLiveFittingAsync().ConfigureAwait(false);

            if (!_gainAcclimationFeature.IsInAutomaticMode)
            {
                // In manual acclimation the experience level is set to Experienced so acclimation
                // does not reduce gain during the test.
                _gainAcclimationFeature.ManualGainAcclimation.ExperienceLevel.Position = GainExperience.Experienced;
            }

            // Preset zero is set to Normal before full on gain, so the full on gain settings apply
            // to that environment.
            _environmentsFeature.FeaturePresets[0].Environment.Position = EnvironmentName.Normal;

            await SetToFullOnGainAsync(fullOnGainParameterService).ConfigureAwait(false);
            SetMusicGainAdaptation();
            HandleGaltetoSpecialCase();
            SharedReferenceGainAndFogSharedTestModeSetup();
            // The extra setup ends by tuning the volume to the reference gain, so it has to follow
            // full on gain.
            await AdditionalReferenceGainTestModeSetupAsync().ConfigureAwait(false);
            // This commit must come before the telephone switch write below so that write is not
            // overwritten.
            await CommitFeatureChangesIfLiveFittingAsync().ConfigureAwait(false);
            await TurnTelephoneSwitchParametersOnOrOffAsync(false, AnsiTestPresetIndex).ConfigureAwait(false);

            if (_hearingAidController.IsLiveFitting)
            {
                await _hearingAidController.CommitFeatureChangesAsync(refreshContexts, refreshDynamicContexts: true).ConfigureAwait(false);

                // Cache the Volume Control Gain position before the fitting test params are written in directly to the aid.
                var vcGainAdj = GetVolumeControlGainAdjustmentForReferenceTest();
                int vcGainPositionForReferenceTest = vcGainAdj.Position;

                // This does nothing on non-Piccolo platforms.
                await WriteAllFittingTestParamsDirectlyToLiveAidAsync().ConfigureAwait(false);

                // Restore the volume control gain, overriding whatever changed with the direct write of the fitting test params.
                vcGainAdj.Position = vcGainPositionForReferenceTest;

                // The low frequency roll-off is applied to the live aid last, after the volume is
                // restored.
                await ApplyLowFrequencyRollOffInTelecoilMemoriesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Enters the FBC user gain mode.
        /// </summary>
        /// <param name="refreshContexts">whether we should refresh the live aid's contexts.</param>
        private async Task EnterUserGainTestModeAsync(bool refreshContexts = false)
        {
            // Unlike the ANSI modes this sets only InUserTestMode, so IsInTestMode stays false.
            _fittingConfigurationFeature.InUserTestMode = true;
            await CommitFeatureChangesIfLiveFittingAsync().ConfigureAwait(false);

            // Every product preset is changed, not only the ANSI preset, because the user's gain
            // is measured across memories.
            TurnAdaptiveFeaturesOffForAllPresets();

            TurnOffGiantMagnetoResistanceSensor();
            SetTelephoneReleaseTimeToDefault();

            // Should be sent before the protocol specific
            // FBC settings are sent via the init service.
            SetFbcUserGainModeEnable(true);

            // The telephone response memory index is set to the ANSI test preset, as in the other
            // modes.
            await TurnTelephoneSwitchParametersOnOrOffAsync(false, AnsiTestPresetIndex).ConfigureAwait(false);

            await CommitFeatureChangesIfLiveFittingAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Special handling for Galteto for MFG   
        /// </summary>
        private void HandleGaltetoSpecialCase()
        {
            // For Galteto - force the user to not be allowed to adjust expansion parameters in MFG
            // Because of this special case, it undesireable to call EnterFullOnGainAsync or
            // EnterReferenceTestGainAsync multiple times if possible... 
            if (_mecoFeature.FeaturePresets[AnsiTestPresetIndex].Expansion != null &&
                _mecoFeature.FeaturePresets[AnsiTestPresetIndex].Expansion.Position != (int)Expansion.Off)
            {
                _mecoFeature.FeaturePresets[AnsiTestPresetIndex].Expansion.Position = (int)Expansion.Off;
            }
        }

        /// <summary>
        /// Set music gain adaptation to zero.
        /// </summary>
        private void SetMusicGainAdaptation()
        {
            // Only preset zero is changed; the null-conditional chain skips a missing feature, a
            // missing preset zero or a missing adjustment.
            if (_advancedEnvironmentClassificationFeature?.FeaturePresets[0]?.MusicGainAdaptationStrength != null)
            {
                _advancedEnvironmentClassificationFeature.FeaturePresets[0].MusicGainAdaptationStrength.Position = 0;
            }
        }

        /// <summary>
        /// Do tasks to set up Reference Gain and FOG test. Some items are common to both.
        /// </summary>
        private void SharedReferenceGainAndFogSharedTestModeSetup()
        {
            // These three steps are shared by full on gain and reference test gain; all three
            // change every preset or a global setting.
            TurnOffFrequencyTranslationForAllPresets();
            TurnOffTransientNoiseReductionForAllMemories();
            SetTelephoneReleaseTimeToDefault();
        }

        /// <summary>
        /// Turns off frequency translation
        /// </summary>
        private void TurnOffFrequencyTranslationForAllPresets()
        {
            if (_frequencyTranslationFeature != null)
            {
                foreach (IFrequencyTranslationFeaturePreset preset in _frequencyTranslationFeature.FeaturePresets)
                {
                    // Disabled adjustments are left as they are, so a preset that cannot translate
                    // frequency is not touched.
                    if (preset.IsFrequencyTranslationEnabled != null && preset.IsFrequencyTranslationEnabled.Enabled)
                    {
                        preset.IsFrequencyTranslationEnabled.Position = false;
                    }
                }
            }
        }

        /// <summary>
        /// Turns off the transient noise reduction
        /// </summary>
        private void TurnOffTransientNoiseReductionForAllMemories()
        {
            if (_advancedEnvironmentClassificationFeature != null)
            {
                foreach (IAdvancedEnvironmentClassificationFeaturePreset preset in _advancedEnvironmentClassificationFeature.FeaturePresets)
                {
                    // Disabled adjustments are skipped; only enabled transient noise reduction is
                    // set to zero.
                    if (preset.TransientNoiseReductionLevel != null && preset.TransientNoiseReductionLevel.Enabled)
                    {
                        preset.TransientNoiseReductionLevel.Position = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Performs tasks required for reference gain test mode
        /// </summary>
        private async Task AdditionalReferenceGainTestModeSetupAsync()
        {
            // Set Volume Control knob position and reference test gain to max.
            SetVolumeControlAndReferenceTestToMaxGain();

            // Preset zero is set to omni, and directionality stays on only in the next step's
            // call.
            int presetIndex = 0;
            if (_directionalityFeature?.FeaturePresets[presetIndex].DirectionalityMode != null && _directionalityFeature.FeaturePresets[presetIndex].DirectionalityMode.Enabled)
            {
                _directionalityFeature.FeaturePresets[presetIndex].DirectionalityMode.Position = DirectionalityMode.Omni;
            }

            // No telecoil.  Some aids handle telecoil support here in PhaseI1.
            TurnAdaptiveFeaturesOff(presetIndex, false);

            // Preset one is set to Normal and Directional so one directional memory is present in
            // the reference test.
            presetIndex = 1;
            if (_directionalityFeature?.FeaturePresets[presetIndex].DirectionalityMode != null && _directionalityFeature.FeaturePresets[presetIndex].DirectionalityMode.Enabled)
            {
                // The environment is changed only when directionality is enabled, so a preset
                // without directionality keeps its environment.
                _environmentsFeature.FeaturePresets[presetIndex].Environment.Position = EnvironmentName.Normal;
                _directionalityFeature.FeaturePresets[presetIndex].DirectionalityMode.Position = DirectionalityMode.Directional;
            }

            // No telecoil.  Some aids handle telecoil support here in PhaseI1.
            TurnAdaptiveFeaturesOff(presetIndex, false);

            // Handle Memory 3 (possible re-purposing memory - Auto Streaming), Telecoil first for simplicity
            presetIndex = 2;
            // Presets two and three are present only on some aids, so each is checked before use.
            if (_environmentsFeature.FeaturePresets.PresetIndexes.Contains(presetIndex))
            {
                // Telecoil is set only when the position map allows it; otherwise the environment
                // is left as it is.
                if (_environmentsFeature.FeaturePresets[presetIndex].Environment != null && _environmentsFeature.FeaturePresets[presetIndex].Environment.Enabled && _environmentsFeature.FeaturePresets[presetIndex].Environment.PositionMap.ContainsPosition(EnvironmentName.Telecoil))
                {
                    _environmentsFeature.FeaturePresets[presetIndex].Environment.Position = EnvironmentName.Telecoil;
                }

                // SetOnePresetToMaxGain also moves the shared volume gain and the reference gain
                // adjustment to maximum, before the volume is tuned at the end.
                SetOnePresetToMaxGain(presetIndex);
                // The microphone is turned off in preset two and on at 0 dB in preset three.
                UpdateTelecoilMicrophoneAttenuation(_audioInputFeature.FeaturePresets[presetIndex], false);
                TurnAdaptiveFeaturesOff(presetIndex, true);
            }

            // Handle Memory 4, Auto Streaming second for simplicity 
            presetIndex = 3;
            if (_environmentsFeature.FeaturePresets.PresetIndexes.Contains(presetIndex))
            {
                if (_environmentsFeature.FeaturePresets[presetIndex].Environment != null && _environmentsFeature.FeaturePresets[presetIndex].Environment.Enabled && _environmentsFeature.FeaturePresets[presetIndex].Environment.PositionMap.ContainsPosition(EnvironmentName.Telecoil))
                {
                    _environmentsFeature.FeaturePresets[presetIndex].Environment.Position = EnvironmentName.Telecoil;
                }

                SetOnePresetToMaxGain(presetIndex);
                UpdateTelecoilMicrophoneAttenuation(_audioInputFeature.FeaturePresets[presetIndex], true);
                TurnAdaptiveFeaturesOff(presetIndex, true);
            }

            // Volume tuning has to come last, after every preset is at maximum gain.
            await AdjustVolumeControlToAchieveAnsiReferenceTestGainAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Applies the low frequency roll off
        /// </summary>
        /// <param name="gainParameterSuffix">The gain parameter suffix.</param>
        /// <param name="manufacturingTestParameters">The manufacturing test parameters.</param>
        /// <param name="isPiccolo">Whether this aid is Piccolo or not</param>
        /// <returns>Task.</returns>
        private async Task ApplyTelecoilLowFrequencyRollOff(int gainParameterSuffix, DigitalInstrumentValues manufacturingTestParameters, bool isPiccolo)
        {
            // This method is a temporary fix while ASIC version study needs to be conducted on Emu/Hydrant.            
            string parameterNameForRolloffGain = isPiccolo ? FormattableString.Invariant($"SlowCompressorGainAtThresholdKneePoint{gainParameterSuffix}") : FormattableString.Invariant($"GTK{gainParameterSuffix}");
            List<ParameterIdentifier> gtkParameterIdentifiers = new List<ParameterIdentifier>();

            // Since GTK2 is input sample rate dependent, we don't use ParameterIdentifierPair for retrieving GTK2, but Table2d instead.
            ParameterIdentifier gtk2ParameterIdentifier = isPiccolo ? new ParameterIdentifier("Memory3", parameterNameForRolloffGain) : new ParameterIdentifier(parameterNameForRolloffGain, 2);
            ParameterIdentifier gtk3ParameterIdentifier = isPiccolo ? new ParameterIdentifier("Memory4", parameterNameForRolloffGain) : new ParameterIdentifier(parameterNameForRolloffGain, 3);
            gtkParameterIdentifiers.Add(gtk2ParameterIdentifier);

            // Memory four is added only if preset three exists, matching the presets set up for
            // reference test.
            if (_environmentsFeature.FeaturePresets.PresetIndexes.Contains(3))
            {
                gtkParameterIdentifiers.Add(gtk3ParameterIdentifier);
            }

            // Only the first value of the memory three entry is used, and the same value goes to
            // memory four.
            double rollOfGainValueFromMfgTest = ((IList<double>)manufacturingTestParameters[gtk2ParameterIdentifier])[0];

            // The tables are read fresh from the device, since only their first value is replaced.
            DigitalInstrumentValues divs = await _digitalParameterAccess!.ReadValuesAsync(gtkParameterIdentifiers, true).ConfigureAwait(false);
            DigitalInstrumentValues writeableGtkDivs = new DigitalInstrumentValues();
            foreach (ParameterIdentifier gtkParameterIdentifier in gtkParameterIdentifiers)
            {
                List<double> readValue = ((IList<double>)divs[gtkParameterIdentifier]).ToList();
                // The list is copied before the change so the table read from the device is not
                // edited in place.
                readValue[0] = rollOfGainValueFromMfgTest;
                writeableGtkDivs.Add(gtkParameterIdentifier, readValue);
            }

            // These writes are not committed here; they rely on a later commit.
            _digitalParameterAccess.WriteValues(writeableGtkDivs, MirroredParameterOption.MatchValueInverse, true);
        }

        /// <summary>
        /// The low frequency roll-off of the telecoil memories during the reference test is given in no file: refused
        /// (a stand-in, so the live reference test ends with this exception).
        /// </summary>
        private Task ApplyLowFrequencyRollOffInTelecoilMemoriesAsync()
        {
            throw new NotSupportedException("The low frequency roll-off of the telecoil memories is not part of this source.");
        }

        /// <summary>
        /// Writes all fitting test params directly to live aid. 
        /// </summary>
        private async Task WriteAllFittingTestParamsDirectlyToLiveAidAsync()
        {
            // No need to write all the FOG fitting test params for older platforms.
            if (!_hearingAidController.VirtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                return;
            }

            var fogFittingTestParameterValues = _hearingAidController.VirtualHearingAid.VirtualHearingAidCreationData.RepositoryContainer.GetRepository<IParameterSetProvider>().GetWriteableFogFittingTestParameterValues(_hearingAidConfiguration, _hearingAidController.VirtualHearingAid.FirmwareConfigurationVersion, AnsiTestPresetIndex);
            ModeledInstrumentValues fogFittingTestModeledValues = fogFittingTestParameterValues.AnchoredInstrumentValues.ToModeledValues(_electroAcousticModel);

            // The direct write filters out read-only parameters and also loads the model.
            await WriteDivDirectlyToLiveAidAsync(fogFittingTestModeledValues.ToDigitalValues()).ConfigureAwait(false);
            _serializationOrchestrator.Deserialize(fogFittingTestModeledValues);
            // The values are written again through the buffered path and committed, so the
            // buffered copy matches the direct write.
            _digitalParameterAccess!.WriteValues(fogFittingTestModeledValues.ToDigitalValues(), MirroredParameterOption.MatchValueInverse, true);
            await _digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Calculates the reference test gain.
        /// </summary>
        /// <param name="referenceTestPresetIndex">preset index of the reference test.</param>
        /// <returns>reference test gain at 90 dB, RAR90 minus (gain at input 77 dB)</returns>
        private double CalculateReferenceTestGain(int referenceTestPresetIndex)
        {
            // The reference test gain is taken at 90 dB input.
            int inputLevel = 90;

            Spectrum model90 =
                _modelingResponseService.GetModeledResponse(
                    referenceTestPresetIndex, // Default memory, doesn't matter
                    new List<int> { inputLevel },
                    PRINOZO.VirtualFitting.ComponentFramework.Data.CouplerMode.Gain,
                    LevelUnit.DecibelsSpl,
                    InputStimulusType.AllPassNoise,
                    true)[inputLevel];

            // For example, gains of 110, 112 and 114 at 1000, 1600 and 2500 Hz average to 112,
            // minus 77 gives a reference gain of 35.
            return ((model90[1000] + model90[1600] + model90[2500]) / 3)
                - 77;
        }

        /// <summary>
        /// Calculate the high frequency value of RAR at the specified input level.
        /// </summary>
        /// <param name="referenceTestPresetIndex">preset index of the reference test.</param>
        /// <returns>RAR50 for FOG and RAR60</returns>
        private double CalculateHighFrequencyAverageFogAtInput(int referenceTestPresetIndex)
        {
            // Piccolo uses 60 dB input and other platforms 50 dB.
            int inputLevel = 0;
            if (_virtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                inputLevel = 60;
            }
            else
            {
                inputLevel = 50;
            }

            Spectrum model =
                _modelingResponseService.GetModeledResponse(
                    referenceTestPresetIndex,
                    new List<int> { inputLevel },
                    PRINOZO.VirtualFitting.ComponentFramework.Data.CouplerMode.Gain,
                    LevelUnit.Decibels,
                    InputStimulusType.AllPassNoise,
                    true)[inputLevel];
            // The average is the same three-frequency average as CalculateReferenceTestGain, with
            // nothing subtracted.
            return (model[1000] + model[1600] + model[2500]) / 3;
        }

        /// <summary>
        /// Similar to CalculateReferenceTestGain, but FOG at 50 dB is subtracted from RAR90 instead of preset 77 dB.
        /// </summary>
        /// <returns>The Reference Gain on the aid should be at this place</returns>
        private double GetOffsetBetweenReferenceTestAndFullOnGain()
        {
            // Preset zero is used for both values so the offset compares like with like.
            double fogComposite = CalculateHighFrequencyAverageFogAtInput(0);
            // The reference gain is stored here as the level the test mode entry returns.
            ReferenceTestModeGainLevel = CalculateReferenceTestGain(0);

            // The offset between reference test gain and FOG composite cannot be greater than 0.
            double upperBoundedOffset = (ReferenceTestModeGainLevel - fogComposite).LimitByUpperBound(0);

            return upperBoundedOffset;
        }

        /// <summary>
        /// Adjust the VC to achieve the ANSI Reference Test Gain.
        /// </summary>
        private async Task AdjustVolumeControlToAchieveAnsiReferenceTestGainAsync()
        {
            // This also stores ReferenceTestModeGainLevel.
            double difference = GetOffsetBetweenReferenceTestAndFullOnGain();

            var referenceTestGainAdjustment = GetVolumeControlGainAdjustmentForReferenceTest();

            // start with the ANSI max gain position... by definition, we should always have Reference Test gain to operate with, ie, we're ALWAYS BACKWARDS
            int max_position = referenceTestGainAdjustment.PositionMap.FindMaxEnabledPosition();
            // The maximum enabled position is the starting point, since the offset is never
            // positive.
            int vcGainLevelAtVcMax = _volumeControlFeature.GetGainParameterValueForPosition(max_position);

            // adds (subtracts) the difference
            // ReSharper disable once RedundantAssignment
            double adjusted_vc_gain = difference + vcGainLevelAtVcMax;
            List<object> adjustedAdjustments = new List<object>();

            // For example, a maximum of 20 and an offset of -4.5 give 15.5, which rounds away from
            // zero to 16.
            int adjustedValue = (int)Math.Round(adjusted_vc_gain, MidpointRounding.AwayFromZero);
            for (int i = 0; i < referenceTestGainAdjustment.PositionMap.NumberOfValuesPerItem; i++)
            {
                // Every value in the position item gets the same target, so the closest position
                // is found across all of them.
                adjustedAdjustments.Add(adjustedValue);
            }

            // The chosen position is the closest match, so the gain reached can differ slightly
            // from the target.
            referenceTestGainAdjustment.Position = referenceTestGainAdjustment.PositionMap.FindBestPositionForValues(adjustedAdjustments);
            await CommitFeatureChangesIfLiveFittingAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the volume control and reference test gain to the maximum.
        /// </summary>
        private void SetVolumeControlAndReferenceTestToMaxGain()
        {
            // The volume gain is set to maximum for all presets here; the reference tuning later
            // moves only the reference adjustment.
            _volumeControlFeature.Gain.Position = _volumeControlFeature.Gain.PositionMap.FindMaxEnabledPosition();

            foreach (IMecoFeaturePreset preset in _mecoFeature.FeaturePresets)
            {
                SetMecoPresetToMaxGain(preset);
            }

            // Good Practice: The FOG or Ansi Reference Test should be software environment (omni).
            if (_directionalityFeature != null)
            {
                foreach (IDirectionalityFeaturePreset preset in _directionalityFeature.FeaturePresets)
                {
                    if (preset.DirectionalityMode != null && preset.DirectionalityMode.Enabled)
                    {
                        preset.DirectionalityMode.Position = PRINOZO.VirtualFitting.Features.Directionality.DirectionalityMode.Omni;
                    }
                }
            }
        }

        /// <summary>
        /// Update the MECO preset adjustments to the maximum positions, such as for the Volume Control knob.
        /// </summary>
        /// <param name="mecoPreset">MECO preset to update to max gain levels.</param>
        private static void SetMecoPresetToMaxGain(IMecoFeaturePreset mecoPreset)
        {
            // In FOG or Reference Test mode, the expansion must be off to comply to good practices.
            if (mecoPreset.Expansion != null)
            {
                mecoPreset.Expansion.Position = (int)Expansion.Off;
            }

            var ssplAdjustments = mecoPreset.UnconstrainedGainLoud;
            var mplAdjustments = mecoPreset.UnconstrainedGainModerate;
            var mslAdjustments = mecoPreset.UnconstrainedGainSoft;
            var maxOutputAdjustments = mecoPreset.MaxOutput;

            // Set the adjustments to their maximums.
            SetAdjustmentsToMaxGain(maxOutputAdjustments);
            SetAdjustmentsToMaxGain(mslAdjustments);
            SetAdjustmentsToMaxGain(mplAdjustments);
            SetAdjustmentsToMaxGain(ssplAdjustments);
        }

        /// <summary>
        /// Sets one preset to max gain.
        /// </summary>
        /// <param name="presetIndex">The preset index to set to max gain.</param>
        private void SetOnePresetToMaxGain(int presetIndex)
        {
            // Volume gain is global, so setting it for one preset sets it for all of them.
            _volumeControlFeature.Gain.Position = _volumeControlFeature.Gain.PositionMap.FindMaxEnabledPosition();
            // When there is no reference test feature, this is the same adjustment as the line
            // above.
            GetVolumeControlGainAdjustmentForReferenceTest().Position = _volumeControlFeature.Gain.Position;
            SetMecoPresetToMaxGain(_mecoFeature.FeaturePresets[presetIndex]);

            // Directionality is set to omni only when the preset has it and it is enabled.
            if (_directionalityFeature?.FeaturePresets[presetIndex].DirectionalityMode != null && _directionalityFeature.FeaturePresets[presetIndex].DirectionalityMode.Enabled)
            {
                _directionalityFeature.FeaturePresets[presetIndex].DirectionalityMode.Position = PRINOZO.VirtualFitting.Features.Directionality.DirectionalityMode.Omni;
            }
        }

        /// <summary>
        /// Turn any adaptive features off for active presets.
        /// </summary>
        private void TurnAdaptiveFeaturesOffForAllPresets()
        {
            // Only product presets are changed; other presets keep their settings.
            foreach (int activePresetIndex in _presetConfiguration.ProductPresets)
            {
                TurnAdaptiveFeaturesOff(activePresetIndex, true);
            }
        }

        /// <summary>
        /// Turns any adaptive features off.
        /// </summary>
        /// <param name="presetIndex">The preset index to turn off adaptive features for.</param>
        /// <param name="turnDirectionalityOff">Whether to turn Directionality off.</param>
        private void TurnAdaptiveFeaturesOff(int presetIndex, bool turnDirectionalityOff)
        {
            // Turn expansion off.
            TurnAdaptiveFeatureOff(_mecoFeature.FeaturePresets[presetIndex].Expansion);

            // Turn off AEC features if enabled
            if (_advancedEnvironmentClassificationFeature != null)
            {
                TurnAdaptiveFeatureOff(_advancedEnvironmentClassificationFeature.FeaturePresets[presetIndex].WindGainReductionLevel);
                TurnAdaptiveFeatureOff(_advancedEnvironmentClassificationFeature.FeaturePresets[presetIndex].MachineGainReductionLevel);
            }
            // Turn off Directionality, if any
            if (turnDirectionalityOff)
            {
                // When false, the directionality set by the caller is kept.
                TurnDirectionalityOff(_directionalityFeature, presetIndex);
            }
            // Turn off FBC
            TurnFeedbackCancellerOff(_feedbackCancellationFeature, presetIndex);

            // Turn off Speech in noise adjustments..
            if (_advancedEnvironmentClassificationFeature != null)
            {
                TurnAdaptiveFeatureOff(_advancedEnvironmentClassificationFeature.FeaturePresets[presetIndex].SpeechInNoiseGainReductionLevel);
                TurnAdaptiveFeatureOff(_advancedEnvironmentClassificationFeature.FeaturePresets[presetIndex].MusicGainAdaptationStrength);

                // Turn off transient noise reduction
                TurnAdaptiveFeatureOff(_advancedEnvironmentClassificationFeature.FeaturePresets[presetIndex].TransientNoiseReductionLevel);
            }
        }

        /// <summary>
        /// Turns the feedback canceller off.
        /// </summary>
        /// <param name="feedbackCancellationFeature">The feedback cancellation feature.</param>
        /// <param name="presetIndex">The preset index.</param>
        private static void TurnFeedbackCancellerOff(IFeedbackCancellationFeature feedbackCancellationFeature, int presetIndex)
        {
            if (feedbackCancellationFeature != null)
            {
                // Uses SetPositionEvenIfDisabled so FBC is off even when its adjustment is
                // disabled.
                feedbackCancellationFeature.FeaturePresets[presetIndex].FeedbackCancellationMode.SetPositionEvenIfDisabled(FeedbackCancellationMode.Off);
            }
        }

        /// <summary>
        /// Turns the directionality off.
        /// </summary>
        /// <param name="directionalityFeature">The directionality feature.</param>
        /// <param name="presetIndex">Index of the preset.</param>
        private static void TurnDirectionalityOff(IDirectionalityFeature? directionalityFeature, int presetIndex)
        {
            if (directionalityFeature?.FeaturePresets[presetIndex].DirectionalityMode != null && directionalityFeature.FeaturePresets[presetIndex].DirectionalityMode.Enabled)
            {
                directionalityFeature.FeaturePresets[presetIndex].DirectionalityMode.Position = DirectionalityMode.Omni;
            }
        }

        /// <summary>
        /// Turn off the adaptive adjustment feature.
        /// </summary>
        /// <param name="adaptiveAdjustment">The adjustment.</param>
        private static void TurnAdaptiveFeatureOff(IAdjustment<int> adaptiveAdjustment)
        {
            // Disabled adjustments keep their position; only enabled ones that are non-zero are
            // set to zero.
            if (adaptiveAdjustment != null && adaptiveAdjustment.Enabled && adaptiveAdjustment.Position != 0)
            {
                adaptiveAdjustment.Position = 0;
            }
        }

        /// <summary>
        /// Set the enabled, non-null adjustments to their maximum value.
        /// </summary>
        /// <param name="adjustments">The list of adjustments to set gain to max.</param>
        private static void SetAdjustmentsToMaxGain(IReadOnlyList<IAdjustment<int>> adjustments)
        {
            foreach (IAdjustment<int> adjustment in adjustments)
            {
                // Null and disabled adjustments are skipped.
                if (adjustment != null && adjustment.Enabled)
                {
                    adjustment.Position = adjustment.PositionMap.FindMaxEnabledPosition();
                }
            }
        }

        /// <summary>
        /// Changes settings on the aid (MPO, gain, broadband output limiting) to their maxima.
        /// </summary>
        /// <param name="fullOnGainParameterService">fullOnGainParameterService.If null, uses the common instance.</param>
        /// <returns>Task.</returns>
        private async Task SetToFullOnGainAsync(IFullOnGainParameterService? fullOnGainParameterService)
        {
            // A null service argument falls back to the common instance; an injected one is meant
            // for tests.
            ModeledInstrumentValues fullOnGainSettings = (fullOnGainParameterService ?? FullOnGainParameterService.Common)
                .LoadFullOnGainParameters(_virtualHearingAid, _hearingAidConfiguration);

            // When the VHA is running without a live hearing aid connector, the following statement will have no effect.
            if (_hearingAidController.IsLiveFitting)
            {
                var divs = new ModeledInstrumentValues(fullOnGainSettings).ToDigitalValues();

                await WriteDivDirectlyToLiveAidAsync(divs).ConfigureAwait(false);
            }

            // Set the virtual hearing aid all the same.
            await CommitFeatureChangesIfLiveFittingAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Resets the reference test gain level to zero.
        /// </summary>
        private void ResetReferenceTestGainToZero()
        {
            ReferenceTestModeGainLevel = 0;
        }

        /// <summary>
        /// Turns off test mode.
        /// </summary>
        private void LeaveTestMode()
        {
            _fittingConfigurationFeature.IsAidInTestMode = false;
        }

        /// <summary>
        /// Leaves the user gain test mode.
        /// </summary>
        private void LeaveUserTestMode()
        {
            _fittingConfigurationFeature.InUserTestMode = false;
        }

        /// <summary>
        /// Set UserGainTestModeEnable param accordingly.
        /// </summary>
        /// <param name="enable">Whether UserGainTestModeEnable should be on or off</param>
        private void SetFbcUserGainModeEnable(bool enable)
        {
            // Without digital parameter access nothing is written.
            if (_digitalParameterAccess == null)
            {
                return;
            }

            // The name differs by platform: a qualified System parameter on Piccolo and a plain
            // name elsewhere.
            ParameterIdentifier userGainTestModeEnable = _virtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo() ?
            new ParameterIdentifier("System", "FbcUserGainTestModeEnable") :
            new ParameterIdentifier("FBCUserGainTestModeEnable");
            // This write is buffered and goes out with the next commit.
            _digitalParameterAccess.WriteValues(
                new DigitalInstrumentValues
                {
                    { userGainTestModeEnable, enable },
                },
                MirroredParameterOption.MatchValueInverse,
                true);
        }

        /// <summary>
        /// Turns the telephone on/off.
        /// </summary>
        /// <param name="turnTelephoneOn">if set to <c>true</c> [turn telephone on].</param>
        /// <param name="presetIndexIfTurningOn">The preset index if turning on.</param>
        /// <returns>The Task.</returns>
        private async Task TurnTelephoneSwitchParametersOnOrOffAsync(bool turnTelephoneOn, int presetIndexIfTurningOn)
        {
            if (_digitalParameterAccess == null)
            {
                return;
            }

            // Turning the switch off points the index at the ANSI test preset.
            DigitalInstrumentValues telephoneDivs = GetDigitalInstrumentValueTelecoilMemoryIndex(turnTelephoneOn, presetIndexIfTurningOn);

            // Write directly to hearing aid and set divs
            _digitalParameterAccess.WriteValues(telephoneDivs, MirroredParameterOption.MatchValueInverse, true);
            // Commit failures are swallowed, so the model below is updated even when the device
            // was not.
            await TryCommitWritesIgnoringExceptionsAsync().ConfigureAwait(false);
            _serializationOrchestrator.Deserialize(telephoneDivs.ToModeledValues(_electroAcousticModel));
        }

        /// <summary>
        /// Updates the Telecoil Microphone Attenuation parameter.
        /// </summary>
        /// <param name="audioInputFeaturePreset">The preset to update.</param>
        /// <param name="turnMicrophoneOn">Whether to turn the telecoil microphone on or off.</param>
        private static void UpdateTelecoilMicrophoneAttenuation(IAudioInputFeaturePreset audioInputFeaturePreset, bool turnMicrophoneOn)
        {
            if (audioInputFeaturePreset.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation?.Enabled ?? false)
            {
                // True sets the microphone on at 0 dB, false turns it off; this is done only if
                // the adjustment exists and is enabled.
                audioInputFeaturePreset.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.Position = turnMicrophoneOn ? TelecoilAndMicrophoneAttenuationLevel.MicrophoneOnWith0dB : TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff;
            }
        }

        /// <summary>
        /// Sets the telephone release time parameter to the default value
        /// </summary>
        private void SetTelephoneReleaseTimeToDefault()
        {
            IAudioInputFeature? audioInput = _virtualHearingAid.GetComponent<IAudioInputFeature>();
            // An aid without this adjustment keeps its release time.
            if (audioInput == null || audioInput.TelephoneReleaseTime == null)
            {
                return;
            }
            // Release time is set to five seconds during test.
            audioInput.TelephoneReleaseTime.Position = PRINOZO.VirtualFitting.Features.AudioInput.TelephoneReleaseTime.FiveSeconds;
        }

        /// <summary>
        /// Disables the geomagnetic sensor.
        /// </summary>
        private void TurnOffGiantMagnetoResistanceSensor()
        {
            IAudioInputFeature? audioInput = _virtualHearingAid.GetComponent<IAudioInputFeature>();
            if (audioInput == null)
            {
                return;
            }

            // The sensor can only be turned off through the access interface; otherwise nothing is
            // done.
            if (audioInput is IAudioInputAccess accessor)
            {
                accessor.UpdateGiantMagnetoResistanceState(true);
            }
        }

        /// <summary>
        /// Commits the feature changes if HIFW is not in the offline mode.
        /// </summary>
        /// <param name="refreshContexts">already refreshing whole BGR Cache in Piccolo</param>
        /// <returns>The task</returns>
        private async Task CommitFeatureChangesIfLiveFittingAsync(bool refreshContexts = false)
        {
            if (_hearingAidController.IsLiveFitting)
            {
                // The refreshContexts argument is ignored; it never commits with a refresh and
                // always refreshes all contexts after.
                await _hearingAidController.CommitFeatureChangesAsync(refreshContexts: false, refreshDynamicContexts: false).ConfigureAwait(false);

                var t_piccolo = _hearingAidController.FirmwareControl.Piccolo;
                // This always uses the Piccolo firmware control, so every live fitting path goes
                // through it.
                await t_piccolo.Services.Programming.Lpi.RefreshContexts.RefreshAllContextsAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Tries the commit writes ignoring exceptions.
        /// </summary>
        /// <returns>true if the commit succeeded, false otherwise.</returns>
        private async Task<bool> TryCommitWritesIgnoringExceptionsAsync()
        {
            try
            {
                // Any exception is caught and turned into false.
                await _digitalParameterAccess!.CommitWritesAsync(true).ConfigureAwait(false);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the div directly to live aid and sets the params into the virtual aid. 
        /// </summary>
        /// <param name="div">The div to have directly writed to the aidAggregate</param>
        /// <returns>A task resulting in true if the params were written directly, false if they were not</returns>
        private async Task<bool> WriteDivDirectlyToLiveAidAsync(DigitalInstrumentValues div)
        {
            // For a virtual fitting or a null value this returns false and changes nothing.
            if (_hearingAidController.IsLiveFitting && div != null)
            {
                DigitalInstrumentValues writeableDivs = new DigitalInstrumentValues();
                foreach (KeyValuePair<ParameterIdentifier, object> divParameterValuePair in div)
                {
                    if (!_digitalParameterAccess!.IsReadOnly(divParameterValuePair.Key))
                    {
                        writeableDivs.Add(divParameterValuePair);
                    }
                }

                _digitalParameterAccess!.WriteValues(writeableDivs, MirroredParameterOption.MatchValueInverse, true);
                await _digitalParameterAccess!.CommitWritesAsync(true).ConfigureAwait(false);
                // All values, read-only ones included, go into the model, while only writeable
                // ones were sent to the device.
                _serializationOrchestrator.Deserialize(div.ToModeledValues(_electroAcousticModel));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether fitting state is in any test mode.
        /// </summary>
        /// <returns>Whether fitting state is in any test mode</returns>
        private bool FittingConfigIsInAnyTestMode()
        {
            // User test mode counts as a test mode here, unlike IsInTestMode alone.
            return _fittingConfigurationFeature.IsInTestMode() || _fittingConfigurationFeature.InUserTestMode;
        }

        /// <summary>
        /// Gets the digital instrument value at the index specified by <paramref name="presetIndexIfTurningOn" />.
        /// </summary>
        /// <param name="turnSwitchOn">true if turning switch on</param>
        /// <param name="presetIndexIfTurningOn">The preset index of the switch to turn on, if we are turning it on.</param>
        /// <returns>The digital instrument value for the add-on auto state.</returns>
        private DigitalInstrumentValues GetDigitalInstrumentValueTelecoilMemoryIndex(bool turnSwitchOn, int presetIndexIfTurningOn)
        {
            DigitalInstrumentValues digitalInstrumentValue = new DigitalInstrumentValues();
            // Off points at the ANSI preset rather than any value meaning no memory.
            digitalInstrumentValue.Add(_automaticTelephoneResponseMemoryIndexParameter, turnSwitchOn ? presetIndexIfTurningOn : AnsiTestPresetIndex);

            return digitalInstrumentValue;
        }

        /// <summary>
        /// Gets the volume control gain adjustment for reference test.
        /// </summary>
        /// <returns>The adjustment to use for volume control gain for reference test.</returns>
        private IAdjustment<int> GetVolumeControlGainAdjustmentForReferenceTest()
        {
            // The reference test feature is optional; without it the volume gain is used.
            return (IAdjustment<int>?)_referenceTestVolumeControlFeature?.ReferenceTestGain ?? _volumeControlFeature.Gain;
        }

        /// <summary>
        /// Gets the manufacturing test parameter values.
        /// </summary>
        /// <returns>DigitalInstrumentValues.</returns>
        /// <exception cref="System.InvalidOperationException">Manufacturing Test (Brand) parameter values retrieved have partial instrument values.</exception>
        private DigitalInstrumentValues GetManufacturingTestParameterValues()
        {
            var div = _virtualHearingAid.VirtualHearingAidCreationData.RepositoryContainer.GetRepository<IParameterSetProvider>()
                .GetManufacturingTestParameterValues(_hearingAidConfiguration, _virtualHearingAid.FirmwareConfigurationVersion, AnsiTestPresetIndex);

            // Partial values are refused so that every parameter has a full value.
            if (div.PartialInstrumentValues != null && div.PartialInstrumentValues.Count > 0)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Manufacturing Test (Brand) parameter values retrieved has {div.PartialInstrumentValues.Count} partial instrument values"));
            }

            return div.AnchoredInstrumentValues.ToModeledValues(_electroAcousticModel).ToDigitalValues();
        }

        /// <summary>
        /// Whether the LiveFittingAidState is valid as the basis of Parameter-Based Exit from test mode.
        /// </summary>
        /// <param name="liveFittingAidState">The serialized state of the live fitting aid.</param>
        /// <returns>True, if <paramref name="liveFittingAidState"/> is valid and does not indicate test mode.</returns>
        private bool CanUseParameterBasedExit(LiveFittingAidState? liveFittingAidState)
        {
            // The null-forgiving usage assumes the caller passes a state; a null one throws here.
            if (!liveFittingAidState.AppearsValid)
            {
                return false;
            }

            return !liveFittingAidState.FittingStateIsInTestMode();
        }
        /// <summary>
        /// Gets the shipping settings.
        /// </summary>
        /// <param name="virtualHearingAid">The virtual hearing aid.</param>
        /// <param name="parameterSetProvider">The parameter set provider.</param>
        /// <param name="electroAcousticModel">The electro acoustic model.</param>
        /// <returns>The shipping settings as a <see cref="VirtualFittingAidState"/>.</returns>
        private static VirtualFittingAidState GetShippingSettings(IVirtualHearingAid virtualHearingAid, IParameterSetProvider parameterSetProvider, IElectroAcousticModel electroAcousticModel)
        {
            var parameterSet = parameterSetProvider.GetShippingParameterValues(virtualHearingAid.HearingAidConfiguration, virtualHearingAid.FirmwareConfigurationVersion, AnsiTestPresetIndex);
            // A missing parameter set gives a state with no values.
            var modeledInstrumentValues = parameterSet?.AnchoredInstrumentValues.ToModeledValues(electroAcousticModel).ToReadOnlyModeledInstrumentValues();
            return new VirtualFittingAidState(modeledInstrumentValues);
        }

        /// <summary>
        /// Handles the HC configuration change.
        /// </summary>
        /// <param name="newHearingAidConfiguration">The new hearing aid configuration.</param>
        /// <param name="newReceiver">The new receiver.</param>
        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            // Only the configuration is kept; the receiver is not used.
            _hearingAidConfiguration = newHearingAidConfiguration;
        }

        /// <summary>
        /// Exits the virtual test mode with supplemental parameters.
        /// </summary>
        /// <param name="aidState">The virtual fitting aid state which describes the state which the virtual hearing aid will be restored.</param>
        /// <param name="hearingAidController">The hearing aid controller.</param>
        /// <param name="virtualHearingAid">
        /// The virtual hearing aid, used as a basis of state to restore
        /// to in supplemented states.
        /// </param>
        /// <param name="serializationOrchestrator">The serialization orchestrator.</param>
        /// <param name="electroAcousticModel">The electro acoustic model.</param>
        /// <param name="mecoFeaturePresets">The MECO feature presets.</param>
        /// <param name="ansiTestPresetIndex">Index of the Preset used for ANSI in Virtual Test Mode.</param>
        /// <param name="matrixDefiningParameterValuesProvider">Repository for matrix defining parameters.</param>
        /// <param name="supplementWithShipSettings">
        /// whether the aid state being restored to
        /// should be supplemented with real ship state, to be reverted to.
        /// </param>
        private static void ExitVirtualTestModeWithSupplementalParameters(
            VirtualFittingAidState aidState,
            IHearingAidController hearingAidController,
            IVirtualHearingAid virtualHearingAid,
            ISerializationOrchestrator serializationOrchestrator,
            IElectroAcousticModel electroAcousticModel,
            IFeaturePresetCollection<IMecoFeaturePreset> mecoFeaturePresets,
            int ansiTestPresetIndex,
            IMatrixDefiningParameterValuesProvider? matrixDefiningParameterValuesProvider,
            bool supplementWithShipSettings = false)
        {
            // Create an empty vh state if null
            // This is a last-ditch 'at all costs' scenario - it's not a big deal (user would still have committed) and
            // the hope is it recovers to a working state - albeit, with some small, currently perceived to be minor, consequences.
            if (aidState == null)
            {
                // A null state gets a new empty one that is filled entirely from shipping values.
                aidState = new VirtualFittingAidState();
                supplementWithShipSettings = true;
            }

            // This is an actual error state because of invalid state (all params positive etc)
            if (!aidState.AppearsValid)
            {
                // An invalid state is filled from shipping values too, but its own values are
                // still kept.
                supplementWithShipSettings = true;
            }

            // The OCL maxima are reset to the matrix maxima for the ANSI preset only, and only
            // when a provider exists.
            ResetOclThresholdMaxVals(
                matrixDefiningParameterValuesProvider,
                virtualHearingAid.HearingAidConfiguration,
                virtualHearingAid.FirmwareConfigurationVersion,
                mecoFeaturePresets,
                ansiTestPresetIndex);

            if (supplementWithShipSettings)
            {
                // Shipping values are added only for parameters the state does not already have.
                SupplementAidStateWithShippingSettings(aidState, electroAcousticModel, virtualHearingAid);
            }

            // Restoring the aid at this writes-only location
            if (aidState != null)
            {
                serializationOrchestrator.Deserialize(aidState.ToModeledValues(electroAcousticModel));
            }

            // The state is loaded into the serialization orchestrator a second time.
            serializationOrchestrator.Deserialize(aidState.ToModeledValues(electroAcousticModel));
        }

        /// <summary>
        /// Resets the OCL thresholds to their maximum values.
        /// </summary>
        /// <param name="matrixDefiningParameterValuesProvider">The provider of matrix-defining parameter values.</param>
        /// <param name="HaConfig">The aid's configuration.</param>
        /// <param name="FwConfigVersion">The aid's firmware configuration version.</param>
        /// <param name="mecoFeaturePresets">The aid's meco feature presets.</param>
        /// <param name="ansiTestPresetIndex">Index of the Preset used for ANSI in Virtual Test Mode.</param>
        private static void ResetOclThresholdMaxVals(
            IMatrixDefiningParameterValuesProvider? matrixDefiningParameterValuesProvider,
            IHearingAidConfiguration HaConfig,
            FirmwareConfigurationVersion FwConfigVersion,
            IFeaturePresetCollection<IMecoFeaturePreset> mecoFeaturePresets,
            int ansiTestPresetIndex)
        {
            if (matrixDefiningParameterValuesProvider != null)
            {
                var OclThresholdMaximumValues = matrixDefiningParameterValuesProvider.GetMaximumMaxOutputParameterValues(HaConfig, FwConfigVersion);
                mecoFeaturePresets[ansiTestPresetIndex].UpdateOclThresholdMaximumValues(OclThresholdMaximumValues);
            }
        }

        /// <summary>
        /// Sets the environment for fitting presets.
        /// </summary>
        /// <param name="environmentToSet">The environment to set.</param>
        /// <param name="presetConfiguration">The preset configuration.</param>
        /// <param name="environmentsFeaturePresets">Environmental features presets.</param>
        /// <param name="ignoredIndexes">[Optional] The presets indexes to ignore.</param>
        private static void SetEnvironmentForFittingPresets(
            EnvironmentName environmentToSet,
            IPresetConfiguration presetConfiguration,
            IFeaturePresetCollection<IEnvironmentsFeaturePreset> environmentsFeaturePresets,
            params int[] ignoredIndexes)
        {
            // Auto-streaming presets are left out as well as the ignored indexes.
            var presetIndexes = presetConfiguration.FittingPresets.Except(presetConfiguration.AutoStreamingPresets);
            IEnumerable<int> presetIndexesToChange = presetIndexes.Except(ignoredIndexes);

            foreach (int presetIndexToChange in presetIndexesToChange)
            {
                // The indexer throws if a fitting preset has no environments preset.
                environmentsFeaturePresets[presetIndexToChange].Environment.Position = environmentToSet;
            }
        }

        /// <summary>
        /// Re applies the user controls (that were possibly toggled by some instruments)
        /// </summary>
        /// <param name="userControlsFeature">The custom feature collection for the hearing aid.</param>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="firmwarePlatform">The firmware platform of the aid.</param>
        private static void ReApplyUserControls(IUserControlsFeature userControlsFeature, IHearingAidConfiguration hearingAidConfiguration, FirmwarePlatform firmwarePlatform)
        {
            if (userControlsFeature == null)
            {
                return;
            }

            // EEWS is checked before single switch, so an aid with both flags takes only this
            // branch.
            if (hearingAidConfiguration.CircuitConfiguration.SwitchType.HasFlag(SwitchType.Eews))
            {
                IGestureAdjustment shortPress = userControlsFeature.Gestures[UserControlGesture.GestureShortPress];
                bool earToEarSetting = shortPress.IsEarToEarSet();
                var oldUserControlFunction = shortPress.Position;

                // The short press is set to Disabled and then back so the binding is written
                // again.
                shortPress.TrySetPosition(UserControlFunction.Disabled);

                // /sw ANSI mode test seems to fail at checking for OnMin transitions of the memory parameter unless the clientpgmloaded turns off and then the aid is restarted as can be seen in the config of the POV here
                // loading the by restoring hte user func back on doesn't work in the current solution and fails to catch the memory switch in its OnMin position
                shortPress.TrySetPosition(oldUserControlFunction);
                // Set the Ear to Ear only if we have the adjustment currently (don't want to set it if we don'y have it)
                shortPress.EarToEarAdjustment?.TrySetPosition(earToEarSetting);
            }
            else if (hearingAidConfiguration.CircuitConfiguration.SwitchType.HasFlag(SwitchType.SingleSw))
            {
                // ode 284 false positive, it's not local to the SSI it's being returned to us from the gestures collection
                IGestureAdjustment gesturePiP = userControlsFeature.Gestures[UserControlGesture.GestureExtendedPress];

                // the protocol bypass for PIP is only avaliable on 2.3.x+
                // previously things would work fine because PIP was mapped to NoOP
                // when we didnt have the logic to keep any existing gestures bound to composite directions we don't know about for the bypass
                // instead we reset the PIP control for aids that don't have the bypass (or + 2.3.x), setting Ear To Ear false then resetting
                // ear to ear to true only once we're in the hardware specific process functions for switches that know how to ignore or accept it
                if (firmwarePlatform < FirmwarePlatform.PhoenixRev2 &&
                    gesturePiP.Position.IsBinauralCompositeDirection())
                {
                    gesturePiP.EarToEarAdjustment?.SetPositionEvenIfDisabled(false);
                    // Setting false then true forces the ear-to-ear setting to be written again.
                    gesturePiP.EarToEarAdjustment?.SetPositionEvenIfDisabled(true);
                }
            }
        }

        /// <summary>
        /// Adjusts the virtual hearing aid state so loss-of-matrix parameters will be restored to their shipping values.
        /// </summary>
        /// <param name="aidState">The <see cref="VirtualFittingAidState"/> that should be supplemented with shipping settings.</param>
        /// <param name="electroAcousticModel">The <see cref="IElectroAcousticModel"/> that should be supplemented with shipping settings.</param>
        /// <param name="virtualHearingAid">The <see cref="IVirtualHearingAid"/> that should be supplemented with shipping settings.</param>
        private static void SupplementAidStateWithShippingSettings(VirtualFittingAidState aidState, IElectroAcousticModel electroAcousticModel, IVirtualHearingAid virtualHearingAid)
        {
            // A null state cannot be supplemented, so it is rejected here.
            aidState.ThrowIfNull(nameof(aidState));
            VirtualFittingAidState shipSettings = AnsiTestService.GetShippingSettings(virtualHearingAid, virtualHearingAid.VirtualHearingAidCreationData.RepositoryContainer.GetRepository<IParameterSetProvider>(), electroAcousticModel);

            // Merge down the ship state items into the aid state if they're not defined in the vht state.
            // We don't want to overwite existing user settings.
            aidState.AddIfNotPresent(shipSettings);
        }

        /// <summary>
        /// Determines whether a preset index is telecoil.
        /// </summary>
        /// <param name="presetIndex">The preset index.</param>
        /// <returns>
        ///   <c>true</c> if presetIndex point to telecoil environment for <paramref name="presetIndex"/>; otherwise, <c>false</c>.
        /// </returns>
        private bool IsTelecoilPreset(int presetIndex)
        {
            // A missing environment counts as not telecoil.
            return _environmentsFeature.FeaturePresets[presetIndex].Environment?.Position == EnvironmentName.Telecoil;
        }

    }
}
