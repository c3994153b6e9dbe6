/*
 * Builds and caches the list of conditions that decides which firmware image segments apply to the
 * connected device. GetConditionsAsync starts from the data-defined conditions. On a
 * Bluetooth-capable protocol it adds conditions for the active image and, when the parameter
 * exists, the active parameter section, both read from the device. It then adds a style condition
 * derived from the hybrid circuit code and keeps only conditions whose Id appears in the condition
 * definitions. The result is cached until ClearCachedConditions is called, while EncryptionType
 * looks only at the data-defined build condition.
 */
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.Common.Parameters.Translators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

// ReSharper disable InconsistentNaming

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile
{
    public class FirmwareImageConditions : IFirmwareImageConditions
    {
        private static readonly ParameterIdentifier _hyrbridCircuitCodeParameterIdentifier = new ParameterIdentifier("HybridCircuitCode");

        private readonly SsiProtocol _protocol;
        private readonly FirmwarePlatform _platform;
        private readonly IDigitalParameterAccess _parameterAccess;
        private readonly IFirmwareImageKeyProvider _imageKeyProvider;
        private readonly IReadOnlyList<Condition> _dataDefinedConditions;
        private readonly IFirmwareImageStyleSelector _firmwareImageStyleSelector;
        private readonly IReadOnlyList<ConditionDefinition> _conditionDefinitions;
        /// <summary>
        /// Cached result of GetConditionsAsync; null means the list has not been built yet or was
        /// cleared.
        /// </summary>
        private IReadOnlyList<Condition> _conditions;

        public FirmwareImageConditions(SsiProtocol protocol, FirmwarePlatform platform,
            IDigitalParameterAccess parameterAccess,
            IFirmwareImageKeyProvider imageKeyProvider,
            IReadOnlyList<Condition> dataDefinedConditions,
            IFirmwareImageStyleSelector firmwareImageStyleSelector,
            IReadOnlyList<ConditionDefinition> conditionDefinitions)
        {
            _platform = platform;
            _protocol = protocol.ThrowIfNull(nameof(protocol));
            _parameterAccess = parameterAccess.ThrowIfNull(nameof(parameterAccess));
            _imageKeyProvider = imageKeyProvider.ThrowIfNull(nameof(imageKeyProvider));
            _conditionDefinitions = conditionDefinitions.ThrowIfNull(nameof(conditionDefinitions));
            _dataDefinedConditions = dataDefinedConditions.ThrowIfNull(nameof(dataDefinedConditions));
            _firmwareImageStyleSelector = firmwareImageStyleSelector.ThrowIfNull(nameof(firmwareImageStyleSelector));
        }

        public FirmwareEncryptionType EncryptionType
        {
            get
            {
                // The "build" Id is matched case-insensitively, and if it appears more than once
                // only the first entry counts.
                var buildCondition = _dataDefinedConditions.FirstOrDefault(x => x.Id.Equals("build", StringComparison.OrdinalIgnoreCase));
                // A missing build condition or the value "production" in any case gives Encrypted;
                // any other value, for example "Debug", gives Unencrypted.
                return buildCondition == null || buildCondition.Value.Equals("production", StringComparison.OrdinalIgnoreCase)
                    ? FirmwareEncryptionType.Encrypted
                    : FirmwareEncryptionType.Unencrypted;
            }
        }

        public void ClearCachedConditions()
        {
            // Forces the next GetConditionsAsync call to read the device parameters again instead
            // of returning the cached list.
            _conditions = null;
        }

        public async Task<IReadOnlyList<Condition>> GetConditionsAsync()
        {
            if (_conditions == null)
            {
                // Works on a copy so that neither the injected data-defined list nor an earlier
                // cached list is changed.
                var conditions = new List<Condition>(_dataDefinedConditions);
                if (_protocol.IsBluetoothCapable())
                {
                    var activeBluetoothImageParameter = _parameterAccess.GetActiveBluetoothImageParameter();
                    var activeImage = await _parameterAccess.RefreshCachedValueAsync<int>(activeBluetoothImageParameter).ConfigureAwait(false);
                    // The exception is thrown before _conditions is assigned, so nothing is cached
                    // and the next call tries the device again.
                    ThrowIfDynamicSectionInvalid(activeImage);
                    // The condition Id comes from the key provider for this platform, and the
                    // value is the section number as an invariant string, so active image 2
                    // becomes "2".
                    conditions.Add(new Condition(_imageKeyProvider.GetActiveImagePrefix(_platform), activeImage.ToString(CultureInfo.InvariantCulture)));

                    var activeBluetoothParameterSectionParameter = _parameterAccess.GetActiveBluetoothParameterSectionParameter();
                    // Some devices expose no parameter-section parameter; in that case only the
                    // active image condition is added.
                    if (activeBluetoothParameterSectionParameter != null)
                    {
                        var activeParameterSection = await _parameterAccess.RefreshCachedValueAsync<int>(activeBluetoothParameterSectionParameter.Value).ConfigureAwait(false);
                        ThrowIfDynamicSectionInvalid(activeParameterSection);
                        conditions.Add(new Condition(_imageKeyProvider.GetActiveParametersPrefix(_platform), activeParameterSection.ToString(CultureInfo.InvariantCulture)));
                    }
                }

                // The circuit code is read on every rebuild, whether or not the protocol is
                // Bluetooth-capable.
                var productCircuitCode = await _parameterAccess.ReadValueAsync<string>(_hyrbridCircuitCodeParameterIdentifier).ConfigureAwait(false);
                conditions.Add(new Condition
                {
                    Id = "style",
                    Value = _firmwareImageStyleSelector.GetFirmwareImageStyle(productCircuitCode, _conditionDefinitions)
                });
                // Conditions not named in the definitions are dropped here. For example, if the
                // definitions hold only "build" and "style", the active image and parameter
                // section conditions are removed.
                _conditions = ConstrainToDefinedConditions(conditions, _conditionDefinitions);
            }
            return _conditions;
        }

        /// <summary>
        /// Keeps input order and any duplicates, and matches Ids case-insensitively by scanning
        /// every definition for each condition.
        /// </summary>
        private static IReadOnlyList<Condition> ConstrainToDefinedConditions(IReadOnlyList<Condition> conditions, IReadOnlyList<ConditionDefinition> definitions)
        {
            var constrainedConditions = new List<Condition>(conditions.Count);
            foreach (var condition in conditions)
            {
                if (definitions.Any(x => x.Id.Equals(condition.Id, StringComparison.OrdinalIgnoreCase)))
                {
                    constrainedConditions.Add(condition);
                }
            }
            return constrainedConditions;
        }

        private static void ThrowIfDynamicSectionInvalid(int activeSection)
        {
            // Only sections 1 and 2 are valid; a device value such as 0 or 3 throws, and the value
            // is shown in the message.
            if (activeSection != 1 && activeSection != 2)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Could not determine the active dynamic section. Device returned {activeSection}."));
            }
        }

    }
}
