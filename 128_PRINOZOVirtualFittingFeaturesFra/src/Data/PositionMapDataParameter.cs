using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using Newtonsoft.Json;
using ProtoBuf;

namespace PRINOZO.VirtualFitting.Features.Framework.Data
{
    /// <summary>
    /// This object represents the fixture definition for a particular PositionMapData.  A PositionMapDataParameter
    /// represents one fixture definition of a column in the data matrix.  This parameter name and adjustment type
    /// must be supported by the parameter creators and adjustment implementations for which it's used.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    [ProtoContract(Surrogate = typeof(PositionMapDataParameterGpbTransferOnly))]
    public class PositionMapDataParameter
    {
        /// <summary>
        /// These strings are the serialized forms of ApplicablePreset. ParseParameterPreset and
        /// ComputeParameterPreset must stay in step with them for a round trip to work.
        /// </summary>
        private const string OneParameterPerPresetKey = "OneParameterPerPreset";
        private const string OneElementPerPresetKey = "OneElementPerPreset";
        private const string AllPresetsKey = "AllPresets";
        private const string AllFittingPresetsKey = "AllFittingPresets";
        /// <summary>
        /// The trailing space is part of the prefix. "Preset 1" parses to PresetIndex 0.
        /// </summary>
        private const string SinglePresetKeyPrefix = "Preset ";

        /// <summary>
        /// A name starting with "#" skips all preset and context handling and becomes a single
        /// identifier. A null ParameterName throws here.
        /// </summary>
        private bool IsFakeParameter => ParameterName.StartsWith("#", StringComparison.Ordinal);

        /// <summary>
        /// Gets or sets the parameter name to use for this fixture definition.  A typical parameter name might be "CKL.P1.Gain", which
        /// is a context-anchored parameter.  This parameter will be combined with the applicable presets in lower layers of code
        /// to create a query to the DataPath to find the ActiveParameter to use.
        /// </summary>
        [JsonProperty]
        [ProtoMember(1)]
        public string ParameterName { get; init; }

        /// <summary>
        /// Gets or sets the parameter type for this fixture definition.
        /// </summary>
        [JsonProperty]
        [ProtoMember(2)]
        public string ParameterType { get; init; }

        /// <summary>
        /// Gets the applicable preset from <see cref="ParameterPreset"/>.
        /// </summary>
        public ApplicablePreset ApplicablePreset { get; init; }

        /// <summary>
        /// Gets the preset index from <see cref="ParameterPreset"/>.
        /// </summary>
        public int? PresetIndex { get; init; }

        /// <summary>
        /// This value is always computed from ApplicablePreset and PresetIndex, so it is written
        /// out but never stored. On input it is only read back through the constructor.
        /// </summary>
        [JsonProperty]
        [ProtoMember(3)]
        internal string ParameterPreset => ComputeParameterPreset();

        /// <summary>
        /// Initializes a new instance of the <see cref="PositionMapDataParameter" /> class that is solely used
        /// for GPB transfer out.
        /// </summary>
        public PositionMapDataParameter()
        {
        }

        /// <summary>
        /// JSON deserialization goes through this constructor so the preset string is parsed into
        /// ApplicablePreset and PresetIndex. An invalid string throws InvalidOperationException.
        /// </summary>
        [JsonConstructor]
        internal PositionMapDataParameter(string parameterName, string parameterType, string parameterPreset)
        {
            ParameterName = parameterName;
            ParameterType = parameterType;
            (ApplicablePreset, PresetIndex) = ParseParameterPreset(parameterPreset);
        }

        /// <summary>
        /// Create parameter identifiers to support a Global Adjustment, such as Loudness Compression or Global Gain.
        /// </summary>
        /// <param name="fittingPresets">The allowed fitting preset order.</param>
        /// <param name="productPresets">The product's preset order.</param>
        /// <returns>A collection of parameter identifiers.</returns>
        public IEnumerable<ParameterIdentifier> CreateParameterIdentifiersForGlobalAdjustment(
            IReadOnlyCollection<int> fittingPresets,
            IReadOnlyCollection<int> productPresets)
        {
            if (IsFakeParameter)
            {
                return new[] { new ParameterIdentifier(ParameterName) };
            }

            // PresetN uses only its own stored index. AllPresets and AllFittingPresets produce one
            // identifier per entry, in the order of the given collection.
            return ApplicablePreset switch
            {
                ApplicablePreset.None => new[] { CreateGlobalParameterIdentifier() },
                ApplicablePreset.AllPresets => productPresets.Select(presetIndex => CreatePerPresetParameterIdentifier(presetIndex)),
                ApplicablePreset.AllFittingPresets => fittingPresets.Select(presetIndex => CreatePerPresetParameterIdentifier(presetIndex)),
                ApplicablePreset.PresetN => new[] { CreatePerPresetParameterIdentifier(PresetIndex!.Value) },
                _ => throw new InvalidOperationException("Cannot create parameter identifier for global adjustment with parameter " + ParameterName + "."),
            };
        }

        /// <summary>
        /// Create a single parameter identifier when there is no applicable preset.
        /// </summary>
        public ParameterIdentifier CreateSingleParameterIdentifierWithNoApplicablePreset()
        {
            if (IsFakeParameter)
            {
                return new ParameterIdentifier(ParameterName);
            }

            // Only None is accepted here. Any per-preset kind throws instead of silently ignoring
            // the preset.
            if (ApplicablePreset != ApplicablePreset.None)
            {
                throw new InvalidOperationException($"Parameter must not have any applicable preset, but {ParameterName} has applicable preset of: {ApplicablePreset}");
            }

            return CreateGlobalParameterIdentifier();
        }

