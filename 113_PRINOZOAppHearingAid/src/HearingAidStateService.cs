using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// Changes a hearing aid to another marketed configuration of its catalog. Only a configuration
    /// of the same hardware (product profile, style, matrix and circuit) is compatible, as the tier
    /// choice offers; the change is made through the hearing aid's configuration update
    /// transaction, so listeners hear of it once it is done.
    /// </summary>
    public class HearingAidStateService : IHearingAidStateService
    {
        private readonly IVirtualHearingAid _virtualHearingAid;

        private IReadOnlyList<IMarketedHearingAidConfiguration> _configurations = Array.Empty<IMarketedHearingAidConfiguration>();

        private IMarketedHearingAidConfiguration _pendingConfiguration;

        public HearingAidStateService(IVirtualHearingAid virtualHearingAid)
        {
            _virtualHearingAid = virtualHearingAid.ThrowIfNull(nameof(virtualHearingAid));
        }

        public int IndexOfConfiguration(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey)
        {
            marketedHearingAidConfigurationKey.ThrowIfNull(nameof(marketedHearingAidConfigurationKey));

            _configurations = MarketedHearingAidConfigurationFactory.Common.GetAllMarketingConfigurationsForCatalog(
                marketedHearingAidConfigurationKey.CatalogId,
                _virtualHearingAid.VirtualHearingAidCreationData.RepositoryContainer);

            for (var index = 0; index < _configurations.Count; index++)
            {
                if (_configurations[index].MasterMarketingLineId == marketedHearingAidConfigurationKey.MasterMarketingLineId &&
                    _configurations[index].HearingAidConfigurationId == marketedHearingAidConfigurationKey.HearingAidConfigurationId)
                {
                    return index;
                }
            }

            return -1;
        }

        public CompatibilityResult ProcessConfigurationChange(int configurationIndex)
        {
            _pendingConfiguration = null;

            if (configurationIndex < 0 || configurationIndex >= _configurations.Count)
            {
                return CompatibilityResult.NotCompatible;
            }

            var currentConfiguration = _virtualHearingAid.HearingAidConfiguration;
            var targetConfiguration = _configurations[configurationIndex];

            if (currentConfiguration.ProductProfile != targetConfiguration.ProductProfile ||
                currentConfiguration.Style != targetConfiguration.Style ||
                currentConfiguration.Matrix.Output != targetConfiguration.Matrix.Output ||
                currentConfiguration.Matrix.Gain != targetConfiguration.Matrix.Gain ||
                currentConfiguration.CircuitConfiguration.Name != targetConfiguration.CircuitConfiguration.Name)
            {
                return CompatibilityResult.NotCompatible;
            }

            _pendingConfiguration = targetConfiguration;
            return CompatibilityResult.Compatible;
        }

        public Task ContinueConfigurationChangeAsync()
        {
            if (_pendingConfiguration == null)
            {
                throw new InvalidOperationException("No compatible configuration change has been processed.");
            }

            // The catalog lists configurations without a side; the aid keeps its own CROS type,
            // side and hardware style and takes the catalog identity of the new configuration.
            var currentConfiguration = _virtualHearingAid.HearingAidConfiguration;
            var newConfiguration = MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(
                new MarketedHearingAidConfigurationKey(
                    _pendingConfiguration.CatalogId,
                    _pendingConfiguration.MasterMarketingLineId,
                    _pendingConfiguration.HearingAidConfigurationId,
                    currentConfiguration.CrosDeviceType,
                    currentConfiguration.Side,
                    currentConfiguration.HardwareParameterSetStyle),
                _virtualHearingAid.VirtualHearingAidCreationData.RepositoryContainer);

            _pendingConfiguration = null;

            // Nothing else depends on the configuration here, so the transaction ends at once; its end
            // tells listeners the change is complete (the marketed controller takes the new key).
            ((ITransactionalMatrixChangeListener)_virtualHearingAid).BeginHearingAidConfigurationUpdateTransaction(newConfiguration).Dispose();

            return Task.CompletedTask;
        }
    }
}
