/*
 * Declares how hearing aid configurations are built from a configuration key or in bulk for one
 * logical parameter interface version. Each method takes either a repository container or an
 * instrument configuration provider as its data source, plus an optional application cache
 * override.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// Builds hearing aid configurations from the rows of an instrument configuration provider.
    /// </summary>
    public interface IHearingAidConfigurationFactory
    {
        /// <summary>
        /// The overload taking a repository container as its data source.
        /// </summary>
        IHearingAidConfiguration CreateHearingAidConfiguration(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer repositoryContainer, IApplicationCache applicationCacheOverride = null);

        /// <summary>
        /// The overload taking an instrument configuration provider as its data source.
        /// </summary>
        IHearingAidConfiguration CreateHearingAidConfiguration(IHearingAidConfigurationKey hearingAidConfigurationKey, IInstrumentConfigurationProvider aidConfigurationProvider, IApplicationCache applicationCacheOverride = null);

        /// <summary>
        /// Returns a read-only list for one LPI version. The style flag mirrors the provider's
        /// method of the same name.
        /// </summary>
        IReadOnlyList<IHearingAidConfiguration> GetAllHearingAidConfigurationsForLpiVersion(LogicalParameterInterfaceVersion lpiVersion, bool includeAllHardwareParameterSetStyles, IInstrumentConfigurationProvider dataProvider, IApplicationCache applicationCacheOverride = null);
    }
}