        /// <summary>
        /// Create a parameter identifier to support a preset specific adjustment, such as a single WDRC Low Kn in a Preset.
        /// </summary>
        /// <param name="presetIndex">The preset index of the preset configuration.</param>
        /// <returns>The parameter identifier.</returns>
        public ParameterIdentifier CreateParameterIdentifierForPresetAdjustment(int presetIndex)
        {
            if (IsFakeParameter)
            {
                return new ParameterIdentifier(ParameterName);
            }

            // Only the per-preset and per-element kinds are valid here. Global kinds such as
            // AllPresets throw.
            return ApplicablePreset switch
            {
                ApplicablePreset.OneParameterPerPreset => CreatePerPresetParameterIdentifier(presetIndex),
                ApplicablePreset.OneElementPerPreset => CreatePerElementParameterIdentifier(presetIndex),
                _ => throw new InvalidOperationException($"Cannot create parameter identifier for preset adjustment with parameter {ParameterName}, preset index {presetIndex} and parameter preset value {ParameterPreset}."),
            };
        }

        /// <summary>
        /// The prefix case comes first and uses a when clause, so any string starting with "Preset
        /// " is treated as PresetN. A non-numeric suffix makes int.Parse throw FormatException
        /// rather than InvalidOperationException.
        /// </summary>
        private static (ApplicablePreset, int?) ParseParameterPreset(string parameterPreset) => parameterPreset switch
        {
            { } presetString when presetString.StartsWith(SinglePresetKeyPrefix, StringComparison.Ordinal) =>
                (ApplicablePreset.PresetN, (int?)(int.Parse(presetString.Substring(SinglePresetKeyPrefix.Length), CultureInfo.InvariantCulture) - 1)),
            OneParameterPerPresetKey => (ApplicablePreset.OneParameterPerPreset, null),
            OneElementPerPresetKey => (ApplicablePreset.OneElementPerPreset, null),
            AllPresetsKey => (ApplicablePreset.AllPresets, null),
            AllFittingPresetsKey => (ApplicablePreset.AllFittingPresets, null),
            null => (ApplicablePreset.None, null),
            _ => throw new InvalidOperationException(parameterPreset + " is not a valid parameter preset."),
        };

        /// <summary>
        /// This is the inverse of ParseParameterPreset. For PresetN, index 2 is written as "Preset
        /// 3".
        /// </summary>
        private string ComputeParameterPreset()
        {
            return ApplicablePreset switch
            {
                ApplicablePreset.None => null,
                ApplicablePreset.PresetN => string.Format("{0}{1}", SinglePresetKeyPrefix, PresetIndex + 1),
                ApplicablePreset.OneParameterPerPreset => OneParameterPerPresetKey,
                ApplicablePreset.OneElementPerPreset => OneElementPerPresetKey,
                ApplicablePreset.AllPresets => AllPresetsKey,
                ApplicablePreset.AllFittingPresets => AllFittingPresetsKey,
                _ => throw new InvalidOperationException($"Could not find a valid parameter preset string for {nameof(ApplicablePreset)} type {ApplicablePreset}."),
            };
        }

        /// <summary>
        /// This creates 1, 2 or 3 parts to match the dot count of ParameterName: "A" gives the
        /// identifier only, "A.B" gives a context and identifier, and "A.B.3" adds index 3.
        /// </summary>
        private ParameterIdentifier CreateGlobalParameterIdentifier()
        {
            var (context, identifier, index) = GetParameterComponents();

            if (context is null)
            {
                return new ParameterIdentifier(identifier);
            }

            return index is null
                ? new ParameterIdentifier(context, identifier)
                : new ParameterIdentifier(context, identifier, index.Value);
        }

        private ParameterIdentifier CreatePerPresetParameterIdentifier(int presetIndex)
        {
            var (context, identifier, index) = GetParameterComponents();
            // Dotted names get the preset substituted into the context, and any third part of the
            // name is dropped. Undotted names carry the preset as the index instead.
            if (context is not null)
            {
                context = GetLpiPerPresetParameterContext(context, presetIndex);
                return new ParameterIdentifier(context, identifier);
            }

            return new ParameterIdentifier(ParameterName, presetIndex);
        }

        /// <summary>
        /// The preset index replaces any index in the name. For an undotted name the context passed
        /// in is null.
        /// </summary>
        private ParameterIdentifier CreatePerElementParameterIdentifier(int elementIndex)
        {
            var (context, identifier, index) = GetParameterComponents();

            return new ParameterIdentifier(context, identifier, elementIndex);
        }

        private static string GetLpiPerPresetParameterContext(string contextToken, int presetIndex)
        {
            if (!contextToken.EndsWith("Memory#", StringComparison.Ordinal))
            {
                throw new ArgumentException($"'{contextToken}' is not a valid LPI per preset parameter context.");
            }

            // The replacement is 1-based, so "LeftMemory#" with preset 0 becomes "LeftMemory1".
            // Every "#" in the token is replaced, not only the last one.
            return contextToken.Replace("#", (presetIndex + 1).ToString(CultureInfo.InvariantCulture));
        }

        private (string? Context, string Identifier, int? Index) GetParameterComponents()
        {
            // Names with more than two periods throw. The third part must be an integer, or
            // Convert.ToInt32 throws FormatException.
            var components = ParameterName.Split('.');
            return components.Length switch
            {
                1 => (null, ParameterName, null),
                2 => (components[0], components[1], null),
                3 => (components[0], components[1], Convert.ToInt32(components[2], CultureInfo.InvariantCulture)),
                _ => throw new InvalidOperationException($"{ParameterName} is not a valid parameter name, because it contains too many periods."),
            };
        }
    }
}
