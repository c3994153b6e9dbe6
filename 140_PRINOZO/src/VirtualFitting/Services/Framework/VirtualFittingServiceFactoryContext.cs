using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Data;

namespace PRINOZO.VirtualFitting.Services.Framework
{
    /// <summary>
    /// Holds all the inputs a service factory needs to build services for one hearing-aid
    /// configuration, including the features already built for it. The constructor only stores
    /// the references it is given.
    /// </summary>
    public class VirtualFittingServiceFactoryContext
    {
        public VirtualFittingServiceFactoryContext(
            IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IPresetConfiguration presetConfiguration,
            IChannelConfiguration channelConfiguration,
            IEnumerable<IFeature> features,
            IReadOnlyDictionary<string, ServiceData> serviceDataDictionary,
            RepositoryContainer repositoryContainer,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            Logger logger,
            ICommonDataPath commonDataPath,
            IApplicationCache applicationCache,
            IFactoryOptions factoryOptions)
        {
            HearingAidConfiguration = hearingAidConfiguration;
            FirmwareConfigurationVersion = firmwareConfigurationVersion;
            LogicalParameterInterfaceVersion = logicalParameterInterfaceVersion;
            PresetConfiguration = presetConfiguration;
            ChannelConfiguration = channelConfiguration;
            // Kept as a list, so every factory asking sees the same features.
            Features = features?.ToList() ?? new List<IFeature>();
            ServiceDataDictionary = serviceDataDictionary;
            RepositoryContainer = repositoryContainer;
            ParameterPropertyAndQuantizationAccess = parameterPropertyAndQuantizationAccess;
            Logger = logger;
            CommonDataPath = commonDataPath;
            ApplicationCache = applicationCache;
            FactoryOptions = factoryOptions;
        }

        public IHearingAidConfiguration HearingAidConfiguration { get; }

        public FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }

        public ILogicalParameterInterfaceVersion LogicalParameterInterfaceVersion { get; }

        public IPresetConfiguration PresetConfiguration { get; }

        public IChannelConfiguration ChannelConfiguration { get; }

        /// <summary>
        /// Gets the features of the hearing aid the services are built for.
        /// </summary>
        public IReadOnlyList<IFeature> Features { get; }

        /// <summary>
        /// Gets the static configuration data of the services, indexed by service name.
        /// </summary>
        public IReadOnlyDictionary<string, ServiceData> ServiceDataDictionary { get; }

        public RepositoryContainer RepositoryContainer { get; }

        public IParameterPropertyAndQuantizationAccess ParameterPropertyAndQuantizationAccess { get; }

        public Logger Logger { get; }

        public ICommonDataPath CommonDataPath { get; }

        public IApplicationCache ApplicationCache { get; }

        public IFactoryOptions FactoryOptions { get; }

        /// <summary>
        /// True when one of the hearing aid's features is a <typeparamref name="T"/>.
        /// </summary>
        public bool IsFeatureSupported<T>() where T : class => Features.OfType<T>().Any();
    }
}
