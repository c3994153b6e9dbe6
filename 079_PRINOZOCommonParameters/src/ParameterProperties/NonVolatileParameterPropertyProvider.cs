/*
 * Answers type and non-volatile-membership questions about firmware parameters, using metadata
 * fetched from the injected provider for each configuration version. Only memory banks with
 * IsVolatile false are searched. Each lookup checks bit-indexed parameters first, then ordinary
 * block parameters, and stops at the first kind that matches. Ordinary parameters may be written
 * as "Block:Name" to restrict the search to one block. The bit-indexed search matches the whole
 * string, qualifier included. Name matching is shared by every search: exact ignoring case, or a
 * '~'-prefixed metadata name ending in a space plus the requested name.
 */
namespace PRINOZO.Common.Parameters.ParameterProperties
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Extensions.System;

    using FirmwareMetadataProvider;

    using Logging;

    using MemoryModel.Entity;

    using static System.FormattableString;

    public class NonVolatileParameterPropertyProvider : INonVolatileParameterPropertyProvider
    {
        private readonly ICategorizedLogger _logger;

        private readonly IFirmwareMetadataProvider _firmwareMetadataProvider;

        public NonVolatileParameterPropertyProvider(
            IFirmwareMetadataProvider firmwareMetadataProvider,
            ICategorizedLogger logger = null)
        {
            firmwareMetadataProvider.ThrowIfNull(nameof(firmwareMetadataProvider));

            this._firmwareMetadataProvider = firmwareMetadataProvider;
            // With no logger given, a common logger bound to this class's category is used. The
            // batch method below reports lookup errors through it.
            this._logger = logger ?? Logging.Logger.Common().BindCategory(this);
        }

        public Type GetParameterType(string parameterName, Definition.FirmwareStructures.FirmwareConfigurationVersion configurationVersion)
        {
            parameterName.ThrowIfNullOrWhiteSpace(nameof(parameterName));

            var metadata = this._firmwareMetadataProvider.GetFirmwareMetadata(configurationVersion, this._logger);

            // No exception handler is passed here, so the default handler applies. A malformed,
            // unknown or type-ambiguous ordinary name throws instead of returning null.
            return GetBitIndexedParameterType(parameterName, metadata) ?? GetFirmwareParameterType(parameterName, metadata);
        }

        public IDictionary<Definition.FirmwareStructures.FirmwareConfigurationVersion, IDictionary<string, Type>> GetParameterTypes(
            IDictionary<Definition.FirmwareStructures.FirmwareConfigurationVersion, List<string>> parameterNamesByFirmwareConfiguration)
        {
            parameterNamesByFirmwareConfiguration.ThrowIfNullOrEmpty(nameof(parameterNamesByFirmwareConfiguration));

            var parameterTypesByFirmwareConfigurationAndName =
                new Dictionary<Definition.FirmwareStructures.FirmwareConfigurationVersion, IDictionary<string, Type>>(
                    parameterNamesByFirmwareConfiguration.Count);

            foreach (var parameterConfigurationVersion in parameterNamesByFirmwareConfiguration)
            {
                var firmwareConfigurationVersion = parameterConfigurationVersion.Key;
                var parameterTypes = new Dictionary<string, Type>(parameterConfigurationVersion.Value.Count);

                var firmwareMetadata = this._firmwareMetadataProvider.GetFirmwareMetadata(firmwareConfigurationVersion, this._logger);

                foreach (var parameterName in parameterConfigurationVersion.Value)
                {
                    // Here lookup errors go to ParameterTypeExceptionHandler, which only logs. An
                    // unknown or malformed name therefore stores a null type rather than aborting
                    // the batch. An ambiguous name stores the type of its first match.
                    var type = GetBitIndexedParameterType(parameterName, firmwareMetadata)
                               ?? GetFirmwareParameterType(parameterName, firmwareMetadata, this.ParameterTypeExceptionHandler);

                    // The indexer is used instead of Add, so a name listed twice for one version
                    // is looked up twice and the second result overwrites the first without an
                    // error.
                    parameterTypes[parameterName] = type;
                }

                parameterTypesByFirmwareConfigurationAndName[firmwareConfigurationVersion] = parameterTypes;
            }

            return parameterTypesByFirmwareConfigurationAndName;
        }

        /// <inheritdoc />
        public IEnumerable<string> GetNonVolatileParameters(Definition.FirmwareStructures.FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // This is an iterator, so the metadata is fetched only when enumeration starts, and
            // again for each separate enumeration.
            var savedFirmwareMetadata = this._firmwareMetadataProvider.GetFirmwareMetadata(firmwareConfigurationVersion, this._logger);

            // The block list is built once so both passes below walk the same blocks. Ordinary
            // parameter names come first, then bit-indexed names. A name found in several blocks
            // is yielded once per block.
            var nonVolatileMemoryBlocks = savedFirmwareMetadata.MemoryBanks
                                            .Where(bank => !bank.IsVolatile)
                                            .SelectMany(bank => bank.MemoryBlocks)
                                            .ToList();

            foreach (var parameter in nonVolatileMemoryBlocks.SelectMany(block => block.Parameters))
            {
                yield return parameter.Name;
            }

            foreach (var parameter in nonVolatileMemoryBlocks.SelectMany(block => block.BitIndexedParameters))
            {
                yield return parameter.Name;
            }
        }

        public bool IsNonVolatileParameter(string parameterName, Definition.FirmwareStructures.FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            parameterName.ThrowIfNullOrWhiteSpace(nameof(parameterName));

            var savedFirmwareMetadata = this._firmwareMetadataProvider.GetFirmwareMetadata(firmwareConfigurationVersion, this._logger);

            // A name counts as non-volatile if it is a bit-indexed parameter or an ordinary one
            // resolves. TryResolve can throw for a name with more than one ':' or for conflicting
            // matches, and this method lets that exception escape.
            return GetBitIndexedParameter(parameterName, savedFirmwareMetadata) != null
                   || TryResolveNonVolatileFirmwareParameterName(parameterName, savedFirmwareMetadata, out _);
        }

        public IDictionary<string, List<Definition.FirmwareStructures.FirmwareConfigurationVersion>> GetMissingNonVolatileParameters(
            IEnumerable<string> parameters,
            IEnumerable<Definition.FirmwareStructures.FirmwareConfigurationVersion> firmwareConfigurationVersions)
        {
            // The input is materialised once because the loop below walks it again for every
            // configuration version.
            var parameterNames = parameters.AsArray();

            var missingParameters = new Dictionary<string, List<Definition.FirmwareStructures.FirmwareConfigurationVersion>>();

            foreach (var firmwareConfigurationVersion in firmwareConfigurationVersions)
            {
                var savedFirmwareMetadata = this._firmwareMetadataProvider.GetFirmwareMetadata(firmwareConfigurationVersion, this._logger);

                foreach (var parameterName in parameterNames)
                {
                    if (GetBitIndexedParameter(parameterName, savedFirmwareMetadata) != null)
                    {
                        continue;
                    }

                    // The empty handler discards lookup errors, so a malformed name is treated as
                    // missing. A type-ambiguous name still returns its first match and is treated
                    // as present.
                    var parameter = GetNonVolatileFirmwareParameter(parameterName, savedFirmwareMetadata, exception => { });

                    if (parameter != null)
                    {
                        continue;
                    }

                    // Only names missing from at least one version get an entry, listing the
                    // versions in input order. For example, "Gain" absent from v1 and v2 but
                    // present in v3 gives {"Gain": [v1, v2]}.
                    if (!missingParameters.ContainsKey(parameterName))
                    {
                        missingParameters.Add(parameterName, new List<Definition.FirmwareStructures.FirmwareConfigurationVersion> { firmwareConfigurationVersion });
                    }
                    else
                    {
                        missingParameters[parameterName].Add(firmwareConfigurationVersion);
                    }
                }
            }

            return missingParameters;
        }

        /// <summary>
        /// Finds an ordinary non-volatile parameter by plain or block-qualified name and reports
        /// problems through exceptionHandler rather than throwing. When the handler returns
        /// normally, a format or not-found problem yields null, while a type conflict still yields
        /// the first match. A null handler is not defaulted here.
        /// </summary>
        public static FirmwareParameter GetNonVolatileFirmwareParameter(string parameterName, FirmwareMetadata metadata, Action<Exception> exceptionHandler)
        {
            // "Block1:Gain" splits into block "Block1" and name "Gain", "Gain" stays one part, and
            // "a:b:c" has three parts and is rejected.
            var parameterNameParts = parameterName.Split(':');

            if (parameterNameParts.Length > 2)
            {
                exceptionHandler.Invoke(new ArgumentException(Invariant($"The parameter {parameterName} is not in the correct format"), nameof(parameterName)));

                return null;
            }

            List<FirmwareParameter> nonVolatileFirmwareParameters;

            if (parameterNameParts.Length == 2)
            {
                parameterName = parameterNameParts[1];

                nonVolatileFirmwareParameters = new List<FirmwareParameter>();

                var block = parameterNameParts[0];
                // The block name compares case-sensitively while the parameter name does not.
                // Several matches in the named block are handled below like the unqualified path.
                var result = metadata.MemoryBanks
                                          .Where(bank => !bank.IsVolatile)
                                          .SelectMany(bank => bank.MemoryBlocks)
                                          .Where(b => b.Name == block)
                                          .SelectMany(b => b.Parameters)
                                          .Where(firmwareParameter => IsParameterNameSimilarTo(firmwareParameter.Name, parameterName));

                if (result != null)
                {
                    nonVolatileFirmwareParameters.AddRange(result);
                }
            }
            else
            {
                parameterName = parameterNameParts[0];

                nonVolatileFirmwareParameters = metadata.MemoryBanks
                                 .Where(bank => !bank.IsVolatile)
                                 .SelectMany(bank => bank.MemoryBlocks)
                                 .SelectMany(block => block.Parameters)
                                 .Where(firmwareParameter => IsParameterNameSimilarTo(firmwareParameter.Name, parameterName))
                                 .ToList();
            }

            // The message shows the name without its block qualifier, because parameterName was
            // reassigned above.
            if (!nonVolatileFirmwareParameters.Any())
            {
                exceptionHandler.Invoke(
                    new ArgumentException(Invariant($"The parameter '{parameterName}' was not found in version '{metadata.FirmwareConfigurationVersion}'."), nameof(parameterName)));

                return null;
            }

            // Several matches are accepted silently when they all share the first match's
            // ParameterType. For example, "Gain" in two blocks, both of one type, returns the
            // first block's entry.
            if (nonVolatileFirmwareParameters.Count > 1)
            {
                var firstType = nonVolatileFirmwareParameters[0].ParameterType;

                // A mismatch is reported but not returned early. If the handler does not throw,
                // the first match in bank and block order is still returned.
                if (nonVolatileFirmwareParameters.Any(param => param.ParameterType != firstType))
                {
                    var offendingParameters = string.Join(", ", nonVolatileFirmwareParameters.Select(param => Invariant($"'{param.Name}:{param.ParameterType}'")).ToList(nonVolatileFirmwareParameters.Count));

                    exceptionHandler.Invoke(
                        new InvalidOperationException(
                            Invariant($"Could not resolve the type of parameter '{parameterName}' because more than one parameter was found in version '{metadata.FirmwareConfigurationVersion}': {offendingParameters}")));
                }
            }

            return nonVolatileFirmwareParameters[0];
        }

        /// <summary>
        /// Works like GetNonVolatileFirmwareParameter but throws instead of calling a handler, and
        /// returns false only when nothing matches. On success it outputs the spelling stored in
        /// the metadata: requesting "gain" when the metadata has "Gain" returns true with "Gain".
        /// </summary>
        public static bool TryResolveNonVolatileFirmwareParameterName(string parameterName, FirmwareMetadata metadata, out string resolvedParameterName)
        {
            resolvedParameterName = null;
            var parameterNameParts = parameterName.Split(':');

            if (parameterNameParts.Length > 2)
            {
                throw new ArgumentException(Invariant($"The parameter {parameterName} is not in the correct format"), nameof(parameterName));
            }

            List<FirmwareParameter> nonVolatileFirmwareParameters;

            if (parameterNameParts.Length == 2)
            {
                parameterName = parameterNameParts[1];

                nonVolatileFirmwareParameters = new List<FirmwareParameter>();

                var block = parameterNameParts[0];
                // SingleOrDefault makes a qualified name with more than one match in its block
                // throw, unlike the unqualified path, which tolerates several matches.
                var result = metadata.MemoryBanks
                    .Where(bank => !bank.IsVolatile)
                    .SelectMany(bank => bank.MemoryBlocks)
                    .Where(b => b.Name == block)
                    .SelectMany(b => b.Parameters)
                    .SingleOrDefault(firmwareParameter => IsParameterNameSimilarTo(firmwareParameter.Name, parameterName));

                if (result != null)
                {
                    nonVolatileFirmwareParameters.Add(result);
                }
            }
            else
            {
                parameterName = parameterNameParts[0];

                nonVolatileFirmwareParameters = metadata.MemoryBanks
                    .Where(bank => !bank.IsVolatile)
                    .SelectMany(bank => bank.MemoryBlocks)
                    .SelectMany(block => block.Parameters)
                    .Where(firmwareParameter => IsParameterNameSimilarTo(firmwareParameter.Name, parameterName))
                    .ToList();
            }

            if (!nonVolatileFirmwareParameters.Any())
            {
                return false;
            }

            if (nonVolatileFirmwareParameters.Count > 1)
            {
                var firstResolvedName = nonVolatileFirmwareParameters[0].Name;

                // The conflict test compares the matched metadata names, not their types. "Gain"
                // found in two blocks passes. "Gain" and "~2 Gain" both match a request for "gain"
                // but differ, so they throw.
                if (nonVolatileFirmwareParameters.Skip(1).Any(otherParameter => !firstResolvedName.Equals(otherParameter.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    var offendingParameters = string.Join(
                        ", ",
                        nonVolatileFirmwareParameters
                            .Select(param => Invariant($"'{param.Name}'"))
                            .ToList(nonVolatileFirmwareParameters.Count));

                    throw new InvalidOperationException(
                        Invariant(
                            $"Could not resolve the name of parameter '{parameterName}' because more than one parameter was found in version '{metadata.FirmwareConfigurationVersion}': {offendingParameters}"));
                }
            }

            resolvedParameterName = nonVolatileFirmwareParameters[0].Name;

            return true;
        }

        /// <summary>
        /// Passed as the handler by GetParameterTypes so one bad name is logged and the rest of the
        /// batch continues.
        /// </summary>
        private void ParameterTypeExceptionHandler(Exception exception)
        {
            this._logger.Error("Exception thrown when retrieving parameter type.", exception);
        }

        private static Type GetBitIndexedParameterType(string parameterName, FirmwareMetadata metadata)
        {
            var firmwareParameter = GetBitIndexedParameter(parameterName, metadata);

            if (firmwareParameter == null)
            {
                return null;
            }

            // A bit-indexed parameter maps to a collection type only when its CollectionType is
            // Array.
            return firmwareParameter.ParameterType.GetDotNetType(isCollection: firmwareParameter.CollectionType == BitIndexedCollectionType.Array);
        }

        private static Type GetFirmwareParameterType(string parameterName, FirmwareMetadata metadata, Action<Exception> exceptionHandler = null)
        {
            // The default handler rethrows, so callers that pass no handler get the lookup
            // exception rather than null.
            exceptionHandler = exceptionHandler ?? (exception => throw exception);

            var firmwareParameter = GetNonVolatileFirmwareParameter(parameterName, metadata, exceptionHandler);

            if (firmwareParameter == null)
            {
                return null;
            }

            // An ordinary parameter maps to a collection type when it has more than one element,
            // and to a scalar type when it has one.
            return firmwareParameter.ParameterType.GetDotNetType(firmwareParameter.Elements.Count > 1);
        }

        private static BitIndexedParameter GetBitIndexedParameter(string parameterName, FirmwareMetadata metadata)
        {
            // FirstOrDefault returns the first match in bank and block order, with no check for
            // other bit-indexed parameters matching the same name.
            var result = metadata.MemoryBanks
                .Where(bank => !bank.IsVolatile)
                .SelectMany(bank => bank.MemoryBlocks)
                .SelectMany(block => block.BitIndexedParameters)
                .FirstOrDefault(param => IsParameterNameSimilarTo(param.Name, parameterName));

            return result;
        }

        /// <summary>
        /// The first argument is always the metadata name and the second the requested name, and
        /// the order matters. For example, metadata "~3 Gain" matches a request for "gain", but
        /// metadata "Gain" does not match a request for "~3 Gain".
        /// </summary>
        private static bool IsParameterNameSimilarTo(string parameterName, string other)
        {
            return parameterName.Equals(other, StringComparison.OrdinalIgnoreCase)
                   || (parameterName[0] == '~' && parameterName.EndsWith(" " + other, StringComparison.OrdinalIgnoreCase));
        }
    }
}
