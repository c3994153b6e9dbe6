namespace PRINOZO.FCP.Parameters.ParameterMapping
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using global::PRINOZO.Common.ComponentFramework.Data;
    using global::PRINOZO.Common.Extensions.System;
    using global::PRINOZO.Common.Logging;
    using global::PRINOZO.Common.Parameters.MemoryModel.Entity;
    using global::PRINOZO.Common.Parameters.NameResolvers;
    using global::PRINOZO.Common.Parameters.PhysicalDefinitions;
    using global::PRINOZO.FCP.Protocols;

    /// <summary>
    ///     Base class for dual-image conflict resolvers.
    /// </summary>
    public abstract class DualImageConflictResolverBase : IParameterNameConflictResolver
    {
        /// <summary>
        /// Captures the first decimal digit anywhere in the name, e.g. "BLE_NVM_Image1_Parameters"
        /// gives "1"; a name with an earlier digit would yield that digit instead.
        /// </summary>
        private static readonly Regex DualImageBlockNameRegex = new Regex(@"(\d)");

        /// <summary>
        ///     Gets the prefix to append to the name of inactive variants of parameter names involved in dual-image conflicts.
        /// </summary>
        public const string InactivePrefix = "Inactive";

        /// <summary>
        ///     The mode, which determines how this resolver deals with conflicts.
        /// </summary>
        protected readonly Mode _resolutionMode;

        /// <summary>
        ///     The parameter definition storage containing the inactive parts of the conflicting parameters.
        /// </summary>
        protected readonly IParameterDefinitionStorage _definitions;

        /// <summary>
        ///     The protocol over which parameters are communicated.
        /// </summary>
        protected readonly IProtocol _protocol;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DualImageConflictResolverBase"/> class.
        /// </summary>
        /// <param name="protocol">Protocol through which device parameters are communicated.</param>
        /// <param name="definitions">Storage for parameter definitions.</param>
        /// <param name="resolutionMode">An optional resolution mode, which determines how the resolver deals with conflicts.</param>
        protected DualImageConflictResolverBase(IProtocol protocol, IParameterDefinitionStorage definitions, Mode resolutionMode = Mode.Prefix)
        {
            protocol.ThrowIfNull(nameof(protocol));
            definitions.ThrowIfNull(nameof(definitions));

            _protocol = protocol;
            _definitions = definitions;
            _resolutionMode = resolutionMode;
        }

        /// <summary>
        ///     Determines the opposite image number for a given image number
        /// </summary>
        /// <param name="imageOrSectionNumber">The current image</param>
        /// <returns>The opposite image number</returns>
        public static int? GetOppositeBleImageOrSectionNumber(int? imageOrSectionNumber)
        {
            if (!imageOrSectionNumber.HasValue)
            {
                return null;
            }

            // Only 1 and 2 are valid; 0 and any other number throw, while null passes through as
            // null.
            switch (imageOrSectionNumber.Value)
            {
                case 1:
                    return 2;
                case 2:
                    return 1;
                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(imageOrSectionNumber),
                        imageOrSectionNumber,
                        "Invalid dynamic section parameter. 1 or 2 expected.");
            }
        }

        /// <summary>
        /// Given a memory block named in the standard format for the FCP, returns the numeric component of the image number,
        /// e.g. for "BLE_NVM_Image1_Parameters", returns "1".
        /// </summary>
        /// <param name="memoryBlock">The name of the memory block.</param>
        /// <returns>The image number, or null if memory block's name does not include an image number</returns>
        protected static string GetMemoryBlockImageNumber(string memoryBlock)
        {
            var match = DualImageBlockNameRegex.Match(memoryBlock);
            if (!match.Success)
            {
                return null;
            }

            // The result is a string of one digit, compared as a string by derived resolvers.
            return match.Groups[1].Value;
        }

        /// <inheritdoc />
        public abstract IEnumerable<KeyValuePair<ParameterIdentifier, MirroredParameterPair>> ResolveCollision(ParameterIdentifier conflictName, IList<MirroredParameterPair> conflictingParameters, ICategorizedLogger logger);

        /// <summary>
        ///     Generates a set of result parameter pairs based on the active and inactive parameter keys.
        /// </summary>
        /// <param name="conflictName">The name of the parameter that this resolver got commissioned to resolve.</param>
        /// <param name="activeKey">The parameter key of the active parameter.</param>
        /// <param name="inactiveKey">The parameter key of the inactive parameter.</param>
        /// <returns>An enumeration of resulting resolved parameter pairs.</returns>
        protected IEnumerable<KeyValuePair<ParameterIdentifier, MirroredParameterPair>> GenerateResult(ParameterIdentifier conflictName, ParameterKey activeKey, ParameterKey inactiveKey)
        {
            // Include the active parameter under the original name...
            yield return new KeyValuePair<ParameterIdentifier, MirroredParameterPair>(conflictName, new MirroredParameterPair(activeKey, false));

            // In Hide mode only the active entry is produced, so the inactive variant has no name
            // at all.
            if (_resolutionMode == Mode.Prefix)
            {
                // Include the inactive parameter under an inactive alias...
                if (conflictName.Preset != null)
                {
                    // The preset is carried over so the inactive alias stays in the same preset as
                    // the active name, e.g. "Gain" becomes "InactiveGain" in that preset.
                    yield return new KeyValuePair<ParameterIdentifier, MirroredParameterPair>(
                        new ParameterIdentifier(InactivePrefix + conflictName.Name, conflictName.Preset.Value),
                        new MirroredParameterPair(inactiveKey, false));
                }
                else
                {
                    yield return new KeyValuePair<ParameterIdentifier, MirroredParameterPair>(
                        new ParameterIdentifier(InactivePrefix + conflictName.Name),
                        new MirroredParameterPair(inactiveKey, false));
                }
            }
        }

        /// <summary>
        ///     Captures the different resolution modes.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            ///     The resolver prefixes inactive parameters' names with "<see cref="InactivePrefix"/>".
            /// </summary>
            Prefix,

            /// <summary>
            ///     The resolver hides inactive parameters completely.
            /// </summary>
            Hide,

            /// <summary>
            ///     The spelling the mobile simulator (084) uses: every name distinct, the inactive variants prefixed.
            /// </summary>
            ParameterNamesMustBeDistinct = Prefix
        }
    }
}
