/*
 * Creates FirmwareImageConditions objects that share this factory's protocol, key provider and
 * parameter access. Each call builds a fresh style selector from the given asset data path.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.Common.Parameters.Translators;
using System.Collections.Generic;
using System.Threading.Tasks;

// ReSharper disable InconsistentNaming

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile
{
    public class FirmwareImageConditionsFactory : IFirmwareImageConditionsFactory
    {
        private readonly SsiProtocol _protocol;
        private readonly IFirmwareImageKeyProvider _imageKeyProvider;

        /// <summary>
        /// This field is not assigned by the constructor. It is passed on as it stands when
        /// CreateImageConditionsAsync runs, and FirmwareImageConditions throws if it is still null
        /// then.
        /// </summary>
        [NeedsDependency]
        private readonly IDigitalParameterAccess _parameterAccess;

        [SubMembersNeedDependencies]
        private readonly IFirmwareImageStyleSelectorFactory _firmwareImageStyleSelectorFactory;

        public FirmwareImageConditionsFactory(SsiProtocol protocol,
            IFirmwareImageKeyProvider imageKeyProvider,
            IFirmwareImageStyleSelectorFactory firmwareImageStyleSelectorFactory)
        {
            _protocol = protocol.ThrowIfNull(nameof(protocol));
            _imageKeyProvider = imageKeyProvider.ThrowIfNull(nameof(imageKeyProvider));
            _firmwareImageStyleSelectorFactory = firmwareImageStyleSelectorFactory.ThrowIfNull(nameof(firmwareImageStyleSelectorFactory));
        }

        public async Task<IFirmwareImageConditions> CreateImageConditionsAsync(FirmwarePlatform platform, IReadOnlyList<Condition> dataDefinedConditions,
            IReadOnlyList<ConditionDefinition> conditionDefinitions, string globalFirmwareUpdateAssetDataPath)
        {
            // The selector is built and awaited before the conditions object is constructed. If
            // the selector factory fails, as the product-agnostic factory always does with
            // NotSupportedException, no conditions object is returned.
            var firmwareImageStyleSelector = await _firmwareImageStyleSelectorFactory.CreateFirmwareImageStyleSelectorAsync(globalFirmwareUpdateAssetDataPath).ConfigureAwait(false);
            return new FirmwareImageConditions(_protocol, platform, _parameterAccess, _imageKeyProvider,
                dataDefinedConditions, firmwareImageStyleSelector, conditionDefinitions);
        }

    }
}
