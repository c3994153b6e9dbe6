/*
 * Builds marketed hearing-aid controllers whose inner hearing-aid controller is made on demand
 * rather than up front. Each public method checks some of its arguments and settles the marketed
 * configuration key straight away, in one of three ways: read from the device through the firmware
 * control, deserialized from a legacy instrument string, or taken from the caller. It then wraps a
 * matching call on HearingAidControllerFactory.Common, or on a supplied override, in a Lazy
 * delegate inside a LazyHearingAidControllerProvider. It hands that provider, the key and the
 * logger to MarketedHearingAidController. The delegate captures the arguments, so they must stay
 * usable until the inner controller is built. Faults in the key lookup surface from the factory
 * call itself, while faults in building the inner controller surface only when the delegate runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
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
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using PRINOZO.VirtualFitting.HearingAid.Factory.Sessions;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of calls. Every method follows the
    /// same check, settle the key, wrap lazily and construct pattern; only the inner factory call
    /// and the source of the key differ.
    /// </summary>
    public class LazyMarketedHearingAidControllerFactory : IMarketedHearingAidControllerFactory
    {
        #region IMarketedHearingAidControllerFactory Implementation
        /// <summary>
        /// Live-aid overload for a virtual hearing aid that already exists, together with its
        /// pending parameter values. Only the firmware control and the virtual hearing aid are
        /// checked here. The other references, including patientData and targetPreferences, go to
        /// the inner factory as given.
        /// </summary>
        public IMarketedHearingAidController CreateForLiveAid(
            IFirmwareControl firmwareControl, IVirtualHearingAid virtualHearingAid,
            ReadOnlyModeledInstrumentValues pendingParameterValues, IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>,
                ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null,
            bool shouldAutoCommitInitialChanges = true)
        {
            firmwareControl.ThrowIfNull(nameof(firmwareControl));
            // The virtual hearing aid is used only inside the delegate, but it is checked now so
            // that a null argument fails at creation rather than on first use of the inner
            // controller.
            virtualHearingAid.ThrowIfNull(nameof(virtualHearingAid));

            // Reading the key here talks to the device before any inner controller exists. If the
            // firmware control lacks the configuration-access component, this throws and no
            // marketed controller is returned.
            var config = GetMarketedHearingAidConfigurationKey(firmwareControl);

            // Lazy<T> built with only a delegate uses full thread-safe publication. The delegate
            // runs at most once, and if it throws, that exception is cached and rethrown on every
            // later read of the value. A failed build therefore cannot be retried through this
            // controller; a new one has to be made by calling the factory again.
            return new MarketedHearingAidController(
                new LazyHearingAidControllerProvider(new Lazy<IHearingAidController>(
                    () => HearingAidControllerFactory.Common.CreateForLiveAid(firmwareControl, virtualHearingAid, pendingParameterValues,
                        patientData, targetPreferences, fittingServiceDiscoveryMechanism,
                        modelDependentComponentDiscoveryMechanism, logger, failureRecoveryFittingServiceDiscoveryMechanism,
                        shouldAutoCommitInitialChanges))),
                config,
                logger
            );
        }

        /// <summary>
        /// Live-aid overload that lets the inner factory create the virtual hearing aid through
        /// virtualHearingAidFactory. An optional initial parameter value provider can seed the
        /// values. With the defaults, parameter value corrections are applied
        /// (ignoreParameterValueCorrections is false) and initial changes are auto-committed.
        /// </summary>
        public IMarketedHearingAidController CreateForLiveAid(IFirmwareControl firmwareControl, IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData, ITargetPreferences targetPreferences, FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>,
                ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            IInitialParameterValueProvider initialParameterValueProvider = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null,
            bool ignoreParameterValueCorrections = false,
            bool shouldAutoCommitInitialChanges = true)
        {
            firmwareControl.ThrowIfNull(nameof(firmwareControl));
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

            // The key comes from the device exactly as in the other live overloads, independent of
            // which virtual hearing aid the delegate later builds.
            var config = GetMarketedHearingAidConfigurationKey(firmwareControl);

            return new MarketedHearingAidController(
                new LazyHearingAidControllerProvider(new Lazy<IHearingAidController>(
                    () => HearingAidControllerFactory.Common.CreateForLiveAid(firmwareControl, virtualHearingAidFactory,
                        patientData, targetPreferences, fittingServiceDiscoveryMechanism,
                        modelDependentComponentDiscoveryMechanism, logger, initialParameterValueProvider,
                        failureRecoveryFittingServiceDiscoveryMechanism,
                        ignoreParameterValueCorrections, shouldAutoCommitInitialChanges
                        ))),
                config,
                logger);
        }

        /// <summary>
        /// Live-aid overload that restores the virtual hearing aid from a serialized string and
        /// pairs it with the connected device. serializerOverride, when given, is forwarded for the
        /// inner factory to use.
        /// </summary>
        public IMarketedHearingAidController CreateForLiveAid(string serializedVirtualHearingAid,
            IFirmwareControl firmwareControl, IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>,
                ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            ISerializer<IVirtualHearingAid> serializerOverride = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null)
        {
            firmwareControl.ThrowIfNull(nameof(firmwareControl));
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));
            // Rejects null, empty and whitespace-only strings such as " " before the device is
            // read. The firmware control and factory are checked first, so when several arguments
            // are bad, the first failing check decides which exception is thrown.
            serializedVirtualHearingAid.ThrowIfNullOrWhiteSpace(nameof(serializedVirtualHearingAid));

            var config = GetMarketedHearingAidConfigurationKey(firmwareControl);

            return new MarketedHearingAidController(
                new LazyHearingAidControllerProvider(new Lazy<IHearingAidController>(
                    () => HearingAidControllerFactory.Common.CreateForLiveAid(serializedVirtualHearingAid, firmwareControl, virtualHearingAidFactory,
                        patientData, targetPreferences, fittingServiceDiscoveryMechanism,
                        modelDependentComponentDiscoveryMechanism, logger, serializerOverride, failureRecoveryFittingServiceDiscoveryMechanism))),
                config,
                logger);
        }

        /// <summary>
        /// Live-aid overload for a legacy serialized instrument, which instrumentConverter
        /// translates inside the inner factory. Unlike the string overload above,
        /// serializedLegacyInstrument is not checked here. A null or empty value reaches the inner
        /// factory only when the delegate runs.
        /// </summary>
        public IMarketedHearingAidController CreateForLiveAid(string serializedLegacyInstrument,
                                                              IFirmwareControl firmwareControl,
                                                              IVirtualHearingAidFactory virtualHearingAidFactory,
                                                              ILegacyInstrumentConverter instrumentConverter,
                                                              IPatientData patientData,
                                                              ITargetPreferences targetPreferences,
                                                              FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
                                                              ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>,
                                                                  ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
                                                              Logger logger = null,
                                                              FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null)
        {
            firmwareControl.ThrowIfNull(nameof(firmwareControl));
            instrumentConverter.ThrowIfNull(nameof(instrumentConverter));
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

            // The key still comes from the live device, not from the legacy string, even though a
            // converter is available.
            var config = GetMarketedHearingAidConfigurationKey(firmwareControl);

            return new MarketedHearingAidController(
                new LazyHearingAidControllerProvider(new Lazy<IHearingAidController>(
                    () => HearingAidControllerFactory.Common.CreateForLiveAid(serializedLegacyInstrument, firmwareControl, virtualHearingAidFactory,
                                                  instrumentConverter,
                                                  patientData, targetPreferences, fittingServiceDiscoveryMechanism,
                                                  modelDependentComponentDiscoveryMechanism, logger, failureRecoveryFittingServiceDiscoveryMechanism))),
                config,
                logger);
        }

        /// <summary>
        /// Offline overload with no firmware control, so the key cannot be read from a device. It
        /// is taken from the legacy string instead. fallbackParameterValueProvider is forwarded to
        /// the inner factory.
        /// </summary>
        public IMarketedHearingAidController CreateFromSerialization(string serializedLegacyInstrument,
                                                                     IVirtualHearingAidFactory virtualHearingAidFactory,
                                                                     ILegacyInstrumentConverter instrumentConverter, IPatientData patientData,
                                                                     ITargetPreferences targetPreferences, Logger logger = null,
                                                                     FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
                                                                     IInitialParameterValueProvider fallbackParameterValueProvider = null)
        {
            instrumentConverter.ThrowIfNull(nameof(instrumentConverter));
            // Both the converter and the virtual hearing aid factory are needed right away by the
            // key deserialization below, not just later in the delegate, which is why they are
            // checked before it.
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

            IMarketedHearingAidConfigurationKey config;
            // Runs eagerly with the factory's DataAccess. Whatever the converter throws for a
            // string it cannot read comes out of this call, before any inner controller is
            // attempted. The same string is deserialized again later by the inner factory when the
            // delegate runs.
            config = instrumentConverter.DeserializeMarketedHearingAidConfigurationKey(virtualHearingAidFactory.DataAccess, serializedLegacyInstrument);
                    
            return new MarketedHearingAidController(new LazyHearingAidControllerProvider(new Lazy<IHearingAidController>(
                () =>
                {
                    // HearingAidControllerFactory.Common is read inside the delegate, so the
                    // instance used is whatever Common returns at the moment the inner controller
                    // is first built, not at factory-call time.
                    var hacFactory = HearingAidControllerFactory.Common;
                    return hacFactory.CreateFromSerialization(serializedLegacyInstrument, virtualHearingAidFactory, 
                                                              instrumentConverter,
                                                              patientData, targetPreferences, logger, fittingServiceDiscoveryMechanism, 
                                                              fallbackParameterValueProvider);
                })), config, logger);
        }

        /// <summary>
        /// Offline overload from a serialized virtual hearing aid string, with the key supplied by
        /// the caller. Nothing is checked here. A null key is still rejected, by the ThrowIfNull in
        /// the MarketedHearingAidController constructor. The remaining null references reach the
        /// inner factory only when the delegate runs.
        /// </summary>
        public IMarketedHearingAidController CreateFromSerialization(string serializedVirtualHearingAid,
                                                                     IVirtualHearingAidFactory virtualHearingAidFactory,
                                                                     IPatientData patientData, ITargetPreferences targetPreferences,
                                                                     ICommonDataPath commonDataPath,
                                                                     IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey,
                                                                     Logger logger = null,
                                                                     ISerializer<IVirtualHearingAid> serializerOverride = null,
                                                                     FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
                                                                     IFirmwareMetadataProvider firmwareMetadataProviderOverride = null,
                                                                     IDirectoryService directoryService = null,
                                                                     IQuantizableParametersProvider quantizableParametersProvider = null)
        {
            // Optional overrides for the firmware metadata provider, the directory service and the
            // quantizable parameters provider are forwarded untouched. A null value leaves the
            // choice to the inner factory.
            return new MarketedHearingAidController(new LazyHearingAidControllerProvider(new Lazy<IHearingAidController>(
                () =>
                {
                    var hacFactory = HearingAidControllerFactory.Common;
                    return hacFactory.CreateFromSerialization(serializedVirtualHearingAid, virtualHearingAidFactory, patientData,
                                                              targetPreferences, commonDataPath, logger, serializerOverride,
                                                              fittingServiceDiscoveryMechanism, firmwareMetadataProviderOverride,
                                                              directoryService, quantizableParametersProvider);
                })), marketedHearingAidConfigurationKey, logger);
        }

        /// <summary>
        /// Byte-array variant of the offline path. serializationStrategy tells the inner factory
        /// how to read the bytes, and the key is supplied by the caller. It is the only overload
        /// that accepts a replacement for the inner factory itself.
        /// </summary>
        public IMarketedHearingAidController CreateFromSerialization(byte[] serializedVirtualHearingAid,
                                                                     ISerializationStrategy serializationStrategy,
                                                                     IVirtualHearingAidFactory virtualHearingAidFactory,
                                                                     IPatientData patientData, ITargetPreferences targetPreferences,
                                                                     ICommonDataPath commonDataPath,
                                                                     IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey,
                                                                     Logger logger = null,
                                                                     ISerializer<IVirtualHearingAid> serializerOverride = null,
                                                                     FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
                                                                     IFirmwareMetadataProvider firmwareMetadataProviderOverride = null,
                                                                     IDirectoryService directoryService = null,
                                                                     IQuantizableParametersProvider quantizableParametersProvider = null,
                                                                     IHearingAidControllerFactory hearingAidControllerFactoryOverride = null)
        {
            // Checking the key here makes a missing key fail with this argument's name before
            // anything is built.
            marketedHearingAidConfigurationKey.ThrowIfNull(nameof(marketedHearingAidConfigurationKey));
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

            // The inner factory is chosen now and captured by the delegate. A null override falls
            // back to Common, so callers can substitute the inner factory without touching the
            // rest of this path.
            var hacFac = hearingAidControllerFactoryOverride ?? HearingAidControllerFactory.Common;

            return new MarketedHearingAidController(new LazyHearingAidControllerProvider(new Lazy<IHearingAidController>(
                () =>
                {
                    return hacFac.CreateFromSerialization(serializedVirtualHearingAid, serializationStrategy, virtualHearingAidFactory, patientData,
                                                              targetPreferences, commonDataPath, logger, serializerOverride,
                                                              fittingServiceDiscoveryMechanism, firmwareMetadataProviderOverride,
                                                              directoryService, quantizableParametersProvider);
                })), marketedHearingAidConfigurationKey, logger);
        }

        /// <summary>
        /// Simulation overload with no device: the inner controller is built from already modeled
        /// instrument values under the caller's key. firmwareConfigurationVersion has no default
        /// here, so the caller must supply it.
        /// </summary>
        public IMarketedHearingAidController CreateForSimulation(ReadOnlyModeledInstrumentValues modeledInstrumentValues,
                                                                 IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey,
                                                                 IVirtualHearingAidFactory virtualHearingAidFactory,
                                                                 IPatientData patientData,
                                                                 ITargetPreferences targetPreferences,
                                                                 ICommonDataPath commonDataPath,
                                                                 FirmwareConfigurationVersion firmwareConfigurationVersion, 
                                                                 Logger logger = null,
                                                                 FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
                                                                 IFirmwareMetadataProvider firmwareMetadataProviderOverride = null,
                                                                 IDirectoryService directoryService = null,
                                                                 IQuantizableParametersProvider quantizableParametersProvider = null)
        {
            marketedHearingAidConfigurationKey.ThrowIfNull(nameof(marketedHearingAidConfigurationKey));
            // The virtual hearing aid factory is checked eagerly, although it is used only in the
            // delegate, so a missing factory fails at creation.
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

            return new MarketedHearingAidController(new LazyHearingAidControllerProvider(new Lazy<IHearingAidController>(
                () => 
                {
                    var hacFac = HearingAidControllerFactory.Common;
                    return hacFac.CreateForSimulation(modeledInstrumentValues, marketedHearingAidConfigurationKey, virtualHearingAidFactory, patientData,
                                                      targetPreferences, commonDataPath, firmwareConfigurationVersion, logger,
                                                      fittingServiceDiscoveryMechanism, firmwareMetadataProviderOverride,
                                                      directoryService, quantizableParametersProvider);
                })), marketedHearingAidConfigurationKey, logger);
        }

        /// <summary>
        /// Simulation overload that derives values from a default MDA value provider and a custom
        /// translator factory instead of modeled values. The simulated device's side defaults to
        /// Left, and firmwareConfigurationVersion may be null here.
        /// </summary>
        public IMarketedHearingAidController CreateForSimulation(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey,
                                                                 ICommonDataPath commonDataPath,
                                                                 IVirtualHearingAidFactory virtualHearingAidFactory,
                                                                 ICompatibleDefaultMdaValueProvider defaultMdaValueProvider,
                                                                 IPatientData patientData,
                                                                 ITargetPreferences targetPreferences,
                                                                 ComponentFactory<InstrumentValueTranslatorCreationContext> customTranslatorFactory,
                                                                 FirmwareConfigurationVersion firmwareConfigurationVersion = null,
                                                                 Logger logger = null,
                                                                 ILogicalFirmwareMetadataProvider logicalFirmwareMetadataProvider = null,
                                                                 FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
                                                                 IFirmwareMetadataProvider firmwareMetadataProviderOverride = null,
                                                                 IDirectoryService directoryService = null,
                                                                 IQuantizableParametersProvider quantizableParametersProvider = null,
                                                                 PRINOZO.Common.ComponentFramework.Data.Side side = Side.Left)
        {
            marketedHearingAidConfigurationKey.ThrowIfNull(nameof(marketedHearingAidConfigurationKey));
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));
            // Only this overload fills in a missing logger. It does so before the delegate
            // captures it, so the inner factory and MarketedHearingAidController both receive the
            // same non-null logger. The other overloads pass null straight through.
            logger = logger ?? Logger.Common();

            return new MarketedHearingAidController(new LazyHearingAidControllerProvider(new Lazy<IHearingAidController>(
                () =>
                {
                    var hacFac = HearingAidControllerFactory.Common;
                    // The inner call takes firmwareMetadataProviderOverride before
                    // logicalFirmwareMetadataProvider, the reverse of this method's parameter
                    // order, so arguments must be matched by name and not by position when
                    // editing. A new SimulationIdentityProvider for the chosen side is created
                    // each time the delegate runs, which Lazy limits to once.
                    return hacFac.CreateForSimulation(marketedHearingAidConfigurationKey, commonDataPath, virtualHearingAidFactory,
                                                      defaultMdaValueProvider, patientData, targetPreferences, customTranslatorFactory,
                                                      firmwareConfigurationVersion, logger, fittingServiceDiscoveryMechanism, 
                                                      firmwareMetadataProviderOverride, logicalFirmwareMetadataProvider,
                                                      directoryService, quantizableParametersProvider,
                                                      new SimulationIdentityProvider(side));
                })), marketedHearingAidConfigurationKey, logger);
        }
        #endregion

        /// <summary>
        /// Reads the marketed configuration key from the connected device for every live-aid
        /// overload. It does no caching, so each factory call reads the device once.
        /// </summary>
        private static IMarketedHearingAidConfigurationKey GetMarketedHearingAidConfigurationKey(IFirmwareControl firmwareControl)
        {
            // Callers already check this argument, but the repeat keeps the helper's precondition
            // on its own if it is called from elsewhere.
            firmwareControl.ThrowIfNull(nameof(firmwareControl));

            var hearingAidConfigurationAccess = firmwareControl.GetComponent<IHearingAidConfigurationAccess>();
            // A null component means the firmware control has nothing registered for configuration
            // access. Failing here stops the factory from returning a controller that has no key.
            if (hearingAidConfigurationAccess == null)
            {
                throw new InvalidOperationException("Cannot find a component that implements IHearingAidConfigurationAccess. You are probably " +
                                                    "missing the Factory that creates this.");
            }
            // The key returned here becomes the controller's starting key. After a configuration
            // change, MarketedHearingAidController reads the key again through the same component.
            return hearingAidConfigurationAccess.ReadHearingAidConfigurationKey();
        }

    }
}
