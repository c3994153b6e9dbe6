namespace PRINOZO.Fitting.Services.Framework
{
    using System.Collections.Generic;
    using Common.Definition.FirmwareStructures;
    using Common.Extensions.System;
    using Common.Logging;
    using Common.Parameters;
    using FCP.Protocols.Piccolo;
    using TeldeLia.Definition.ProductStructures;
    using VirtualFitting.ComponentFramework.Data;
    using VirtualFitting.Features.Framework;
    using VirtualFitting.HearingAid;
    using VirtualFitting.Services.Framework;
    using VirtualFitting.Services.Framework.Data;

    /// <summary>
    /// Holds what a <see cref="FittingServiceFactory"/> needs to decide on and create its service for one
    /// hearing-aid controller. The constructor only stores the references it is given.
    /// </summary>
    public class FittingServiceFactoryContext
    {
        public FittingServiceFactoryContext(
            IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            IParameterMetadataProvider liveParameterMetadataProvider,
            IPresetConfiguration presetConfiguration,
            IChannelConfiguration channelConfiguration,
            IEnumerable<IVirtualFittingService> virtualFittingServices,
            IEnumerable<IFeature> virtualFittingFeatures,
            IReadOnlyDictionary<string, ServiceData> serviceDataDictionary,
            IVirtualHearingAid virtualHearingAid,
            Logger logger,
            IPiccoloProtocol piccoloProtocol)
        {
            HearingAidConfiguration = hearingAidConfiguration;
            FirmwareConfigurationVersion = firmwareConfigurationVersion;
            LiveParameterMetadataProvider = liveParameterMetadataProvider;
            PresetConfiguration = presetConfiguration;
            ChannelConfiguration = channelConfiguration;
            VirtualFittingServices = virtualFittingServices.AsReadOnlyCollection();
            VirtualFittingFeatures = virtualFittingFeatures.AsReadOnlyCollection();
            ServiceDataDictionary = serviceDataDictionary;
            VirtualHearingAid = virtualHearingAid;
            Logger = logger;
            PiccoloProtocol = piccoloProtocol;
        }

        /// <summary>Gets the hearing aid configuration (model) the services are created for.</summary>
        public IHearingAidConfiguration HearingAidConfiguration { get; }

        /// <summary>Gets the firmware configuration version.</summary>
        public FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }

        /// <summary>Gets the parameter metadata of the connected device; null in a simulated fitting.</summary>
        public IParameterMetadataProvider LiveParameterMetadataProvider { get; }

        /// <summary>Gets whether no device is connected, the fitting being simulated.</summary>
        public bool IsSimulated => LiveParameterMetadataProvider == null;

        /// <summary>Gets the preset configuration.</summary>
        public IPresetConfiguration PresetConfiguration { get; }

        /// <summary>Gets the channel configuration.</summary>
        public IChannelConfiguration ChannelConfiguration { get; }

        /// <summary>Gets the services of the virtual hearing aid.</summary>
        public IReadOnlyCollection<IVirtualFittingService> VirtualFittingServices { get; }

        /// <summary>Gets the features of the virtual hearing aid.</summary>
        public IReadOnlyCollection<IFeature> VirtualFittingFeatures { get; }

        /// <summary>Gets the product's service data, indexed by service name.</summary>
        public IReadOnlyDictionary<string, ServiceData> ServiceDataDictionary { get; }

        /// <summary>Gets the virtual hearing aid.</summary>
        public IVirtualHearingAid VirtualHearingAid { get; }

        /// <summary>Gets the logger.</summary>
        public Logger Logger { get; }

        /// <summary>Gets the Piccolo protocol of the connected device; null when there is none.</summary>
        public IPiccoloProtocol PiccoloProtocol { get; }
    }
}
