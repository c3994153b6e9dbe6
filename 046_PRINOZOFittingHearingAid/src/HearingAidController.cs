namespace PRINOZO.Fitting.HearingAid
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Common.ComponentFramework;
    using Common.ComponentFramework.Data;
    using Common.ComponentFramework.Utils;
    using Common.Definition.FirmwareStructures;
    using Common.Extensions.System;
    using Common.Logging;
    using Common.Parameters;
    using FCP.FirmwareControl;
    using FCP.FirmwareControl.Command_Discovery;
    using FCP.FirmwareServices.Acoustics.Parameters;
    using FCP.Parameters.Interfaces;
    using FCP.Protocols.Commands;
    using FCP.Protocols.Piccolo;
    using FCP.Protocols.Piccolo.Commands;
    using Services.Framework;
    using Services.Framework.Discovery;
    using TeldeLia.Definition.ProductStructures;
    using VirtualFitting.ComponentFramework.Data;
    using VirtualFitting.Features.CROS;
    using VirtualFitting.Features.Framework;
    using VirtualFitting.Features.Framework.Serialization;
    using VirtualFitting.Features.Framework.SwapFitMobilePresetChangesSuppression;
    using VirtualFitting.Features.Framework.MirrorChangesSuppression;
    using VirtualFitting.HearingAid;
    using VirtualFitting.Services.Framework;
    using Nito.AsyncEx;

    /// <summary>
    /// A Controller providing one interface to manipulate a Virtual or Live hearing aid.
    /// </summary>
    public class HearingAidController : IHearingAidController, IComponentContainer, IDisposable, ICorrectingParametersReadFromAidMonitor
    {
        private IRefreshMemoryCommand _refreshMemoryCommand;

        private readonly ICategorizedLogger _categorizedLogger;
        private readonly DependencyResolvingContainer _fittingServicesContainer;
        private readonly IReadOnlyCollection<IParameterTransformingFittingService> _parameterTransformers;

        private IAcousticParameterAccess _acousticParameterAccess;
        private IDigitalParameterAccess _digitalParameterAccess;

        /// <inheritdoc cref="IHearingAidController.FeatureStateChanged" />
        public event EventHandler FeatureStateChanged;

        #region Fields

        private ReadOnlyModeledInstrumentValues _pendingParameterValues = new ReadOnlyModeledInstrumentValues();
        private readonly object _pendingParameterValuesLock = new object();
        private readonly AsyncLock _commitAsyncLock = new AsyncLock();

        #endregion

        #region Constructors
        /// <summary>
        /// Creates an <see cref="HearingAidController" /> instance with a simulated fit.
        /// </summary>
        /// <param name="virtualHearingAid">The virtual part of this hearing aid.</param>
        /// <param name="fittingServiceDiscoveryMechanism">Discovery Mechanism to find the Fitting Services at runtime.</param>
        /// <param name="patientData">patient data</param>
        /// <param name="targetPreferences">target preference data</param>
        /// <param name="firmwareControl">The <see cref="IFirmwareControl"/> is used to communicate and control a physical piece of hardware.</param>
        /// <param name="logger">Optional logger for any processes and operations executed by this service.</param>
        /// <param name="creationData">transport members to be added to the components list</param>
        internal HearingAidController(
            IVirtualHearingAid virtualHearingAid, 
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism, 
            INotifyingPatientData patientData, 
            INotifyingTargetPreferences targetPreferences,
            IFirmwareControl firmwareControl = null, 
            Logger logger = null,
            HearingAidControllerCreationData creationData = null)
        {
            logger = logger ?? Logger.Common();
            _categorizedLogger = logger.BindCategory(this);

            VirtualHearingAid = virtualHearingAid.ThrowIfNull("virtualHearingAid");
            FirmwareControl = firmwareControl;

            // Subscribed before the fitting services are created so serialized values raised
            // during their setup reach the pending set; Dispose removes this handler.
            VirtualHearingAid.SerializationOrchestrator.SerializationTransactionCompleted += OnSerializationTransactionCompleted;

            IParameterMetadataProvider parameterAvailabilityProvider = FirmwareControl?.GetComponent<IParameterMetadataProvider>();
            FittingServiceFactoryContext fittingServiceFactoryContext = CreateFittingServiceFactoryContext(virtualHearingAid.HearingAidConfiguration, 
                                                                                                            virtualHearingAid.GetCrosDeviceType(), 
                                                                                                            virtualHearingAid.FirmwareConfigurationVersion,
                                                                                                            parameterAvailabilityProvider,
                                                                                                            logger,
                                                                                                            firmwareControl);
            // Materialized once so the same service instances go to both the transformer list and
            // the container.
            IReadOnlyCollection<IFittingService> fittingServices = CreateFittingServices(fittingServiceDiscoveryMechanism, fittingServiceFactoryContext).AsReadOnlyCollection();
            _parameterTransformers = fittingServices.OfType<IParameterTransformingFittingService>().AsReadOnlyCollection();

            // In a live fit all firmware components are offered as dependencies first, then the
            // virtual aid parts, features, services and repository entries follow.
            IList<object> dependencyComponents = IsLiveFitting ? FirmwareControl.GetComponentsOfType<object>().ToList() : new List<object>();
            dependencyComponents = dependencyComponents.Concat(new List<object>
            {
                VirtualHearingAid.SerializationOrchestrator,
                VirtualHearingAid.HearingAidConfiguration,
                VirtualHearingAid.FirmwareConfigurationVersion,
                VirtualHearingAid.VirtualHearingAidCreationData,
                patientData,
                targetPreferences,
                virtualHearingAid.GetComponent<IApplicationCache>(),
                virtualHearingAid.GetComponent<ISwapFitMobilePresetChangesSuppressor>(),
                virtualHearingAid.GetComponent<IMirrorChangesSuppressor>(),
                VirtualHearingAid.PresetConfiguration,
                this
            }).Concat(VirtualHearingAid.GetComponentsOfType<IFeature>())
                .Concat(VirtualHearingAid.GetComponentsOfType<IVirtualFittingService>())
                .Concat(VirtualHearingAid.VirtualHearingAidCreationData.RepositoryContainer)
                .ToList();

            // Optional pieces are only added when present, so services needing them fail to
            // resolve instead of receiving null.
            if (VirtualHearingAid.ElectroAcousticModel != null)
            {
                dependencyComponents.Add(VirtualHearingAid.ElectroAcousticModel);
            }

            if (creationData != null)
            {
                dependencyComponents.Add(creationData);
            }
            var fittingFormulaOptions = virtualHearingAid.GetComponent<IFittingFormulaOptions>();
            if (fittingFormulaOptions != null)
            {
                dependencyComponents.Add(fittingFormulaOptions);
            }

            _fittingServicesContainer = new DependencyResolvingContainer(fittingServices, dependencyComponents,
                                                                         categorizedLogger: _categorizedLogger);
        }

        /// <summary>
        /// Creates an <see cref="HearingAidController" /> instance with a live fit, reading any pending parameters values from the device.
        /// </summary>
        /// <param name="firmwareControl">The <see cref="IFirmwareControl"/> is used to control a physical piece of hardware.</param>
        /// <param name="virtualHearingAid">The virtual part of this hearing aid.</param>
        /// <param name="pendingParameterValues">Parameter parameter values.</param>
        /// <param name="fittingServiceDiscoveryMechanism">DiscoveryMechanism to find assemblies containing FittingServices</param>
        /// <param name="patientData">Patient data</param>
        /// <param name="targetPreferences">Target preferences</param>
        /// <param name="modelDependentComponentDiscoveryMechanism">DiscoveryMechanism to find assemblies containing Model dependent assemblies</param>
        /// <param name="logger">Optional logger for any processes and operations executed by this service.</param>
        /// <param name="creationData">Additional transport members to be added to the components list</param>
        /// <param name="notifyServicesAboutCorrectingParameters">Flag to notify the IGainCorrectionService</param>
        /// <param name="shouldAutoCommitInitialChanges">Flag to have controller automatically commit initial feature state changes.</param>
        internal HearingAidController(IFirmwareControl firmwareControl, IVirtualHearingAid virtualHearingAid,
                                      ReadOnlyModeledInstrumentValues pendingParameterValues,
                                      FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism,
                                      INotifyingPatientData patientData, INotifyingTargetPreferences targetPreferences,
                                      ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext>
                                          modelDependentComponentDiscoveryMechanism,
                                      Logger logger, HearingAidControllerCreationData creationData,
                                      bool notifyServicesAboutCorrectingParameters,
                                      bool shouldAutoCommitInitialChanges = true)
            : this(virtualHearingAid, fittingServiceDiscoveryMechanism, patientData, targetPreferences, firmwareControl, logger, creationData)
        {
            // Starts from the passed set and merges in values serialized during the chained
            // constructor; a null argument starts from an empty set so commits have something to check.
            lock (_pendingParameterValuesLock)
            {
                ReadOnlyModeledInstrumentValues collectedDuringSetup = _pendingParameterValues;
                _pendingParameterValues = pendingParameterValues ?? new ReadOnlyModeledInstrumentValues();
                foreach (var parameter in collectedDuringSetup)
                {
                    _pendingParameterValues[parameter.Key] = parameter.Value;
                }
            }
            if (VirtualHearingAid.ElectroAcousticModel != null)
            {
                // Runs after the chained constructor has already built the fitting services, so
                // those services were created before the model-dependent components were added to
                // FirmwareControl.
                FirmwareControl.SetModelAndAppendModelDependentComponents(VirtualHearingAid.ElectroAcousticModel, modelDependentComponentDiscoveryMechanism);
            }

            if (shouldAutoCommitInitialChanges)
            {
                // The flag is true only during this initial commit and is reset in finally, so it
                // never stays set when the commit throws.
                AreCorrectingParametersReadFromAid = notifyServicesAboutCorrectingParameters;
                try
                {
                    // The constructor blocks on the async commit. makeActive is false, so the
                    // initial values are written but no memory refresh or volume change runs here.
                    CommitFeatureChangesAsync(makeActive: false, changeVolumeToDefaultLevel: true).AwaitSynchronously();
                }
                finally
                {
                    AreCorrectingParametersReadFromAid = false;
                }
            }

        }

        /// <summary>  
        /// Creates the fitting services found by the discovery mechanism.  
        /// </summary>  
        /// <param name="fittingServiceDiscoveryMechanism">Mechanism to use for discovering FittingServices</param>
        /// <param name="serviceFactoryContext">Context (data) used by factory to create service</param>  
        /// <returns>List of Instantiated FittingServices</returns>  
        private static IEnumerable<IFittingService> CreateFittingServices(FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism,
                                                                             FittingServiceFactoryContext serviceFactoryContext)
        {
            // A null mechanism falls back to reflection-based discovery. Factories that return
            // something other than IFittingService are silently dropped by OfType.
            fittingServiceDiscoveryMechanism = fittingServiceDiscoveryMechanism ?? new ReflectionFittingServiceDiscoveryMechanism();
            return fittingServiceDiscoveryMechanism.SupportedComponentFactories(serviceFactoryContext).Select
                (
                    f => f.CreateComponent(serviceFactoryContext)
                )
                .OfType<IFittingService>();
        }

        private FittingServiceFactoryContext CreateFittingServiceFactoryContext(
            IHearingAidConfiguration hearingAidConfiguration, CrosDeviceType crosDeviceType,
            FirmwareConfigurationVersion fwConfig, IParameterMetadataProvider parameterAvailabilityProvider,
            Logger logger, IFirmwareControl firmwareControl = null)
        {
            return new FittingServiceFactoryContext(
                hearingAidConfiguration, fwConfig, parameterAvailabilityProvider, VirtualHearingAid.PresetConfiguration,
                VirtualHearingAid.ChannelConfiguration, VirtualHearingAid.GetComponentsOfType<IVirtualFittingService>(),
                VirtualHearingAid.GetComponentsOfType<IFeature>(), VirtualHearingAid.VirtualHearingAidCreationData.ServiceDataDictionary,
                VirtualHearingAid, logger, firmwareControl?.Protocol as IPiccoloProtocol);
        }
        #endregion
        #region Accessors

        /// <summary>
        /// Accessors to the Acoustic Feature Parameters
        /// </summary>
        private IAcousticParameterAccess AcousticParameterAccess
        {
            // Resolved on first use and cached; in a simulated fit FirmwareControl is null, so
            // these accessors can only be used in a live fit.
            get { return _acousticParameterAccess ?? (_acousticParameterAccess = FirmwareControl.GetComponent<IAcousticParameterAccess>()); }
        }
        private IDigitalParameterAccess DigitalParameterAccess
        {
            get { return _digitalParameterAccess ?? (_digitalParameterAccess = FirmwareControl.GetComponent<IDigitalParameterAccess>()); }
        }
        private IRefreshMemoryCommand RefreshMemoryCommand
        {
            // Unlike the other accessors, a missing component throws here on first use instead of
            // leaving null behind.
            get
            {
                if (_refreshMemoryCommand == null)
                {
                    _refreshMemoryCommand = FirmwareControl.GetComponent<IRefreshMemoryCommand>();
                    if (_refreshMemoryCommand == null)
                    {
                        throw new InvalidOperationException(
                            $"Cannot find the {nameof(IRefreshMemoryCommand)} inside of {nameof(FirmwareControl)}. You probably need to include a Factory which creates this component.");
                    }
                }
                return _refreshMemoryCommand;
            }
        }
        /// <summary>
        /// Gets the <see cref="IVirtualHearingAid" /> instance that this instance was created with.
        /// </summary>
        public IVirtualHearingAid VirtualHearingAid { get; }

        /// <summary>
        /// Gets the <see cref="IFirmwareControl"/> instance that was passed into the creating factory.
        /// </summary>
        /// <value>Instance of <see cref="IFirmwareControl"/> instance that this instance was created with.</value>
        public IFirmwareControl FirmwareControl { get; }

        /// <inheritdoc cref="IHearingAidController.IsSimulated" />
        [Obsolete("Please use the IsLiveFitting property instead (and reverse your logic).", true)]
        public bool IsSimulated
        {
            get { return FirmwareControl == null; }
        }

        /// <inheritdoc cref="IHearingAidController.IsLiveFitting" />
        public bool IsLiveFitting
        {
            get { return FirmwareControl != null; }
        }

        /// <inheritdoc cref="IHearingAidController.FirmwareUpdateFailed" />
        public bool FirmwareUpdateFailed { get; }


        #endregion

        #region FeatureManager functionality (non Feature Specific)

        /// <summary>
        /// Gets the implementation of a component of the given type.
        /// </summary>
        /// <typeparam name="T">The type to search for, will use this type
        /// as a factory key.</typeparam>
        /// <returns><c>null</c> if not found, otherwise the found
        /// component.</returns>
        public T GetComponent<T>() where T : class
        {
            // Lookup order is virtual aid, then firmware control, then fitting services; the first
            // non-null hit wins, so a type present in more than one place resolves to the virtual
            // aid's instance.
            T component = VirtualHearingAid.GetComponent<T>();
            if (component == null)
            {
                component = FirmwareControl?.GetComponent<T>() ?? default(T);
                if (component == null)
                {
                    component = _fittingServicesContainer.GetComponent<T>();
                }
            }

            return component;
        }

        /// <summary>
        /// Gets all components of the given type.
        /// </summary>
        /// <typeparam name="T">The type of the component to look for.</typeparam>
        /// <returns>All components of the specified type.</returns>
        public IEnumerable<T> GetComponentsOfType<T>() where T : class
        {
            // No deduplication: an object registered in several sources is returned once per
            // source.
            return VirtualHearingAid.GetComponentsOfType<T>()
                .Concat(FirmwareControl?.GetComponentsOfType<T>() ?? Enumerable.Empty<T>())
                .Concat(_fittingServicesContainer.GetAvailableComponents().OfType<T>());
        }


        /// <summary>
        /// All supported and F2D supported components
        /// </summary>
        public IEnumerable<string> AvailableComponents
        {
            get
            {
                return VirtualHearingAid.AvailableComponents
                    .Concat(FirmwareControl?.AvailableComponents ?? Enumerable.Empty<string>())
                    .Concat(_fittingServicesContainer.GetAvailableComponentNames());
            }
        }

        /// <summary>
        /// Checks whether a component is supported by the virtual hearing aid, the firmware control
        /// or the fitting services of this controller.
        /// </summary>
        /// <typeparam name="T">Type of component for which to check support.</typeparam>
        /// <param name="includeHidden">If <c>true</c>, the check for support will also consider hidden components.</param>
        /// <returns>
        /// True if the component is supported, false otherwise.
        /// </returns>
        public bool IsComponentSupported<T>(bool includeHidden = false) where T : class
        {
            return VirtualHearingAid.IsComponentSupported<T>(includeHidden)
                || (FirmwareControl?.IsComponentSupported<T>(includeHidden) ?? false)
                || _fittingServicesContainer.Contains<T>(includeHidden);
        }

        /// <summary>
        /// Variant of <see cref="IsComponentSupported{T}(bool)"/> taking the component type as an argument.
        /// </summary>
        /// <param name="componentType">Type of component for which to check support.</param>
        /// <param name="includeHidden">If <c>true</c>, the check for support will also consider hidden components.</param>
        /// <returns>
        /// True if the component is supported, false otherwise.
        /// </returns>
        public bool IsComponentSupported(Type componentType, bool includeHidden = false)
        {
            return VirtualHearingAid.IsComponentSupported(componentType, includeHidden)
                || (FirmwareControl?.IsComponentSupported(componentType, includeHidden) ?? false)
                || _fittingServicesContainer.Contains(componentType, includeHidden);
        }

        /// <summary>
        /// Checks whether the component container can fulfill a particular requested type.
        /// </summary>
        /// <param name="typeNeedingDependencies">Type of component that has dependencies.</param>
        /// <returns>True if the container can fulfill dependencies, false otherwise.</returns>
        public bool CanFulfillDependencies(Type typeNeedingDependencies)
        {
            return VirtualHearingAid.CanFulfillDependencies(typeNeedingDependencies)
                || (FirmwareControl?.CanFulfillDependencies(typeNeedingDependencies) ?? false)
                || _fittingServicesContainer.CanFulfillDependencies(typeNeedingDependencies);
        }

        #endregion

        #region FeatureManager functionality (Feature Specific)

        /// <summary>
        /// Provides access to pending parameter values collection
        /// </summary>
        public ReadOnlyModeledInstrumentValues GetPendingParameterValues()
        {
            lock (_pendingParameterValuesLock)
            {
                // Returns a copy under the lock, so callers can enumerate it while serialization
                // keeps adding values.
                return new ReadOnlyModeledInstrumentValues(_pendingParameterValues);
            }
        }

        /// <summary>
        /// Serializes the given device data into the given <paramref name="instrumentValues"/>.  The '<paramref name="instrumentValues"/>' is then 
        /// serialized to the device for device control
        /// </summary>
        /// <param name="instrumentValues">The instrument values to be serialized.</param>
        private void SerializeToDeviceBuffer(ReadOnlyModeledInstrumentValues instrumentValues)
        {
            // Null or empty input writes nothing; this matters because transformers may return an
            // emptied set.
            if (instrumentValues == null || !instrumentValues.Any())
            {
                return;
            }

            if (VirtualHearingAid.ElectroAcousticModel == null)
            {
                DigitalParameterAccess.WriteValues(instrumentValues.ToDigitalValues());
            }
            else
            {
                AcousticParameterAccess.WriteValues(instrumentValues);
            }
        }

        /// <summary>
        /// Event raised on serialization to buffer or reading from aid (for serializing additional models without third party control).
        /// </summary>
        /// <param name="sender">Context instance raising the event.</param>
        /// <param name="e">Serialized arguments providing buffer.</param>
        private void OnSerializationTransactionCompleted(object sender, SerializationEventArgs e)
        {
            // In a simulated fit nothing is collected, but FeatureStateChanged is still raised
            // below.
            if (FirmwareControl != null)
            {
                // Keys in ParametersToExcludeFromWritingToLiveDevice are skipped; a null exclusion
                // set excludes nothing.
                IEnumerable<KeyValuePair<ParameterIdentifier, object>> parametersToWriteToLiveDevice
                    = (from data in e.SerializedData
                       where !(e.ParametersToExcludeFromWritingToLiveDevice?.Contains(data.Key) ?? false)
                       select data);

                // A later serialization of the same key overwrites the pending value, so only the
                // latest value per parameter is committed.
                lock (_pendingParameterValuesLock)
                {
                    //Add parameters from serialized data to parameters that need to be written to the device. 
                    foreach (var parameter in parametersToWriteToLiveDevice)
                    {
                        _pendingParameterValues[parameter.Key] = parameter.Value;
                    }
                }
            }
            FeatureStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// - Given <paramref name="changeVolumeToDefaultLevel"/> Takes changes that have persisted in a Commit Bucket and sees them properly set on the aid
        /// - Given <paramref name="makeActive"/> Causes the hearing aid to truly "make active" these changes.
        /// </summary>
        /// <param name="makeActive">TRUE to make changes active after commiting them.</param>
        /// <param name="changeVolumeToDefaultLevel">TRUE to change the volume to the default volume value (after computation)</param>
        /// <returns>Awaitable Task</returns>
        public async Task CommitFeatureChangesAsync(bool makeActive, bool changeVolumeToDefaultLevel)
        {
            if (!IsLiveFitting)
            {
                throw new InvalidOperationException(
                    "Cannot commit changes to an aid because this is not a live fitting.");
            }

            // Only one commit runs at a time, so a second caller waits here instead of
            // interleaving its writes. This is a separate lock from _pendingParameterValuesLock:
            // serialization events can keep adding pending values while a commit awaits the
            // device.
            using (await _commitAsyncLock.LockAsync().ConfigureAwait(false))
            {
                // This check reads the pending set without _pendingParameterValuesLock. An empty
                // set returns before any transformer, listener or refresh runs, so makeActive has
                // no effect when nothing is pending.
                if (_pendingParameterValues == null || _pendingParameterValues.Count == 0)
                {
                    return; // nothing to do
                }

                _categorizedLogger.Debug("Committing " + _pendingParameterValues.Count + " parameter(s) to Live aid");
                ReadOnlyModeledInstrumentValues valuesWeAreWriting;
                // Swap the pending set for a fresh one under the lock so that values serialized
                // during the write land in the new set and go out with the next commit, not this
                // one.
                lock (_pendingParameterValuesLock)
                {
                    valuesWeAreWriting = _pendingParameterValues;
                    _pendingParameterValues = new ReadOnlyModeledInstrumentValues();
                }


                //Transforming the parameters, if there are needs to do that
                //(fittingService should implement IParameterTransformingFittingService interface).
                foreach (var parameterTransformer in _parameterTransformers)
                {
                    valuesWeAreWriting = parameterTransformer.TransformParameters(valuesWeAreWriting);
                }

                // Notify the listeners about the values that are about to be committed.
                await _fittingServicesContainer.GetAvailableComponents().OfType<ICommitFeatureChangesListener>().ProcessSortableTypesAsync
                    (async commitFeatureChangesListener =>
                        await commitFeatureChangesListener.OnCommitingFeatureChangesAsync(valuesWeAreWriting).ConfigureAwait(false)
                    ).ConfigureAwait(false);

                // The write mode follows ElectroAcousticModel: with no model the values go in as
                // digital values, otherwise as acoustic values. CommitWrites below uses the same
                // branch so both steps hit one access object.
                SerializeToDeviceBuffer(valuesWeAreWriting);

                try
                {
                    if (VirtualHearingAid.ElectroAcousticModel == null)
                    {
                        await Task.Run(() => DigitalParameterAccess.CommitWrites(true)).ConfigureAwait(false);
                    }
                    else
                    {
                        await Task.Run(() => AcousticParameterAccess.CommitWrites(true)).ConfigureAwait(false);
                    }
                }
                catch
                {
                    // On a failed device write, put the taken values back so a later commit
                    // retries them. A key already present was serialized during this attempt and
                    // is newer, so it is kept and the older value is dropped.
                    lock (_pendingParameterValuesLock)
                    {
                        foreach (var parameterValue in valuesWeAreWriting)
                        {
                            if (!_pendingParameterValues.ContainsKey(parameterValue.Key))
                            {
                                _pendingParameterValues.Add(parameterValue);
                            }
                        }
                    }
                    // Rethrow after restoring, so the caller still sees the failure and the
                    // refresh steps below never run on a partial write.
                    throw;
                }

                // Without makeActive, values are written and committed but the memory is not
                // refreshed, so volume is left untouched even when changeVolumeToDefaultLevel is
                // true.
                if (!makeActive) return;

                if (FirmwareControl.Piccolo != null)
                {
                    var piccolo = FirmwareControl.Piccolo;


                    if (changeVolumeToDefaultLevel)
                    {
                        // The current-memory refresh carries the volume reset and runs together
                        // with the all-contexts refresh in one ExecuteCommandsAsync call.
                        var refreshContextsCommand = piccolo.VirtualCommands.RefreshMemory.CreateRefreshCurrentMemoryCommand(VolumeResetOption.ForceResetLevel);
                        var refreshAllContextsCommand = piccolo.Services.Programming.Lpi.RefreshContextsV1.CreateRefreshAllContextsCommand();

                        await piccolo.CommandProcessor.ExecuteCommandsAsync(
                            refreshContextsCommand,
                            refreshAllContextsCommand).ConfigureAwait(false);
                    }
                    else
                    {
                        await piccolo.Services.Programming.Lpi.RefreshContextsV1.RefreshAllContextsAsync().ConfigureAwait(false);
                    }
                }
                else
                {
                    // Without Piccolo, only the current memory is refreshed, and the volume choice
                    // is passed as an option instead of picking between two command sets.
                    VolumeResetOption volumeResetOption =
                        changeVolumeToDefaultLevel ? VolumeResetOption.ForceResetLevel : VolumeResetOption.ForceMaintainLevel;
                    await RefreshMemoryCommand.RefreshCurrentMemoryAsync(volumeResetOption).ConfigureAwait(false);
                }
            }
        }
        #endregion
        #region IDisposable

        /// <summary>
        /// Disposes all the resources in this Hearing Aid Controller.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes all the resources in this Hearing Aid Controller.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c>, it is being called by
        /// Dispose. Otherwise it is being called by the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Components of the firmware control are disposed by the firmware control itself
                IEnumerable<IDisposable> componentsDisposedByFirmwareControl = FirmwareControl?.GetComponentsOfType<IDisposable>();
                // The firmware control's own disposables are excluded because
                // FirmwareControl.Dispose releases them. The Except query is deferred and only
                // runs in the loop below, after FirmwareControl has been disposed.
                IEnumerable<IDisposable> remainingDisposableComponents = GetComponentsOfType<IDisposable>().Except(componentsDisposedByFirmwareControl ?? Array.Empty<IDisposable>());

                FirmwareControl?.Dispose();

                foreach (IDisposable disposable in remainingDisposableComponents)
                {
                    disposable.Dispose();
                }

                // Unsubscribe from event subscriptions.
                VirtualHearingAid.SerializationOrchestrator.SerializationTransactionCompleted -= OnSerializationTransactionCompleted;
            }
        }

        #endregion
        /// <inheritdoc />
        /// <summary>
        /// [True/False] Specifies whether the correcting parameters are read from an aid.
        /// </summary>
        public bool AreCorrectingParametersReadFromAid { get; private set; }
    }
}
