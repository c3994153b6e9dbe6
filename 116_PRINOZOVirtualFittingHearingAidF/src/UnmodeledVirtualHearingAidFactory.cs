using PRINOZO.Common.Extensions.System;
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
    /// Creates an unmodeled IVirtualHearingAid.
    /// </summary>
    public class UnmodeledVirtualHearingAidFactory : VirtualHearingAidFactoryBase, IVirtualHearingAidFactory
    {
        ///<summary>
        /// Gets a value indicating whether to use the electroacoustic model or default to the classic model.
        ///</summary>
        ///<value><c>true</c> if uses electroacoustic; otherwise, <c>false</c> to use the classic IPartialFitModel.</value>
        protected override bool ThisFactoryUsesElectroAcousticModel => false;
    }
}
