/*
 * Resolves a name collision between two non-volatile parameters held in paired memory blocks by
 * choosing the block the device reports as active. On the first usable call it finds the governing
 * parameter key, taken from the block with the lowest image number, and caches its definition. If
 * no definition results, it marks itself inapplicable and returns nothing from then on. The active
 * image is read from the device once and cached. Each block's image number is then compared with
 * it to decide the key order passed to GenerateResult. None of this cached state is ever reset, so
 * each instance keeps the first answers it finds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Protocols;

namespace PRINOZO.FCP.Parameters.ParameterMapping
{
    public class MorseDualImageConflictResolver : DualImageConflictResolverBase
    {
        public static readonly string GoverningParameterName = "ActiveStaticSectionIdentifier";

        /// <summary>
        /// Decoded value that marks image "1" as active. Any other decoded value selects image "2".
        /// </summary>
        private static readonly byte[] ActiveBluetoothImageCode = { 1, 8, 0 };

        /// <summary>
        /// Image number of the active block. It stays null until the first conflict that reaches
        /// the device read.
        /// </summary>
        private string _activeMemoryBlockSuffix;
        private ParameterKey _governingParameterKey;
        private ParameterDefinition<List<byte>> _governingDefinition;
        /// <summary>
        /// Set once no governing definition is found. From then on every call returns no resolution
        /// without doing any lookups.
        /// </summary>
        private bool _doesNotApplyToCurrentDevice;

        /// <summary>
        /// The mode defaults to Prefix. All device-specific state is filled lazily in
        /// ResolveCollision.
        /// </summary>
        public MorseDualImageConflictResolver(
            IProtocol protocol,
            IParameterDefinitionStorage definitions,
            Mode resolutionMode = Mode.Prefix)
            : base(protocol, definitions, resolutionMode)
        {
        }

        public Mode ResolutionMode
        {
            get
            {
                return _resolutionMode;
            }
        }

        /// <summary>
        /// Returns an empty sequence when the resolver does not apply, the conflict is not exactly
        /// two non-volatile keys, or the first block has no dual-image partner. Otherwise it
        /// returns GenerateResult with the active block's key first.
        /// </summary>
        public override IEnumerable<KeyValuePair<ParameterIdentifier, MirroredParameterPair>> ResolveCollision(
            ParameterIdentifier conflictName,
            IList<MirroredParameterPair> conflictingParameters,
            ICategorizedLogger logger)
        {
            if (_doesNotApplyToCurrentDevice)
            {
                return Enumerable.Empty<KeyValuePair<ParameterIdentifier, MirroredParameterPair>>();
            }

            // This algorithm currently only knows how to deal with non-volatile parameters being dual images
            // And since it currently only resolves a conflict between a pair of non-volatile parameters we bail early if there's not a pair
            if (conflictingParameters.Count != 2)
            {
                return Enumerable.Empty<KeyValuePair<ParameterIdentifier, MirroredParameterPair>>();
            }

            var pair1 = conflictingParameters[0];
            var pair2 = conflictingParameters[1];

            // The lookup runs only while no key is cached. A failed lookup also sets the
            // inapplicable flag, so it is not retried.
            if (_governingParameterKey == null)
            {
                // Keys whose block yields no image number are dropped. Of the rest, the smallest
                // image number under the default string ordering wins; for example, "1" is chosen
                // over "2".
                _governingParameterKey = _definitions.ParameterKeysFor(GoverningParameterName)
                    .Select(
                        key => new
                        {
                            key,
                            imageNumber = GetMemoryBlockImageNumber(key.MemoryBlock)
                        })
                    .Where(b => b.imageNumber != null)
                    .OrderBy(b => b.imageNumber)
                    .Select(b => b.key)
                    .FirstOrDefault();
                if (_governingParameterKey != null)
                {
                    _governingDefinition = _definitions.DefinitionFor<List<byte>>(_governingParameterKey);
                }
            }

            // A null definition here also covers the case where no governing key was found, and
            // the flag makes later calls return at once.
            if (_governingDefinition == null)
            {
                _doesNotApplyToCurrentDevice = true;
                return Enumerable.Empty<KeyValuePair<ParameterIdentifier, MirroredParameterPair>>();
            }

            // Volatile > non-volatile means there is nothing to resolve here, whatever non-volatile memory block the device selects merely determines the starting volatile values
            if (pair1.Volatile != null || pair2.Volatile != null)
            {
                return Enumerable.Empty<KeyValuePair<ParameterIdentifier, MirroredParameterPair>>();
            }

            var key1 = pair1.NonVolatile;
            var key2 = pair2.NonVolatile;

            string memoryBlock1 = key1.MemoryBlock;

            string memoryBlock2;
            // The partner block comes from the relationship map rather than from key2, and its
            // image number decides when key2 goes first.
            if (!_definitions.DualImageBlockRelationships.TryGetValue(memoryBlock1, out memoryBlock2))
            {
                return Enumerable.Empty<KeyValuePair<ParameterIdentifier, MirroredParameterPair>>();
            }

            // Figure out which memory block is which, without assuming that the conflicting pair we're given is in any particular order
            string block1ImageNumber = GetMemoryBlockImageNumber(memoryBlock1);
            string block2ImageNumber = GetMemoryBlockImageNumber(memoryBlock2);

            // The device is read at most once per instance, and later conflicts reuse the cached
            // image number.
            if (_activeMemoryBlockSuffix == null)
            {
                _activeMemoryBlockSuffix = DetermineActiveImage(logger);
            }

            // Ordinal comparison. For example, with active image "2", block1 image "1" and block2
            // image "2", key2 is passed first.
            if (string.Equals(block1ImageNumber, _activeMemoryBlockSuffix, StringComparison.Ordinal))
            {
                return GenerateResult(conflictName, key1, key2);
            }
            else if (string.Equals(block2ImageNumber, _activeMemoryBlockSuffix, StringComparison.Ordinal))
            {
                return GenerateResult(conflictName, key2, key1);
            }
            else
            {
                // Reached when neither block's image number equals the active image, which is
                // always "1" or "2".
                throw new InvalidOperationException(string.Format(
                    CultureInfo.InvariantCulture,
                    "Unexpected block names for dual image active block name resolution for parameters {0} and {1}",
                    key1, key2));
            }
        }

        private string DetermineActiveImage(ICategorizedLogger logger)
        {
            // Need to do a read rather than use any locally cached value here, to match looked-for value with what the device believes
            var value = _protocol.GetComponent<IReadDataCommand>().Read(
                MemoryIdentifier.ByName(_governingParameterKey.MemoryBank),
                _governingDefinition.ByteOffset,
                _governingDefinition.ByteSize);

            // The buffer reproduces the bank layout up to the value's end, so the bytes sit at
            // ByteOffset where the definition expects them. For example, offset 4 and size 3 give
            // a 7-byte buffer holding the value in bytes 4 to 6.
            var buffer = new byte[_governingDefinition.ByteOffset + _governingDefinition.ByteSize];
            Array.Copy(value, 0, buffer, _governingDefinition.ByteOffset, _governingDefinition.ByteSize);

            var decodedValue = _governingDefinition.DecodeValue(new ArrayBackedRandomAccessBuffer(buffer, 0), null);

            // Any decoded value other than an exact match, including one of a different length, is
            // treated as image "2".
            string imageNumber = decodedValue.SequenceEqual(ActiveBluetoothImageCode) ? "1" : "2";
            logger.Info(string.Format(CultureInfo.InvariantCulture, "Dual image block detected. Using active block {0}", imageNumber));
            return imageNumber;
        }
    }
}
