using System;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.PhysicalDefinitions;

namespace PRINOZO.FCP.Parameters.FirmwareMetadataProvider
{
    /// <summary>
    /// <para>
    /// Used to perform a post-load fixup of firmware metadata wherein volatile banks are accessed directly (i.e. not redirected through transitional blocks)
    /// and all parameters/set has volatile blocks are renamed (with a user configurable prefix).
    /// </para>
    /// <para>
    /// Example: Given a firmware metadata definition file at config version 9.7.0.0.0 with a volatile bank named "Volatile", prior to passing this data
    /// through this class, the block(s) in the bank would be named such as "Volatile_currentInputGain" to access block "currentInputGain". Here they
    /// would be named only "currentInputGain". Accesses to "currentInputGain" are directed at the volatile bank, as accesses to transitional set blocks
    /// are not forwarded to the backing bank.
    /// </para>
    /// </summary>
    public class ExplicitVolatileAccessFirmwareMetadataProvider : IFirmwareMetadataProvider
    {
        /// <summary>
        /// Applied to each cloned parameter name before it is added to the mirrored block, so the
        /// copies do not collide with the originals.
        /// </summary>
        private readonly Func<string, string> _volatileParameterNameTransformFunc;
        private readonly IFirmwareMetadataProvider _wrappedProvider;

        public ExplicitVolatileAccessFirmwareMetadataProvider(Func<string, string> volatileParameterNameTransformFunc,
                                                              IFirmwareMetadataProvider wrappedProvider)
        {
            _volatileParameterNameTransformFunc = volatileParameterNameTransformFunc;
            _wrappedProvider = wrappedProvider;
        }

        /// <summary>
        /// With the default prefix "volatile " the name "gain" becomes "volatile gain", and "~abc
        /// gain" becomes "~abc volatile gain".
        /// </summary>
        public ExplicitVolatileAccessFirmwareMetadataProvider(IFirmwareMetadataProvider wrappedProvider,
                                                              string volatileParameterNamePrefix = "volatile ")
            : this(name => FixName(name, volatileParameterNamePrefix), wrappedProvider) { }

        /// <inheritdoc cref="IFirmwareMetadataProvider.GetFirmwareMetadata" />
        public FirmwareMetadata GetFirmwareMetadata(FirmwareConfigurationVersion firmwareConfig, ICategorizedLogger logger)
        {
            // The wrapped provider runs first, so every change below is made in place on the
            // metadata it returns.
            logger.Debug("Forcing volatile access in firmware metadata.");
            var wrappedFwMetadata = _wrappedProvider.GetFirmwareMetadata(firmwareConfig, logger);
            return ForceMirroredOff(wrappedFwMetadata);
        }

        /// <summary>
        /// Walks only non-volatile banks, copies each mirrored block's parameters as renamed clones
        /// into its mirror, and unlinks both sides so accesses are no longer redirected.
        /// </summary>
        private FirmwareMetadata ForceMirroredOff(FirmwareMetadata metadata)
        {
            // only investigate non-volatile banks
            foreach (var memoryBank in metadata.MemoryBanks.Where(bank => !bank.IsVolatile)) {
                // only investigate blocks that have a mirrored block
                foreach (var memoryBlock in memoryBank.MemoryBlocks.Where(blk => blk.MirroredBlock != null)) {
                    // Resolved before the linkage is cleared below, because the lookup needs the
                    // block's MirroredBlock to find its partner.
                    var mirroredBankAndMemoryBlock = ParameterDefinitionStorage.GetMirroredBlockFor(metadata, memoryBank, memoryBlock);
                    var mirroredBlock = mirroredBankAndMemoryBlock.Item2;

                    // destroy mirror linkage
                    memoryBlock.MirroredBlock = null;
                    // Both sides are cleared so the partner is not picked up again as a mirrored
                    // block when its own bank is walked.
                    mirroredBlock.MirroredBlock = null;

                    // copy bitindexedparameters, then fix names
                    mirroredBlock.BitIndexedParameters.AddRange(memoryBlock.BitIndexedParameters.Select(bip => {
                                                                                                           // Cloned rather than shared, so renaming the copy
                                                                                                           // leaves the original name in the non-volatile
                                                                                                           // block.
                                                                                                           var newBip = bip.DeepClone();
                                                                                                           newBip.Name = _volatileParameterNameTransformFunc(newBip.Name);
                                                                                                           return newBip;
                                                                                                       }));

                    // copy parameters, then fix names
                    mirroredBlock.Parameters.AddRange(memoryBlock.Parameters.Select(param => {
                                                                                        var newParam = param.DeepClone();
                                                                                        newParam.Name = _volatileParameterNameTransformFunc(newParam.Name);
                                                                                        return newParam;
                                                                                    }));
                }
            }

            // This is the same instance the wrapped provider returned, now changed.
            return metadata;
        }

        private static string FixName(string input, string prefix)
        {
            // For a name that starts with "~", the prefix goes after the first space: with prefix
            // "v_", "~x gain" becomes "~x v_gain". If there is no space, IndexOf gives -1, so
            // insIdx is 0 and the prefix lands in front of the "~".
            if (input.StartsWith("~", StringComparison.Ordinal)) {
                // find first ' ' (after '~' prefix), and insert prefix after
                var insIdx = input.IndexOf(' ') + 1;
                return input.Substring(0, insIdx) + prefix + input.Substring(insIdx);
            }

            return prefix + input;
        }
    }
}
