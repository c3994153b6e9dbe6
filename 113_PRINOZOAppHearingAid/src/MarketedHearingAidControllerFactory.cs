using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.Framework.Discovery;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using System;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using PRINOZO.VirtualFitting.HearingAid.Factory.Sessions;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid
{
  /// <summary>
  ///   A mechanism for creating MarketedHearingAidControllers in various ways.
  /// </summary>
  public class MarketedHearingAidControllerFactory : IMarketedHearingAidControllerFactory
  {
    /// <summary>
    ///   Creates a hearing aid controller that is ready for fitting for an instrument already connected to a firmware control.
    /// </summary>
    /// 
    /// <remarks>
    ///   This will lazily connect to the device. You will need to connect to the device and provide it any upfront communication that is needed.
    /// </remarks>
    ///
    /// <param name="firmwareControl">
    ///   The connection to the device to fit.
    /// </param>
    /// <param name="virtualHearingAid">
    ///   The virtual hearing aid to use as the basis for this controller.
    /// </param>
    /// <param name="pendingParameterValues">
    ///   The cached parameter values that are pending fitting.
    /// </param>
    /// <param name="patientData">
    ///   The patient data to use.
    /// </param>
    /// <param name="targetPreferences">
    ///   The target preferences to use.
    /// </param>
    /// <param name="fittingServiceDiscoveryMechanism">
    ///   The fitting service discovery mechanism.
    /// </param>
    /// <param name="modelDependentComponentDiscoveryMechanism">
    ///   The model dependent component discovery mechanism.
    ///   This delegate should already be configured to point towards an appropriate <see cref="ModelDependentDeviceContext" />
    ///   but this should not generally be necessary. The other overloads clearly demonstrate how that should be done.
    /// </param>
    /// <param name="logger">
    ///   The logger to use for output.
    /// </param>
    /// <param name="failureRecoveryFittingServiceDiscoveryMechanism">
    ///   A fitting service discovery mechanism that is used during some fitting failure recovery operations.
    /// </param>
    /// <param name="shouldAutoCommitInitialChanges">
    ///   Pass false to disable the implicit commit of all initial parameter values that are necessary to open a new fitting session.
    /// </param>
    /// <returns>
    ///   An instance of a hearing aid controller that is ready for fitting or open for fitting for an instrument connected to the
    ///   given firmware control.
    /// </returns>
    public IMarketedHearingAidController CreateForLiveAid(
      IFirmwareControl firmwareControl,
      IVirtualHearingAid virtualHearingAid,
      ReadOnlyModeledInstrumentValues pendingParameterValues,
      IPatientData patientData,
      ITargetPreferences targetPreferences,
      FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = default,
      ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = default,
      Logger logger = default,
      FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = default,
      bool shouldAutoCommitInitialChanges = true)
    {
      // Only these two arguments are checked here; the rest, including a null patient data, target
      // preferences or pending values, are handed on unchecked to the common factory, and omitted
      // discovery mechanisms and logger arrive there as null.
      firmwareControl.ThrowIfNull(nameof(firmwareControl));
      virtualHearingAid.ThrowIfNull(nameof(virtualHearingAid));

      // The configuration key is read from the device before the controller is built, so a
      // firmware control without an IHearingAidConfigurationAccess component fails with
      // InvalidOperationException and no virtual hearing aid work is started.
      var marketedHearingAidConfigurationKey = GetMarketedHearingAidConfigurationKey(firmwareControl);

      // The marketed controller wraps the common controller through a provider and pairs it with
      // the key read from the device; the same logger goes to both layers, so output from each
      // lands in one place.
      return new MarketedHearingAidController(
        new HearingAidControllerProvider(
          HearingAidControllerFactory.Common.CreateForLiveAid(
            firmwareControl,
            virtualHearingAid,
            pendingParameterValues,
            patientData,
            targetPreferences,
            fittingServiceDiscoveryMechanism,
            modelDependentComponentDiscoveryMechanism,
            logger,
            failureRecoveryFittingServiceDiscoveryMechanism,
            shouldAutoCommitInitialChanges)),
        marketedHearingAidConfigurationKey,
        logger);
    }

    /// <summary>
    ///   Creates a hearing aid controller that is ready for fitting for an instrument already connected to a firmware control.
    /// </summary>
    /// 
    /// <remarks>
    ///   This will lazily connect to the device. You will need to connect to the device and provide it any upfront communication that is needed.
    /// </remarks>
    ///
    /// <param name="firmwareControl">
    ///   The connection to the device to fit.
    /// </param>
    /// <param name="virtualHearingAidFactory">
    ///   The factory to use for creating a virtual hearing aid.
    /// </param>
    /// <param name="patientData">
    ///   The patient data to use.
    /// </param>
    /// <param name="targetPreferences">
    ///   The target preferences to use.
    /// </param>
    /// <param name="fittingServiceDiscoveryMechanism">
    ///   The fitting service discovery mechanism.
    /// </param>
    /// <param name="modelDependentComponentDiscoveryMechanism">
    ///   The model dependent component discovery mechanism.
    ///   This delegate should already be configured to point towards an appropriate <see cref="ModelDependentDeviceContext" />
    ///   but this should not generally be necessary. The other overloads clearly demonstrate how that should be done.
    /// </param>
    /// <param name="logger">
    ///   The logger to use for output.
    /// </param>
    /// <param name="initialParameterValueProvider">
    ///   The provider of initial parameter values to use for the newly created virtual hearing aid.
    /// </param>
    /// <param name="failureRecoveryFittingServiceDiscoveryMechanism">
    ///   A fitting service discovery mechanism that is used during some fitting failure recovery operations.
    /// </param>
    /// <param name="ignoreParameterValueCorrections">
    ///   Whether virtual parameters should be automatically corrected until they are consistent with the instrument.
    /// </param>
    /// <param name="shouldAutoCommitInitialChanges">
    ///   Pass false to disable the implicit commit of all initial parameter values that are necessary to open a new fitting session.
    /// </param>
    /// <returns>
    ///   An instance of a hearing aid controller that is ready for fitting or open for fitting for an instrument connected to the
    ///   given firmware control.
    /// </returns>
    public IMarketedHearingAidController CreateForLiveAid(
      IFirmwareControl firmwareControl,
      IVirtualHearingAidFactory virtualHearingAidFactory,
      IPatientData patientData,
      ITargetPreferences targetPreferences,
      FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = default,
      ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = default,
      Logger logger = default,
      IInitialParameterValueProvider initialParameterValueProvider = default,
      FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = default,
      bool ignoreParameterValueCorrections = false,
      bool shouldAutoCommitInitialChanges = true)
    {
      // As in the other live overloads, only the connection and the factory are required; the
      // initial value provider and recovery mechanism may stay null and are passed on unchanged.
      firmwareControl.ThrowIfNull(nameof(firmwareControl));
      virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

      // The key comes from the live device rather than from the caller, so the product
      // configuration always matches the instrument actually connected.
      var marketedHearingAidConfigurationKey = GetMarketedHearingAidConfigurationKey(firmwareControl);

      return new MarketedHearingAidController(
        new HearingAidControllerProvider(
          HearingAidControllerFactory.Common.CreateForLiveAid(
            firmwareControl,
            virtualHearingAidFactory,
            patientData,
            targetPreferences,
            fittingServiceDiscoveryMechanism,
            modelDependentComponentDiscoveryMechanism,
            logger,
            initialParameterValueProvider,
            failureRecoveryFittingServiceDiscoveryMechanism,
            ignoreParameterValueCorrections,
            shouldAutoCommitInitialChanges)),
        marketedHearingAidConfigurationKey,
        logger);
    }

    /// <summary>
    ///   Creates a hearing aid controller that is ready for fitting for an instrument already connected to a firmware control.
    /// </summary>
    /// 
    /// <remarks>
    ///   This will lazily connect to the device. You will need to connect to the device and provide it any upfront communication that is needed.
    /// </remarks>
    /// 
    /// <param name="serializedVirtualHearingAid">
    ///   A serialized wrapper containing all settings needed for the new virtual hearing aid including any global and model
    ///   specific settings. This will be automatically deserialized.
    /// </param>
    /// <param name="firmwareControl">
    ///   The connection to the device to start fitting.
    /// </param>
    /// <param name="virtualHearingAidFactory">
    ///   The factory to use for creating a virtual hearing aid.
    /// </param>
    /// <param name="patientData">
    ///   The patient data to use.
    /// </param>
    /// <param name="targetPreferences">
    ///   The target preferences to use.
    /// </param>
    /// <param name="fittingServiceDiscoveryMechanism">
    ///   The fitting service discovery mechanism.
    /// </param>
    /// <param name="modelDependentComponentDiscoveryMechanism">
    ///   The model dependent component discovery mechanism.
    ///   This delegate should already be configured to point towards an appropriate <see cref="ModelDependentDeviceContext" />
    ///   but this should not generally be necessary. The other overloads clearly demonstrate how that should be done.
    /// </param>
    /// <param name="logger">
    ///   The logger to use for output.
    /// </param>
    /// <param name="serializerOverride">
    ///   The serializer to use when deserializing the virtual instrument.
    /// </param>
    /// <param name="failureRecoveryFittingServiceDiscoveryMechanism">
    ///   A fitting service discovery mechanism that is used during some fitting failure recovery operations.
    /// </param>
    /// <returns>
    ///   An instance of a hearing aid controller that is ready for fitting for an instrument connected to the given firmware
    ///   control.
    /// </returns>
    public IMarketedHearingAidController CreateForLiveAid(
      string serializedVirtualHearingAid,
      IFirmwareControl firmwareControl,
      IVirtualHearingAidFactory virtualHearingAidFactory,
      IPatientData patientData,
      ITargetPreferences targetPreferences,
      FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = default,
      ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = default,
      Logger logger = default,
      ISerializer<IVirtualHearingAid> serializerOverride = default,
      FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = default)
    {
      firmwareControl.ThrowIfNull(nameof(firmwareControl));
      virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));
      // A null, empty or whitespace-only session string is rejected here, before the device is
      // queried for its configuration key, so a bad argument never causes device traffic.
      serializedVirtualHearingAid.ThrowIfNullOrWhiteSpace(nameof(serializedVirtualHearingAid));

      // The saved session carries no key in this overload; the one read from the connected device
      // is what the controller is tied to, even if the session came from a different product.
      var marketedHearingAidConfigurationKey = GetMarketedHearingAidConfigurationKey(firmwareControl);

      return new MarketedHearingAidController(
        new HearingAidControllerProvider(
          HearingAidControllerFactory.Common.CreateForLiveAid(
            serializedVirtualHearingAid,
            firmwareControl,
            virtualHearingAidFactory,
            patientData,
            targetPreferences,
            fittingServiceDiscoveryMechanism,
            modelDependentComponentDiscoveryMechanism,
            logger,
            serializerOverride,
            failureRecoveryFittingServiceDiscoveryMechanism)),
        marketedHearingAidConfigurationKey,
        logger);
    }

    /// <summary>
    ///   Creates a hearing aid controller that is ready for fitting for an instrument already connected to a firmware control.
    /// </summary>
    /// 
    /// 
    /// <remarks>
    ///   This will lazily connect to the device. You will need to connect to the device and provide it any upfront communication that is needed.
    /// </remarks>
    /// 
    /// <param name="serializedLegacyInstrument">
    ///   The serialized legacy properties information to use for creating the new virtual hearing aid.
    ///   Each set can either be a file path or a set of serialized data.
    ///   This will be automatically deserialized.
    /// </param>
    /// <param name="firmwareControl">
    ///   The connection to the device to start fitting.
    ///   This must already be connected when this method is called.
    /// </param>
    /// <param name="virtualHearingAidFactory">
    ///   The factory to use for creating a virtual hearing aid.
    /// </param>
    /// <param name="instrumentConverter">
    ///   The converter for bringing the legacy data into the VirtualHearingAid for use
    /// </param>
    /// <param name="patientData">
    ///   The patient data to use.
    /// </param>
    /// <param name="targetPreferences">
    ///   The target preferences to use.
    /// </param>
    /// <param name="fittingServiceDiscoveryMechanism">
    ///   The fitting service discovery mechanism.
    /// </param>
    /// <param name="modelDependentComponentDiscoveryMechanism">
    ///   The model dependent component discovery mechanism.
    ///   This <see cref="ComponentDiscoveryMechanism{TComponentFactory, TTarget}" /> should already be configured to point
    ///   towards an appropriate <see cref="ModelDependentDeviceContext" /> but this should not generally be necessary.
    ///   The other overloads clearly demonstrate how that should be done.
    /// </param>
    /// <param name="logger">
    ///   The logger to use for output.
    /// </param>
    /// <param name="failureRecoveryFittingServiceDiscoveryMechanism">
    ///   A fitting service discovery mechanism that is used during some fitting failure recovery operations.
    /// </param>
    /// <returns>
    ///   An instance of a hearing aid controller that is ready for fitting for an instrument connected to the given firmware control.
    /// </returns>
    public IMarketedHearingAidController CreateForLiveAid(
      string serializedLegacyInstrument,
      IFirmwareControl firmwareControl,
      IVirtualHearingAidFactory virtualHearingAidFactory,
      ILegacyInstrumentConverter instrumentConverter,
      IPatientData patientData,
      ITargetPreferences targetPreferences,
      FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = default,
      ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = default,
      Logger logger = default,
      FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = default)
    {
      // The serialized legacy text itself is not checked here; only the connection, the converter
      // and the factory must be non-null.
      firmwareControl.ThrowIfNull(nameof(firmwareControl));
      instrumentConverter.ThrowIfNull(nameof(instrumentConverter));
      virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

      // The key is read from the device, not taken from the legacy data, so the converter is used
      // only for the virtual hearing aid contents in this overload.
      var marketedHearingAidConfigurationKey = GetMarketedHearingAidConfigurationKey(firmwareControl);

      return new MarketedHearingAidController(
        new HearingAidControllerProvider(
          HearingAidControllerFactory.Common.CreateForLiveAid(
            serializedLegacyInstrument,
            firmwareControl,
            virtualHearingAidFactory,
            instrumentConverter,
            patientData,
            targetPreferences,
            fittingServiceDiscoveryMechanism,
            modelDependentComponentDiscoveryMechanism,
            logger,
            failureRecoveryFittingServiceDiscoveryMechanism)),
        marketedHearingAidConfigurationKey,
        logger);
    }

    /// <summary>
    ///   Creates a <see cref="IMarketedHearingAidController" /> from a previously serialized <see cref="IVirtualHearingAidSession" />.
    /// </summary>
    /// <param name="serializedLegacyInstrument">
    ///   The serialized legacy properties information to use for creating the new virtual hearing aid.
    ///   Each set can either be a file path or a set of serialized data.
    ///   This will be automatically deserialized.
    /// </param>
    /// <param name="virtualHearingAidFactory">
    ///   The factory to use for creating a virtual hearing aid.
    /// </param>
    /// <param name="instrumentConverter">
    ///   The converter for bringing the legacy data into the VirtualHearingAid for use
    /// </param>
    /// <param name="patientData">
    ///   The patient data to use.
    /// </param>
    /// <param name="targetPreferences">
    ///   The target preferences to use.
    /// </param>
    /// <param name="logger">
    ///   The logger to use to log information about the output.
    /// </param>
    /// <param name="fittingServiceDiscoveryMechanism">
    ///   The fitting service discovery mechanism.
    /// </param>
    /// <param name="fallbackParameterValueProvider">
    ///   A value provider used to refresh any missing parameters that were omitted from serialization.
    ///   Omission of parameters from serialization is limited to slow sampling.
    /// </param>
    /// <returns>
    ///   A hearing aid controller for the deserialized virtual hearing aid.
    /// </returns>
    public IMarketedHearingAidController CreateFromSerialization(
      string serializedLegacyInstrument,
      IVirtualHearingAidFactory virtualHearingAidFactory,
      ILegacyInstrumentConverter instrumentConverter,
      IPatientData patientData,
      ITargetPreferences targetPreferences,
      Logger logger = default,
      FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = default,
      IInitialParameterValueProvider fallbackParameterValueProvider = default)
    {
      // The legacy text is not checked here; whatever the converter does with null or empty input
      // decides the outcome of the key read below.
      instrumentConverter.ThrowIfNull(nameof(instrumentConverter));
      virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));
            
      // With no device to ask, the key has to come out of the legacy data itself, read through the
      // factory's data access; the same string is then deserialized a second time by the common
      // factory to build the controller.
      var marketedHearingAidConfigurationKey = instrumentConverter.DeserializeMarketedHearingAidConfigurationKey(virtualHearingAidFactory.DataAccess, serializedLegacyInstrument);

      return new MarketedHearingAidController(
        new HearingAidControllerProvider(
          HearingAidControllerFactory.Common.CreateFromSerialization(
            serializedLegacyInstrument,
            virtualHearingAidFactory,
            instrumentConverter,
            patientData,
            targetPreferences,
            logger,
            fittingServiceDiscoveryMechanism,
            fallbackParameterValueProvider)),
        marketedHearingAidConfigurationKey,
        logger);
    }

    /// <summary>
    ///   Creates a <see cref="IMarketedHearingAidController" /> from a previously serialized <see cref="IVirtualHearingAidSession" />.
    /// </summary>
    /// <param name="serializedVirtualHearingAid">
    ///   A serialized wrapper containing all settings needed for the new virtual hearing aid including any global and model
    ///   specific settings. This will be automatically deserialized.
    /// </param>
    /// <param name="virtualHearingAidFactory">
    ///   The factory to use for creating a virtual hearing aid.
    /// </param>
    /// <param name="patientData">
    ///   The patient data to use.
    /// </param>
    /// <param name="targetPreferences">
    ///   The target preferences to use.
    /// </param>
    /// <param name="commonDataPath">
    ///   The path to the common Data directory.
    /// </param>
    /// <param name="marketedHearingAidConfigurationKey">
    ///   The marketed hearing aid configuration key to use for the new virtual hearing aid.
    /// </param>
    /// <param name="logger">
    ///   The logger to use to log information about the output.
    /// </param>
    /// <param name="serializerOverride">
    ///   The serializer to use when deserializing the virtual instrument.
    /// </param>
    /// <param name="fittingServiceDiscoveryMechanism">
    ///   The fitting service discovery mechanism.
    /// </param>
    /// <param name="firmwareMetadataProviderOverride">
    ///   The firmware metadata provider to use.
    /// </param>
    /// <param name="directoryService">
    ///   Override for specifying a custom method of getting files/directories off disk.
    /// </param>
    /// <param name="quantizableParametersProvider">
    ///   A provider of quantizable parameters.
    /// </param>
    /// <returns>
    ///   A hearing aid controller for the deserialized virtual hearing aid.
    /// </returns>
    public IMarketedHearingAidController CreateFromSerialization(
      string serializedVirtualHearingAid,
      IVirtualHearingAidFactory virtualHearingAidFactory,
      IPatientData patientData,
      ITargetPreferences targetPreferences,
      ICommonDataPath commonDataPath,
      IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey,
      Logger logger = default,
      ISerializer<IVirtualHearingAid> serializerOverride = default,
      FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = default,
      IFirmwareMetadataProvider firmwareMetadataProviderOverride = default,
      IDirectoryService directoryService = default,
      IQuantizableParametersProvider quantizableParametersProvider = default)
    {
      // Nothing is checked in this overload: a null key or factory passes straight through, unlike
      // the byte overload, which rejects both up front.
      return new MarketedHearingAidController(
        new HearingAidControllerProvider(
          HearingAidControllerFactory.Common.CreateFromSerialization(
            serializedVirtualHearingAid,
            virtualHearingAidFactory,
            patientData,
            targetPreferences,
            commonDataPath,
            logger,
            serializerOverride,
            fittingServiceDiscoveryMechanism,
            firmwareMetadataProviderOverride,
            directoryService,
            quantizableParametersProvider)),
        marketedHearingAidConfigurationKey,
        logger);
    }

    /// <summary>
    ///   Creates a <see cref="IMarketedHearingAidController" /> from a previously serialized <see cref="IVirtualHearingAidSession" />.
    /// </summary>
    /// <param name="serializedVirtualHearingAid">
    ///   A byte[] serialized wrapper containing all settings needed for the new virtual hearing aid including any global and model
    ///   specific settings. This will be automatically deserialized.
    /// </param>
    /// <param name="serializationStrategy">
    ///   The byte serialization strategy to use to deserialize the virtual hearing aid.
    /// </param>
    /// <param name="virtualHearingAidFactory">
    ///   The factory to use for creating a virtual hearing aid.
    /// </param>
    /// <param name="patientData">
    ///   The patient data to use.
    /// </param>
    /// <param name="targetPreferences">
    ///   The target preferences to use.
    /// </param>
    /// <param name="commonDataPath">
    ///   The path to the common Data directory.
    /// </param>
    /// <param name="marketedHearingAidConfigurationKey">
    ///   The marketed hearing aid configuration key to use for the new virtual hearing aid.
    /// </param>
    /// <param name="logger">
    ///   The logger to use to log information about the output.
    /// </param>
    /// <param name="serializerOverride">
    ///   The serializer to use when deserializing the virtual instrument.
    /// </param>
    /// <param name="fittingServiceDiscoveryMechanism">
    ///   The fitting service discovery mechanism.
    /// </param>
    /// <param name="firmwareMetadataProviderOverride">
    ///   The firmware metadata provider to use.
    /// </param>
    /// <param name="directoryService">
    ///   Override for specifying a custom method of getting files/directories off disk.
    /// </param>
    /// <param name="quantizableParametersProvider">
    ///   A provider of quantizable parameters.
    /// </param>
    /// <param name="hearingAidControllerFactoryOverride">
    ///   The <see cref="HearingAidControllerFactory" /> to override with.
    /// </param>
    /// <returns>
    ///   A hearing aid controller for the deserialized virtual hearing aid.
    /// </returns>
    public IMarketedHearingAidController CreateFromSerialization(
      byte[] serializedVirtualHearingAid,
      ISerializationStrategy serializationStrategy,
      IVirtualHearingAidFactory virtualHearingAidFactory,
      IPatientData patientData,
      ITargetPreferences targetPreferences,
      ICommonDataPath commonDataPath,
      IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey,
      Logger logger = default,
      ISerializer<IVirtualHearingAid> serializerOverride = default,
      FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = default,
      IFirmwareMetadataProvider firmwareMetadataProviderOverride = default,
      IDirectoryService directoryService = default,
      IQuantizableParametersProvider quantizableParametersProvider = default,
      IHearingAidControllerFactory hearingAidControllerFactoryOverride = default)
    {
      // The key is supplied by the caller for saved sessions, so it is checked here before any
      // deserialization starts.
      marketedHearingAidConfigurationKey.ThrowIfNull(nameof(marketedHearingAidConfigurationKey));
      virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

      // A supplied controller factory replaces the common one for deserialization only; the
      // marketed wrapper around its result is built the same way either way.
      return new MarketedHearingAidController(
        new HearingAidControllerProvider(
          (hearingAidControllerFactoryOverride ?? HearingAidControllerFactory.Common).CreateFromSerialization(
            serializedVirtualHearingAid,
            serializationStrategy,
            virtualHearingAidFactory,
            patientData,
            targetPreferences,
            commonDataPath,
            logger,
            serializerOverride,
            fittingServiceDiscoveryMechanism,
            firmwareMetadataProviderOverride,
            directoryService,
            quantizableParametersProvider)),
        marketedHearingAidConfigurationKey,
        logger);
    }

    /// <summary>
    ///   Creates a hearing aid controller that is ready for fitting for simulation.
    /// </summary>
    /// 
    /// <param name="modeledInstrumentValues">
    ///   The instrument parameter values to use for simulating the instrument.
    /// </param>
    /// <param name="marketedHearingAidConfigurationKey">
    ///   The product configuration to use for this simulation.
    /// </param>
    /// <param name="virtualHearingAidFactory">
    ///   The virtual hearing aid factory to use for this simulation.
    /// </param>
    /// <param name="patientData">
    ///   The patient data to use for this simulation.
    /// </param>
    /// <param name="targetPreferences">
    ///   The target preferences to use for this simulation.
    /// </param>
    /// <param name="commonDataPath">
    ///   The path to the common Data directory.
    /// </param>
    /// <param name="firmwareConfigurationVersion">
    ///   The configuration version to use for the simulation.
    /// </param>
    /// <param name="logger">
    ///   The logger to use for this simulation.
    /// </param>
    /// <param name="fittingServiceDiscoveryMechanism">
    ///   The fitting service discovery mechanism.
    /// </param>
    /// <param name="firmwareMetadataProviderOverride">
    ///   The firmware metadata provider to use.
    /// </param>
    /// <param name="directoryService">
    ///   Override for specifying a custom method of getting files/directories off disk.
    /// </param>
    /// <param name="quantizableParametersProvider">
    ///   A provider of quantizable parameters.
    /// </param>
    /// <returns>
    ///   A hearing aid controller that is ready for fitting for simulation.
    /// </returns>
    public IMarketedHearingAidController CreateForSimulation(
      ReadOnlyModeledInstrumentValues modeledInstrumentValues,
      IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey,
      IVirtualHearingAidFactory virtualHearingAidFactory,
      IPatientData patientData,
      ITargetPreferences targetPreferences,
      ICommonDataPath commonDataPath,
      FirmwareConfigurationVersion firmwareConfigurationVersion,
      Logger logger = default,
      FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = default,
      IFirmwareMetadataProvider firmwareMetadataProviderOverride = default,
      IDirectoryService directoryService = default,
      IQuantizableParametersProvider quantizableParametersProvider = default)
    {
      // A simulation has no device to read the key from, so the caller's key is required and
      // checked before anything else.
      marketedHearingAidConfigurationKey.ThrowIfNull(nameof(marketedHearingAidConfigurationKey));
      virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

      // The same key object is given both to the common factory, to choose what is simulated, and
      // to the wrapper, so the two never disagree.
      return new MarketedHearingAidController(
        new HearingAidControllerProvider(
          HearingAidControllerFactory.Common.CreateForSimulation(
            modeledInstrumentValues,
            marketedHearingAidConfigurationKey,
            virtualHearingAidFactory,
            patientData,
            targetPreferences,
            commonDataPath,
            firmwareConfigurationVersion,
            logger,
            fittingServiceDiscoveryMechanism,
            firmwareMetadataProviderOverride,
            directoryService,
            quantizableParametersProvider)),
        marketedHearingAidConfigurationKey,
        logger);
    }

    /// <summary>
    ///   Creates a hearing aid controller that is ready for fitting for simulation.
    /// </summary>
    /// <param name="marketedHearingAidConfigurationKey">
    ///   The product configuration to use for this simulation.
    /// </param>
    /// <param name="commonDataPath">
    ///   The path to the common Data directory.
    /// </param>
    /// <param name="virtualHearingAidFactory">
    ///   The virtual hearing aid factory to use for this simulation.
    /// </param>
    /// <param name="defaultMdaValueProvider">
    ///   The provider of default MDA for the given profile and firmware configuration.
    /// </param>
    /// <param name="patientData">
    ///   The patient data to use for this simulation.
    /// </param>
    /// <param name="targetPreferences">
    ///   The target preferences to use for this simulation.
    /// </param>
    /// <param name="customTranslatorFactory">
    ///   The factory to create the custom translator for PLD compatibility
    /// </param>
    /// <param name="firmwareConfigurationVersion">
    ///   The configuration version to use for the simulation.
    /// </param>
    /// <param name="logger">
    ///   The logger to use for this simulation.
    /// </param>
    /// <param name="logicalFirmwareMetadataProvider">
    ///   The provider of logical metadata
    /// </param>
    /// <param name="fittingServiceDiscoveryMechanism">
    ///   The fitting service discovery mechanism.
    /// </param>
    /// <param name="firmwareMetadataProviderOverride">
    ///   The firmware metadata provider to use.
    /// </param>
    /// <param name="directoryService">
    ///   Override for specifying a custom method of getting files/directories off disk.
    /// </param>
    /// <param name="quantizableParametersProvider">
    ///   A provider of quantizable parameters.
    /// </param>
    /// <param name="side">
    ///   The side for patient data
    /// </param>
    /// <returns>
    ///   A hearing aid controller that is ready for fitting for simulation.
    /// </returns>
    public IMarketedHearingAidController CreateForSimulation(
      IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey,
      ICommonDataPath commonDataPath,
      IVirtualHearingAidFactory virtualHearingAidFactory,
      ICompatibleDefaultMdaValueProvider defaultMdaValueProvider,
      IPatientData patientData,
      ITargetPreferences targetPreferences,
      ComponentFactory<InstrumentValueTranslatorCreationContext> customTranslatorFactory,
      FirmwareConfigurationVersion firmwareConfigurationVersion = default,
      Logger logger = default,
      ILogicalFirmwareMetadataProvider logicalFirmwareMetadataProvider = default,
      FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = default,
      IFirmwareMetadataProvider firmwareMetadataProviderOverride = default,
      IDirectoryService directoryService = default,
      IQuantizableParametersProvider quantizableParametersProvider = default,
      Side side = default)
    {
      // The key and the factory are the only required arguments; the translator factory and MDA
      // provider go through unchecked.
      marketedHearingAidConfigurationKey.ThrowIfNull(nameof(marketedHearingAidConfigurationKey));
      virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

      // A logger is filled in here, unlike the other overloads, so the common factory and the
      // wrapper both receive the same non-null logger.
      logger = logger ?? Logger.Common();

      // The simulation identity is built from the given side; when side is omitted it takes the
      // enum's default value.
      return new MarketedHearingAidController(
        new HearingAidControllerProvider(
          HearingAidControllerFactory.Common.CreateForSimulation(
            marketedHearingAidConfigurationKey,
            commonDataPath,
            virtualHearingAidFactory,
            defaultMdaValueProvider,
            patientData,
            targetPreferences,
            customTranslatorFactory,
            firmwareConfigurationVersion,
            logger,
            fittingServiceDiscoveryMechanism,
            firmwareMetadataProviderOverride,
            logicalFirmwareMetadataProvider,
            directoryService,
            quantizableParametersProvider,
            new SimulationIdentityProvider(side))),
        marketedHearingAidConfigurationKey,
        logger);
    }

    /// <summary>
    /// The analyzer suppression stays because the argument is checked by the extension call below,
    /// which the analyzer does not see as validation.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Checks not working.")]
    private static IMarketedHearingAidConfigurationKey GetMarketedHearingAidConfigurationKey(IFirmwareControl firmwareControl)
    {
      // The public overloads already check this argument, so this check matters only for new
      // private callers.
      firmwareControl.ThrowIfNull(nameof(firmwareControl));

      // A null result means no factory registered on the firmware control produced this component;
      // it is turned into a descriptive exception rather than a null reference below.
      var hearingAidConfigAccess = firmwareControl.GetComponent<IHearingAidConfigurationAccess>();

      if (hearingAidConfigAccess == null)
      {
        throw new InvalidOperationException("Cannot find a component that implements IHearingAidConfigurationAccess. You are probably missing the Factory that creates this.");
      }

      return hearingAidConfigAccess.ReadHearingAidConfigurationKey();
    }
  }
}
