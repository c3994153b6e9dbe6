using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Data;

namespace PRINOZO.VirtualFitting.HearingAid
{
    /// <summary>
    /// Describes how a virtual hearing aid was created: the factories and contexts its features and
    /// services came from, and the data sources behind them, so that a clone or a second aid can be
    /// built the same way.
    /// </summary>
    public class VirtualHearingAidCreationData
    {
        public VirtualHearingAidCreationData(
            IReadOnlyList<FeatureFactory> featureFactories,
            IReadOnlyList<VirtualFittingServiceFactory> serviceFactories,
            FeatureFactoryContext featureFactoryContext,
            VirtualFittingServiceFactoryContext serviceFactoryContext,
            ICommonDataPath commonDataPath,
            RepositoryContainer repositoryContainer,
            ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> modelDiscoveryMechanism,
            IParameterPropertyAndQuantizationAccessWrapper parameterPropertyAndQuantizationAccess,
            IInitialParameterValueProvider initialParameterValueProvider,
            IApplicationCache applicationCache,
            Logger logger,
            IDirectoryService directoryServiceOverride = null)
        {
            FeatureFactories = featureFactories;
            ServiceFactories = serviceFactories;
            FeatureFactoryContext = featureFactoryContext;
            ServiceFactoryContext = serviceFactoryContext;
            CommonDataPath = commonDataPath;
            RepositoryContainer = repositoryContainer;
            ModelDiscoveryMechanism = modelDiscoveryMechanism;
            ParameterPropertyAndQuantizationAccess = parameterPropertyAndQuantizationAccess;
            InitialParameterValueProvider = initialParameterValueProvider;
            ApplicationCache = applicationCache;
            Logger = logger;
            // As in the factories: without an override the common directory service is used.
            DirectoryService = directoryServiceOverride ?? PRINOZO.Common.Serialization.DirectoryService.Common;
        }

        public IReadOnlyList<FeatureFactory> FeatureFactories { get; }

        public IReadOnlyList<VirtualFittingServiceFactory> ServiceFactories { get; }

        public FeatureFactoryContext FeatureFactoryContext { get; }

        public VirtualFittingServiceFactoryContext ServiceFactoryContext { get; }

        /// <summary>
        /// The feature data the features were built from, indexed by feature ID.
        /// </summary>
        public IReadOnlyDictionary<string, FeatureData> FeatureDataDictionary => FeatureFactoryContext.FeatureDataDictionary;

        /// <summary>
        /// The service data the services were built from, indexed by service name.
        /// </summary>
        public IReadOnlyDictionary<string, ServiceData> ServiceDataDictionary => ServiceFactoryContext.ServiceDataDictionary;

        public ICommonDataPath CommonDataPath { get; }

        public RepositoryContainer RepositoryContainer { get; }

        public ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> ModelDiscoveryMechanism { get; }

        public IParameterPropertyAndQuantizationAccessWrapper ParameterPropertyAndQuantizationAccess { get; }

        public IInitialParameterValueProvider InitialParameterValueProvider { get; private set; }

        public IApplicationCache ApplicationCache { get; }

        public Logger Logger { get; }

        public IDirectoryService DirectoryService { get; }

        /// <summary>
        /// Components added to the aid later ask this provider for their initial values.
        /// </summary>
        public void UpdateInitialParameterValueProvider(IInitialParameterValueProvider initialParameterValueProvider)
        {
            InitialParameterValueProvider = initialParameterValueProvider;
        }
    }
}
