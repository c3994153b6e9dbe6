using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiStyleToCircuitCodeMap;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// Class that implements <see cref="IFirmwareImageStyleSelectorFactory"/> that helps construct an instance of <see cref="ProductAwareFirmwareImageStyleSelector"/>
    /// </summary>
    public class ProductAwareFirmwareImageStyleSelectorFactory : IFirmwareImageStyleSelectorFactory
    {
        /// <summary>
        /// Instance of <see cref="IFwiStyleToCircuitCodeMapDataProvider"/> used to help load fwstyletoproductcircuitcodemap.xml file 
        /// </summary>
        private readonly IFwiStyleToCircuitCodeMapDataProvider _fwiStyleToCircuitCodeMapDataProvider;

        /// <summary>
        /// Logger.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Constructs an instance of <see cref="ProductAwareFirmwareImageStyleSelectorFactory" />
        /// </summary>
        /// <param name="fwiStyleToCircuitCodeMapDataProvider">instance of IFwiStyleToCircuitCodeMapDataProvider</param>
        /// <param name="logger">instance of iCategorizedLogger.</param>
        public ProductAwareFirmwareImageStyleSelectorFactory(IFwiStyleToCircuitCodeMapDataProvider fwiStyleToCircuitCodeMapDataProvider, ICategorizedLogger logger)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
            _fwiStyleToCircuitCodeMapDataProvider = fwiStyleToCircuitCodeMapDataProvider.ThrowIfNull(nameof(fwiStyleToCircuitCodeMapDataProvider));
        }

        /// <summary>
        /// Creates a <see cref="IFirmwareImageStyleSelector"/>
        /// </summary>
        /// <param name="globalFirmwareUpdateAssetDataPath">Path to global firmware update asset data path</param>
        /// <returns>A firmware image style selector for products</returns>
        public Task<IFirmwareImageStyleSelector> CreateFirmwareImageStyleSelectorAsync(string globalFirmwareUpdateAssetDataPath)
        {
            globalFirmwareUpdateAssetDataPath.ThrowIfNullOrWhiteSpace(nameof(globalFirmwareUpdateAssetDataPath));

            // The map is loaded synchronously on each call, and the result is wrapped in a
            // completed task.
            IFirmwareImageStyleSelector selector = new ProductAwareFirmwareImageStyleSelector(_fwiStyleToCircuitCodeMapDataProvider.Load(
                globalFirmwareUpdateAssetDataPath),
                _logger);

            return Task.FromResult<IFirmwareImageStyleSelector>(selector);
        }
    }
}
