/*
 * Builds the device firmware update script step that carries the manufacturer data area from the
 * source firmware to the target firmware. The constructor merges factory-setting values and
 * application overrides into one change set, drops that set when the source device already holds
 * those values, and checks whether the source definition is compatible with the target. When
 * changes are needed, it also prepares a zeroed 194-byte target group buffer and the element
 * access, request and bitstream factories over it.
 * CreateScriptElementsForManufacturerDataAreaAsync then either registers the data for plain
 * preservation or returns a save element or a write element. A write element is built by encoding
 * the merged values into that buffer.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using System.Threading.Tasks;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies
{
    /// <summary>
    /// DFU script strategy to provide scripting support for migration of the MDA context parameters from the source
    /// firmware to the target firmware. New or overridden values are applied to the target, otherwise the
    /// existing values are preserved where possible.
    /// </summary>
    public class ManufacturerContextMigrationStrategy : IManufacturerContextMigrationStrategy
    {
        public ManufacturerContextMigrationStrategy(
            ILogicalParameterMigrationContext migrationContext,
            ILogicalParameterEntityEquivalenceComparator equivalenceComparator,
            ILogicalParameterGroupPreservationCandidate manufacturerDataAreaContextGroupPreservationCandidate,
            IParameterMigrationRegistrar parameterMigrationRegistrar,
            ICategorizedLogger log,
            DigitalInstrumentValues sourceDeviceCurrentMdaParameters,
            DigitalInstrumentValues targetMdaParametersToOverride = null,
            DigitalInstrumentValues targetDeviceFactorySettingsMdaParameters = null,
            IContextPropertyProvider targetFirmwareContextPropertyProviderOptionalInstance = null,
            ILogicalElementAccess logicalElementAccessOptionalInstance = null,
            ILogicalGroupBufferBackedReaderWriter groupReaderWriterOptionalInstance = null,
            IProtocolContextRequestFactory protocolContextRequestFactoryOptionalInstance = null,
            ILpiProtocolContextRequestBitstreamFactory bitstreamFactoryOptionalInstance = null)
        {
            // Every required dependency is null-checked before any work, so a missing one fails at
            // construction rather than while the script is being built.
            this._log = log.ThrowIfNull(nameof(log));
            this._migrationContext = migrationContext.ThrowIfNull(nameof(migrationContext));
            this._equivalenceComparator = equivalenceComparator.ThrowIfNull(nameof(equivalenceComparator));
            this._sourceMdaGroupCandidate = manufacturerDataAreaContextGroupPreservationCandidate.ThrowIfNull(nameof(manufacturerDataAreaContextGroupPreservationCandidate));
            this._parameterMigrationRegistrar = parameterMigrationRegistrar.ThrowIfNull(nameof(parameterMigrationRegistrar));
            sourceDeviceCurrentMdaParameters.ThrowIfNull(nameof(sourceDeviceCurrentMdaParameters));

            // Factory settings only add values for parameters the source device lacks. Removing
            // the factory entries whose keys intersect the source keys leaves only the new ones:
            // factory {A, B} with source {A} leaves {B}.
            if (targetDeviceFactorySettingsMdaParameters is object)
            {
                this._targetDeviceOverridesOrNewValues = new DigitalInstrumentValues(
                    targetDeviceFactorySettingsMdaParameters.Except(
                        targetDeviceFactorySettingsMdaParameters.Intersect(
                            sourceDeviceCurrentMdaParameters.Keys)));
                if (this._targetDeviceOverridesOrNewValues.Count > 0)
                {
                    this._log.Info($"New MDA parameter values not present in the source device will be taken from factory settings: {Environment.NewLine}\t{this._targetDeviceOverridesOrNewValues}");
                }
            }

            // Application overrides are applied on top of any factory-derived new values. When
            // there were no factory settings, they form the whole change set.
            if (targetMdaParametersToOverride is object)
            {
                if (this._targetDeviceOverridesOrNewValues is object)
                {
                    this._targetDeviceOverridesOrNewValues.AddRange(targetMdaParametersToOverride);
                }
                else
                {
                    this._targetDeviceOverridesOrNewValues = targetMdaParametersToOverride.Clone();
                }
                this._log.Info($"Target device MDA overrides specified by application: {Environment.NewLine}\t{targetMdaParametersToOverride}");
            }

            // The change set is discarded when every entry already equals the source device's
            // current value. An empty set also passes the All check and is discarded. When the
            // field is null, the null-conditional yields null, which is not true, so the block is
            // skipped.
            if (this._targetDeviceOverridesOrNewValues?.All(x => sourceDeviceCurrentMdaParameters.TryGetValue(x.Key, out object value) && value.Equals(x.Value)) == true)
            {
                this._log.Info($"The source device MDA parameter values match any new or overridden MDA parameter values already.");
                this._targetDeviceOverridesOrNewValues = null;
            }

            // Compatibility is tested on the whole group definition first. Only if that fails is
            // the single parameter keyed 851 tested on its own.
            this._isSourceParameterDefinitionCompatibleWithTarget = this._equivalenceComparator.GetIsGroupDefinitionEquivalent(this._sourceMdaGroupCandidate.SourceDefinition);
            if (!this._isSourceParameterDefinitionCompatibleWithTarget)
            {
                this._isSourceParameterDefinitionCompatibleWithTarget = this._equivalenceComparator.GetIsParameterDefinitionCompatible(this._sourceMdaGroupCandidate.SourceDefinition.Parameters[851]);
            }

            // Returning here leaves the buffer, element access and factory fields unset. This is
            // sufficient because, with a null change set and a compatible definition, the script
            // method always returns or throws in its preservation branches and never reaches the
            // code that uses those fields.
            if (this._isSourceParameterDefinitionCompatibleWithTarget
                && this._targetDeviceOverridesOrNewValues is null)
            {
                this._log.Info($"The MDA group or parameter definition is eligible to be preserved (or is already being preserved)"
                    + $" and there are no MDA value changed required as part of this DFU.");
                return;
            }

            // Without an injected provider, context properties come from the target firmware's
            // logical definition. The element access and the bitstream encoding later rely on
            // them.
            this._targetContextProperties = targetFirmwareContextPropertyProviderOptionalInstance
                ?? new ContextPropertyProvider(this._migrationContext.TargetLogicalFirmwareMetadata.Definition);
            // The target's position of parameter 851 is captured here so that CreateElementKey can
            // address its individual elements.
            this._targetManufacturerDataParameterIndex = this._sourceMdaGroupCandidate.TargetDefinition.Parameters[851].Index;

            // dummy values will get overwritten, so choose one large enough to hold any known Manufacturer parameter
            this._targetGroupBufferReaderWriter = groupReaderWriterOptionalInstance
                ?? new LogicalGroupBufferBackedReaderWriter(
                    this._sourceMdaGroupCandidate.Ancestor.TargetDefinition.Index,
                    this._sourceMdaGroupCandidate.TargetDefinition,
                    this._log,
                    new byte[this._largestKnownMdaLength],
                    new AddressRange(0, this._largestKnownMdaLength),
                    false);

            // Writes 194 zero bytes into the buffer, so any bit not written by a parameter value
            // reads back as zero when the update bytes are collected.
            this._targetGroupBufferReaderWriter.WriteBytesToBuffer(Enumerable.Repeat(0, this._largestKnownMdaLength).Select(x => (byte)x).ToArray(), 0, this._largestKnownMdaLength, 0);

            var codec = new NonCompressedLogicalParameterCodec(this._log.ParentLogger);
            // The same buffer object is passed as both the reader and the writer, so values
            // written through element access land in the bytes read back later.
            this._logicalElementAccess = logicalElementAccessOptionalInstance
                ?? new LogicalElementAccess(
                    this._targetGroupBufferReaderWriter,
                    this._targetGroupBufferReaderWriter,
                    this._migrationContext.TargetLogicalFirmwareMetadata.Instantiation,
                    this._targetContextProperties,
                    codec);
            this._requestContextFactory = protocolContextRequestFactoryOptionalInstance ?? ProtocolContextRequestFactory.Common;
            this._lpiBitstreamFactory = bitstreamFactoryOptionalInstance ?? new LpiProtocolContextRequestBitstreamFactory();
        }

        /// <summary>
        /// Chooses the cheapest script element that still yields the right target data. With no
        /// change set, it prefers registering the whole manufacturer context, then the group, then
        /// saving the single parameter by either supported opcode. Otherwise, it writes the merged
        /// values into the buffer and emits either a bit-per-entry array update or a framed
        /// compressed LPI context write, depending on device capabilities.
        /// </summary>
        public async Task<IParameterScriptElement> CreateScriptElementsForManufacturerDataAreaAsync(DigitalInstrumentValues sourceDeviceMdaValues)
        {
            if (this._targetDeviceOverridesOrNewValues is null)
            {
                // Preservation is tried from the widest scope to the narrowest. Registering the
                // ancestor context covers the group, so only one registration is made, and null is
                // returned because no script element is needed.
                if (this._sourceMdaGroupCandidate.Ancestor.CanPreserveEntireEntity)
                {
                    this._log.Info($"No MDA target values need to be updated, and the Manufacturer context will be saved.");
                    this._parameterMigrationRegistrar.RegisterForPreservation(this._sourceMdaGroupCandidate.Ancestor);
                    return null;
                }
                else if (this._sourceMdaGroupCandidate.CanPreserveEntireEntity)
                {
                    this._log.Info($"No MDA target values need to be updated, and the ManufacturerData group will be saved.");
                    this._parameterMigrationRegistrar.RegisterForPreservation(this._sourceMdaGroupCandidate);
                    return null;
                }
                else if (this._isSourceParameterDefinitionCompatibleWithTarget)
                {
                    // the definition can be preserved as-is so we can just save the parameter
                    if (this._migrationContext.ScriptElementFactory.SupportedScriptCommandCapabilities.Contains(DfuGetScriptCapabilities.SaveParameterInContextById))
                    {
                        this._log.Info($"No MDA target values need to be updated, and the ManufacturerDataArea parameter will be saved using the opcode {DfuGetScriptOpcodes.SaveParameterInContextById}.");
                        return new SaveParametersInContextByIdScriptElement(
                            this._sourceMdaGroupCandidate.Ancestor.Id,
                            new[] { this._sourceMdaGroupCandidate.SourceDefinition.Parameters[851] });
                    }

                    if (this._migrationContext.ScriptElementFactory.SupportedScriptCommandCapabilities.Contains(DfuGetScriptCapabilities.SaveParameterArrayInContextById))
                    {
                        this._log.Info($"No MDA target values need to be updated, and the ManufacturerDataArea parameter will be saved using the opcode {DfuGetScriptOpcodes.SaveParameterArrayInContextById}.");
                        // The array-save range runs from bit 0 for 194 * 8 = 1552 bits, which is
                        // the full fixed buffer length expressed in bits.
                        return new SaveParameterArrayByIdScriptElement(
                            this._sourceMdaGroupCandidate.Ancestor.Id,
                            this._sourceMdaGroupCandidate.Id,
                            851,
                            this._log,
                            0,
                            this._largestKnownMdaLength * 8,
                            1);
                    }

                    this._log.Error($"The device does not support any DFU parameter script opcodes that can be used to save a parameter; the MDA cannot be saved.");
                    throw new InvalidOperationException($"The device does not support any known DFU parameter script opcodes which can be used to save the ManufacturerDataArea parameter.");
                }
            }

            // The buffer-based rewrite assumes the group holds exactly one parameter on both
            // sides. A group with more than one parameter is rejected here.
            if (this._sourceMdaGroupCandidate.SourceDefinition.Parameters.Count > 1 ||
                this._sourceMdaGroupCandidate.TargetDefinition.Parameters.Count > 1)
            {
                this._log.Error($"More than one LPI parameter definition exists in group {this._sourceMdaGroupCandidate.Name} in the source or target LPI group definition. Code changes are required to account for this.");
                throw new InvalidOperationException($"More than one LPI parameter definition exists in group {this._sourceMdaGroupCandidate.Name} in the source or target LPI group definition. Code changes are required to account for this.");
            }

            // Single throws when a definition has no parameters, so these discards also reject
            // empty source or target groups before anything is encoded.
            _ = this._sourceMdaGroupCandidate.SourceDefinition.Parameters.Single().Value;
            _ = this._sourceMdaGroupCandidate.TargetDefinition.Parameters.Single().Value;

            var targetInstantiation = this._migrationContext.TargetLogicalFirmwareMetadata.Instantiation;

            DigitalInstrumentValues targetDeviceMdaValues = new DigitalInstrumentValues(sourceDeviceMdaValues);

            // Overrides replace the source values through the indexer, so an override wins over
            // the device's current value for the same key.
            foreach (var valueToOverride in this._targetDeviceOverridesOrNewValues ?? Enumerable.Empty<KeyValuePair<ParameterIdentifier, object>>())
            {
                targetDeviceMdaValues[valueToOverride.Key] = valueToOverride.Value;
            }

            // Source parameters that have no definition in the target instantiation are removed,
            // because they could not be encoded into the target layout.
            foreach (var kvp in sourceDeviceMdaValues)
            {
                if (!this._migrationContext.TargetLogicalFirmwareMetadata.Instantiation.TryGetDefinitionFor(kvp.Key, out _))
                {
                    targetDeviceMdaValues.Remove(kvp.Key);
                }
            }

            // Encodes every remaining value into the zeroed target buffer through the element
            // access built in the constructor.
            await WriteDigitalInstrumentValuesToBufferAsync(targetDeviceMdaValues, this._logicalElementAccess, targetInstantiation).ConfigureAwait(false);

            bool supportsGenericCompressedLpiContextReadWrite = this._migrationContext.ScriptElementFactory.SupportedScriptCommandCapabilities.Contains(DfuGetScriptCapabilities.CompressedWriteLpiContext);
            // Always reads the full 194 bytes, regardless of how many bytes the written values
            // actually cover.
            var updateBytes = this._targetGroupBufferReaderWriter.ReadBytesFromBuffer(0, this._largestKnownMdaLength);
            this._log.Info("The manufacturing data area parameter bytes to be updated, starting at index 0, are as follows:" + Environment.NewLine + $"\t{updateBytes.ToHexString(" ")}");
            byte[] scriptBytes = null;

            // Without the compressed LPI context write capability, the fallback is the OR-value
            // array update. If that is also unavailable, the method throws instead of returning a
            // partial result.
            if (!supportsGenericCompressedLpiContextReadWrite)
            {
                if (!this._migrationContext.ScriptElementFactory.SupportedScriptCommandCapabilities.Contains(DfuGetScriptCapabilities.UpdateParameterArrayByIdWithOrValue))
                {
                    this._log.Error($"No supported DFU script opcodes available to write the required updates to the ManufacturerDataArea parameter.");
                    throw new InvalidOperationException($"No supported DFU script opcodes available to write the required updates to the ManufacturerDataArea parameter.");
                }

                // Expands each byte into eight 0/1 entries, most significant bit first, giving 194
                // * 8 = 1552 entries. For example, byte 0xA0 becomes 1,0,1,0,0,0,0,0.
                List<byte> orBytes = new List<byte>(updateBytes.Length * 8);
                for (int x = 0; x < updateBytes.Length; x++)
                {
                    for (int y = 7; y >= 0; /* not x! */)
                    {
                        // The post-decrement uses y for the shift before reducing it, so the masks
                        // run from 0x80 down to 0x01. This decrement is also what ends the inner
                        // loop.
                        byte bitmask = (byte)(1 << y--);
                        var set = (updateBytes[x] & bitmask) != 0;
                        orBytes.Add((byte)(set ? 1 : 0));
                    }
                }

                // The update targets the ancestor, group and parameter IDs from the target
                // definition, and the bit entries are passed as doubles.
                var splitLpiProcessingGroupDefinitionId = this._sourceMdaGroupCandidate.Ancestor.TargetDefinition.Id;
                var targetGroupId = this._sourceMdaGroupCandidate.TargetDefinition.Id;
                var targetParameterId = this._sourceMdaGroupCandidate.TargetDefinition.Parameters.Single().Key;

                return new UpdateParameterArrayByIdScriptElement(
                    splitLpiProcessingGroupDefinitionId,
                    targetGroupId,
                    targetParameterId,
                    false,
                    0,
                    1,
                    0,
                    orBytes.Select(x => (double)x).ToArray(),
                    this._log);
            }

            // Creates one element key per bit, 1552 in total. The Select method group passes each
            // bit position to CreateElementKey as the element index.
            var protocolContextRequests = this._requestContextFactory.CreateProtocolContextRequests(
                Enumerable.Range(0, updateBytes.Length * 8).Select(this.CreateElementKey).ToList());
            var scriptBytesOfSource = this._lpiBitstreamFactory.GetUncompressedWriteBitstreamBytesFromRequestAndData(
                protocolContextRequests,
                updateBytes,
                this._targetContextProperties);

            // The element is framed as one opcode byte, then a two-byte big-endian payload length,
            // then the payload. For example, a 300-byte payload gives 3 + 300 bytes, with length
            // bytes 0x01 0x2C, so the payload length must fit in two bytes.
            scriptBytes = new byte[scriptBytesOfSource.Length + 3];
            scriptBytes[0] = (byte)DfuGetScriptOpcodes.CompressedWriteLpiContext;
            Array.Copy(scriptBytesOfSource.Length.ToBigEndianBytes(2), 0, scriptBytes, 1, 2);
            Array.Copy(scriptBytesOfSource, 0, scriptBytes, 3, scriptBytesOfSource.Length);

            return new ArbitraryParameterScriptOpcodeAndDataScriptElement(
                DfuGetScriptOpcodes.CompressedWriteLpiContext,
                scriptBytes);
        }

        /// <summary>
        /// The key combines the target ancestor index, the target group index and the captured
        /// parameter index with the element (bit) position.
        /// </summary>
        private ElementKey CreateElementKey(int index)
        {
            return new ElementKey(this._sourceMdaGroupCandidate.Ancestor.TargetDefinition.Index, this._sourceMdaGroupCandidate.TargetDefinition.Index, (ushort)this._targetManufacturerDataParameterIndex, index);
        }

        /// <summary>
        /// Single-element parameters are written in one call. Multi-element parameters are encoded
        /// by their definition, and each encoded value is paired in order with the next element
        /// key.
        /// </summary>
        private static async Task WriteDigitalInstrumentValuesToBufferAsync(DigitalInstrumentValues values, ILogicalElementAccess elementAccess, IElementDefinitionStorage elementDefinitions)
        {
            foreach (var kvp in values)
            {
                var identifier = kvp.Key;

                var keys = elementDefinitions.GetElementKeys(identifier);
                if (keys.Length == 1)
                {
                    // just a value with a single element - do it the quick way

                    await elementAccess.WriteElementValuesAsync(new[] { new KeyValuePair<ElementKey, object>(keys[0], kvp.Value) })
                        .ConfigureAwait(false);
                }
                else
                {
                    // multielement; the keys should already be in the correct order, so just write one element at a time
                    var encodedValues = (IEnumerable)((IMultiElementDefinition)elementDefinitions.GetDefinitionFor(identifier))
                        .EncodeMultiElementParameterValue(kvp.Value);
                    // The index advances once per encoded value. It therefore relies on the
                    // encoded sequence matching the order and count of the keys returned by
                    // GetElementKeys.
                    int index = 0;
                    foreach (var elementValue in encodedValues)
                    {
                        await elementAccess.WriteElementValuesAsync(new[] { new KeyValuePair<ElementKey, object>(keys[index++], elementValue) })
                            .ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Fixed buffer size in bytes for the manufacturer data parameter. It sets the buffer
        /// allocation, the zero fill, the readback and every bit count (194 * 8 = 1552).
        /// </summary>
        private readonly int _largestKnownMdaLength = 194;

        private readonly ICategorizedLogger _log;

        private readonly IParameterMigrationRegistrar _parameterMigrationRegistrar;
        private readonly ILogicalParameterMigrationContext _migrationContext;
        private readonly ILogicalParameterEntityEquivalenceComparator _equivalenceComparator;

        private readonly ILogicalParameterGroupPreservationCandidate _sourceMdaGroupCandidate;

        private readonly IContextPropertyProvider _targetContextProperties;
        /// <summary>
        /// Null means no target value has to change. It is set to null when the source already
        /// matches every new or overridden value.
        /// </summary>
        private readonly DigitalInstrumentValues _targetDeviceOverridesOrNewValues;
        private readonly ILogicalElementAccess _logicalElementAccess;
        private readonly ILogicalGroupBufferBackedReaderWriter _targetGroupBufferReaderWriter;
        private readonly IProtocolContextRequestFactory _requestContextFactory;
        private readonly ILpiProtocolContextRequestBitstreamFactory _lpiBitstreamFactory;
        private readonly int _targetManufacturerDataParameterIndex;
        /// <summary>
        /// True when either the whole group definition or the single parameter definition is
        /// compatible with the target. When true, the parameter-level save path is allowed.
        /// </summary>
        private readonly bool _isSourceParameterDefinitionCompatibleWithTarget;
    }
}
