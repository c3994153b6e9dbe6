using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Discovery;
using PRINOZO.VirtualFitting.Services.Framework.Data;
using PRINOZO.VirtualFitting.Services.Framework.Discovery;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.AcousticTranslations.Factory;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using EAModelCreationContext = PRINOZO.Common.EAModel.EAModelCreationContext;

// ReSharper disable once CheckNamespace
namespace PRINOZO.VirtualFitting.HearingAid.Factory
{
    /// <summary>
    /// Creates an IVirtualHearingAid starting with those services not included in the VirtualHearingAidCreationData and plugging in the VirtualHearingAidCreationData.
    /// </summary>
    public class VirtualHearingAidFactory : VirtualHearingAidFactoryBase, IVirtualHearingAidFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualHearingAidFactory"/> class.
        /// </summary>
        /// <param name="virtualHearingAidCreationData">The VHA creation data for the new virtual hearing aid.</param>
        public VirtualHearingAidFactory(VirtualHearingAidCreationData virtualHearingAidCreationData) : base(virtualHearingAidCreationData)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualHearingAidFactory"/> class; what is not given falls back
        /// to the defaults of <see cref="VirtualHearingAidFactoryBase"/>.
        /// </summary>
        public VirtualHearingAidFactory(
            ICommonDataPath commonDataPath,
            RepositoryContainer dataAccess,
            FeatureDiscoveryMechanism featureDiscoveryMechanism = null,
            VirtualFittingServiceDiscoveryMechanism serviceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> eaModelDiscoveryMechanism = null,
            IReadOnlyDictionary<string, FeatureData> featureData = null,
            IReadOnlyDictionary<string, ServiceData> serviceData = null,
            IApplicationCache applicationCache = null,
            Logger logger = null,
            IDirectoryService directoryService = null,
            IFactoryOptions options = null)
            : base(commonDataPath, dataAccess, featureDiscoveryMechanism, serviceDiscoveryMechanism, eaModelDiscoveryMechanism,
                featureData, serviceData, applicationCache, logger, directoryService, options)
        {
        }

        ///<summary>
        /// Gets a value indicating whether to use the electroacoustic model or default to the classic model.
        ///</summary>
        ///<value><c>true</c> if uses electroacoustic; otherwise, <c>false</c> to use the classic IPartialFitModel.</value>
        protected override bool ThisFactoryUsesElectroAcousticModel => true;
    }
}
