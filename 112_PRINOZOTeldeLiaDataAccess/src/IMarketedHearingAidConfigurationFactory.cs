/*
 * Declares how marketed hearing aid configurations are built: singly from a key or from wireless
 * discovery fields, or in bulk for a catalog or for one hearing aid configuration. Data comes from
 * a repository container or an instrument configuration provider, and an application cache can be
 * overridden.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// Builds marketed hearing aid configurations from a key, from the fields of a wireless
    /// discovery, or for a whole catalog.
    /// </summary>
    public interface IMarketedHearingAidConfigurationFactory
    {
        /// <summary>
        /// The key-based overload, reading from a repository container.
        /// </summary>
        IMarketedHearingAidConfiguration CreateMarketedHearingAidConfiguration(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey, RepositoryContainer repositoryContainer, IApplicationCache applicationCacheOverride = null);

        /// <summary>
        /// The same, reading from an instrument configuration provider.
        /// </summary>
        IMarketedHearingAidConfiguration CreateMarketedHearingAidConfiguration(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey, IInstrumentConfigurationProvider dataProvider, IApplicationCache applicationCacheOverride = null);

        /// <summary>
        /// Builds the configuration from named fields, given as a string-to-object map, instead of
        /// a key.
        /// </summary>
        IMarketedHearingAidConfiguration CreateMarketedHearingAidConfiguration(IDictionary<string, object> wirelessDiscoveryFields, IInstrumentConfigurationProvider aidConfigurationProvider, IApplicationCache applicationCacheOverride = null);

        /// <summary>
        /// Both filter flags default to false, as in the provider's catalog query.
        /// </summary>
        IReadOnlyList<IMarketedHearingAidConfiguration> GetAllMarketingConfigurationsForCatalog(int catalogId, RepositoryContainer repositoryContainer, IApplicationCache applicationCacheOverride = null, bool onlyPiccoloAndForward = false, bool excludeFittingSoftwareReadOnlyRecords = false);

        IReadOnlyList<IMarketedHearingAidConfiguration> GetAllMarketingConfigurationsForCatalog(int catalogId, IInstrumentConfigurationProvider dataProvider, IApplicationCache applicationCacheOverride = null, bool onlyPiccoloAndForward = false, bool excludeFittingSoftwareReadOnlyRecords = false);

        /// <summary>
        /// Lists every marketed variant of one hearing aid configuration id.
        /// </summary>
        IReadOnlyList<IMarketedHearingAidConfiguration> GetAllMarketingConfigurationsForHearingAidConfiguration(int hearingAidConfigurationId, IInstrumentConfigurationProvider dataProvider, IApplicationCache applicationCacheOverride = null);
    }
}
