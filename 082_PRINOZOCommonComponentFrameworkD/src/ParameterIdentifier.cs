using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using PRINOZO.Common.Extensions.System;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Customization;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Equality and the cached hash ignore case in Context and Name. Preset and element are stored
    /// one-based so that 0 can mean "none" without a nullable field.
    /// </summary>
    [
        JsonObject(MemberSerialization.OptIn),
        YAXSerializableType, YAXCustomSerializer(typeof(ParameterIdentifierYaxCustomSerializer)),
        ProtoContract(Surrogate = typeof(ParameterIdentifierGpbTransferOnly))
    ]
    public readonly struct ParameterIdentifier : IEquatable<ParameterIdentifier>
    {
        /// <summary>
        /// Contexts that start with this prefix carry a one-based preset number, e.g. "NvmMemory3"
        /// for preset index 2. Deserialization reads the preset back from this text.
        /// </summary>
        private const string SsiMemoryPrefix = "NvmMemory";

        /// <summary>
        /// Stored preset is the index plus one, so 0 means no preset.
        /// </summary>
        private const byte NoPreset = 0;

        /// <summary>
        /// Stored element is the index plus one, so 0 means the whole parameter. The largest index
        /// that fits is 65,534.
        /// </summary>
        private const ushort AllElements = 0;

        /// <summary>
        ///     The hash code will be calculated once during construction to conserve processor time.
        /// </summary>
        private readonly int _hashCode;

        /// <summary>
        ///     The LPI parameter name.
        /// </summary>
        private readonly string? _name;

        /// <summary>
        ///     Identifies which preset's value is desired.
        /// </summary>
        /// <remarks>0 to 255 with a valid preset range of 0 to 15. 0 represents no preset.</remarks>
        private readonly byte _preset;

        /// <summary>
        ///     The LPI parameter context - often a component name and unique index such as "SsiHook1".
        /// </summary>
        private readonly string? _context;

        /// <summary>
        ///     Optional; identifies which element in the parameter vector is desired.
        /// </summary>
        /// <remarks>0 to 65,535 representing the valid element range of 0 to 65,535</remarks>
        private readonly ushort _element;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ParameterIdentifier"/> struct.
        /// </summary>
        /// <param name="name">The name should be an interned string.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public ParameterIdentifier(string name)
        {
            _name = name.GetInternedReference();
            _context = null;
            _preset = NoPreset;
            _element = AllElements;

            // The hash is computed last because it reads the fields set above. A struct cannot
            // change afterwards, so the cached value stays valid.
            _hashCode = CalculateHashCode(Context, Name, _element, _preset);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ParameterIdentifier"/> struct.
        /// </summary>
        /// <param name="name">The name should be an interned string.</param>
        /// <param name="presetIndex">Zero-based index of the preset required for accessing the parameter.</param>
        public ParameterIdentifier(string name, int presetIndex)
        {
            _name = name.GetInternedReference();
            // The preset is written into the context as well. Serializers only carry Name, Context
            // and Element, and the preset is recovered from this text.
            _context = FormattableString.Invariant($"{SsiMemoryPrefix}{presetIndex + 1}").GetInternedReference();
            // Convert.ToByte throws OverflowException unless presetIndex is between -1 and 254. An
            // index of -1 stores 0 and reads back as no preset.
            _preset = Convert.ToByte(presetIndex + 1);
            _element = AllElements;

            _hashCode = CalculateHashCode(Context, Name, _element, _preset);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ParameterIdentifier"/> struct.
        /// </summary>
        /// <param name="context">The context of the parameter - usually a component name and unique index.</param>
        /// <param name="name">The name should be an interned string.</param>
        public ParameterIdentifier(string context, string name)
        {
            _name = name.GetInternedReference();
            _context = context.GetInternedReference();
            _preset = GetPresetFromSerializedContext(Context);
            _element = AllElements;

            _hashCode = CalculateHashCode(Context, Name, _element, _preset);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ParameterIdentifier"/> struct.
        /// </summary>
        /// <param name="context">The context of the parameter - usually a component name and unique index.</param>
        /// <param name="name">The name should be an interned string.</param>
        /// <param name="elementIndex">Zero-based index of element required for accessing the parameter.</param>
        public ParameterIdentifier(string context, string name, int elementIndex)
        {
            _name = name.GetInternedReference();
            _context = context.GetInternedReference();
            _preset = NoPreset;
            // This goes through the init accessor so that a negative index throws and the
            // one-based shift is applied.
            Element = elementIndex;

            _hashCode = CalculateHashCode(Context, Name, _element, _preset);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ParameterIdentifier"/> struct.
        /// </summary>
        /// <param name="name">The name should be an interned string.</param>
        /// <param name="context">The context of the parameter - usually a component name and unique index.</param>
        /// <param name="element">Zero-based index of element required for accessing the parameter.</param>
        [JsonConstructor, System.Text.Json.Serialization.JsonConstructor]
        internal ParameterIdentifier(string name, string? context, int? element)
        {
            _name = name.GetInternedReference();
            _context = context.GetInternedReference();
            // The preset is never serialized on its own. It is rebuilt from a context such as
            // "NvmMemory3", giving preset index 2.
            _preset = GetPresetFromSerializedContext(Context);
            Element = element;

            _hashCode = CalculateHashCode(Context, Name, _element, _preset);
        }

        /// <summary>
        ///     Parameter name.
        /// </summary>
        [JsonProperty, ProtoMember(1)]
        public string? Name => _name;

        /// <summary>
        ///     Optional preset index of this parameter.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public int? Preset
        {
            get
            {
                // Converts the stored one-based value back to a zero-based index.
                return _preset == NoPreset ? (int?)null : _preset - 1;
            }
        }

        /// <summary>
        ///     Optional context, such as component name.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), ProtoMember(2),
            System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string? Context => _context;

        /// <summary>
        ///     Optional element of this parameter.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore), ProtoMember(3),
            System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public int? Element
        {
            get
            {
                return _element == AllElements ? (int?)null : _element - 1;
            }
            private init
            {
                if (value.HasValue)
                {
                    var elementIndex = value.Value;
                    elementIndex.ThrowIfNegative(nameof(elementIndex));
                    // For example, element index 0 is stored as 1. Convert.ToUInt16 throws for an
                    // index above 65,534.
                    _element = Convert.ToUInt16(elementIndex + 1);
                }
                else
                {
                    _element = AllElements;
                }
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // A plain Name round-trips through Parse unchanged.
            if (Context == null && !Preset.HasValue)
            {
                return Name;
            }

            // A preset id prints as "Name[index]" and drops the NvmMemory context. Parse turns it
            // back into the same id.
            if (Preset.HasValue)
            {
                return FormattableString.Invariant($"{Name}[{Preset}]");
            }

            // Element prints zero-based, e.g. "Ctx.Gain.0". Parse reads it back as element index
            // 0.
            return Element.HasValue
                ? FormattableString.Invariant($"{Context}.{Name}.{Element}")
                : FormattableString.Invariant($"{Context}.{Name}");
        }

        /// <para>
        /// Valid input strings include:
        /// <list type="bullet">
        ///     <item><description>Name</description></item>
        ///     <item><description>Name[PresetIndex]</description></item>
        ///     <item><description>Context.Name</description></item>
        ///     <item><description>Context.Name.ElementIndex</description></item>
        /// </list>
        /// </para>
        public static ParameterIdentifier Parse(string input)
        {
            input.ThrowIfNull(nameof(input));

            // Any dot means the context form. A name with a bracket and a dot is never read as a
            // preset.
            if (input.IndexOf('.') >= 0)
            {
                var parts = input.Split('.');

                switch (parts.Length)
                {
                    // 2 part strings are "Context.Name"
                    case 2:
                        var context = parts[0].Trim();
                        var name = parts[1].Trim();
                        return new ParameterIdentifier(context, name);
                    // 3-part strings are "Context.Name.ElementIndex"
                    case 3:
                        context = parts[0].Trim();
                        name = parts[1].Trim();

                        // NumberStyles.Any accepts signs and spaces. A negative index then throws
                        // when the element is set.
                        if (!int.TryParse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out var elementIndex))
                        {
                            throw new InvalidOperationException($"Cannot identify the LPI parameter element index in the specified string: {input}");
                        }

                        return new ParameterIdentifier(context, name, elementIndex);
                    default:
                        throw new InvalidOperationException($"Cannot identify an LPI parameter or parameter element in the specified string: {input}");
                }
            }

            // Without a trailing bracket the whole input is taken as the name.
            if (!input.EndsWith("]", StringComparison.Ordinal))
            {
                return new ParameterIdentifier(input);
            }

            var idxOpenBracket = input.LastIndexOf('[');

            if (idxOpenBracket == -1)
            {
                return new ParameterIdentifier(input);
            }

            // Takes the text between the last '[' and the closing ']'. For "Gain[2]" that is "2".
            var presetString = input.Substring(idxOpenBracket + 1, input.Length - 1 - (idxOpenBracket + 1));

            var success = int.TryParse(presetString, NumberStyles.Any, CultureInfo.InvariantCulture, out var presetIndex);

            // If the bracket text is not a number, the whole input including the brackets becomes
            // the name.
            return success ? new ParameterIdentifier(input.Substring(0, idxOpenBracket), presetIndex) : new ParameterIdentifier(input);
        }

        /// <summary>
        /// The identifier whose text has <paramref name="oldValue"/> (a context placeholder, for example) replaced by
        /// <paramref name="newValue"/>.
        /// </summary>
        public ParameterIdentifier Replace(string oldValue, string newValue) =>
            Parse(ToString().Replace(oldValue, newValue, StringComparison.Ordinal));

        /// <summary>
        /// Create a parameter identifier from the specified <paramref name="name"/> and optional <paramref name="presetIndex"/>.
        /// </summary>
        public static ParameterIdentifier Create(string name, int? presetIndex)
        {
            return presetIndex == null
                ? new ParameterIdentifier(name)
                : new ParameterIdentifier(name, presetIndex.Value);
        }

        /// <summary>
        ///     Convert input string into a new <see cref="ParameterIdentifier"/>, if it contains a period then
        ///     it is assumed to contain the Context and Name, otherwise it's just a Name.
        /// </summary>
        public static implicit operator ParameterIdentifier(string param) => Parse(param);

        /// <summary>
        ///     Operator overload of the "==" operator.
        /// </summary>
        /// <param name="a">The <see cref="ParameterIdentifier"/> to be compared with b</param>
        /// <param name="b">The second <see cref="ParameterIdentifier"/> to be compared with a</param>
        /// <returns>Returns a boolean value true if the two values are identical otherwise false</returns>
        public static bool operator ==(ParameterIdentifier a, ParameterIdentifier b) =>
            a._preset == b._preset &&
            a._element == b._element &&
            string.Equals(a.Context, b.Context, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        ///     Operator overload of the "!=" operator
        /// </summary>
        /// <param name="a">The <see cref="ParameterIdentifier"/> to be compared with b</param>
        /// <param name="b">The second <see cref="ParameterIdentifier"/> to be compared with a</param>
        /// <returns>Returns a value of type bool that evaluates to true if the two values are different otherwise false</returns>
        public static bool operator !=(ParameterIdentifier a, ParameterIdentifier b) => !(a == b);

        /// <summary>
        ///     Determines whether the specified <see cref="ParameterIdentifier"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="ParameterIdentifier"/> to be compared with current instance</param>
        /// <returns>Returns a value of type bool that evaluates to true if the two values are identical otherwise false</returns>
        public override bool Equals(object obj) =>
            obj is ParameterIdentifier identifier && this == identifier;

        public bool Equals(ParameterIdentifier other) =>
            this == other;

        /// <summary>
        ///     Returns the hash code.
        /// </summary>
        public override int GetHashCode() => _hashCode;

        /// <summary>
        ///     Calculates the hashcode. Copied from SourceSignal for fast lookups
        /// </summary>
        /// <param name="context"> The context of the parameter - Usually a component name and unique index.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="element">Optional: Element of this parameter.</param>
        /// <param name="preset">Optional: Preset of this parameter.</param>
        private static int CalculateHashCode(string? context, string? name, ushort element, byte preset)
        {
            if (name is null)
            {
                // The default struct has no name and hashes to 0. A name that is null while any
                // other part is set throws.
                return context is null && element is 0 && preset is 0
                    ? 0
                    : throw new ArgumentNullException(nameof(name), $"A valid {nameof(ParameterIdentifier)} must have a name.");
            }

            var hashCode = 1073676287; // Prime number

            // ReSharper disable NonReadonlyMemberInGetHashCode

            if (context is not null)
            {
                // Upper-casing makes the hash agree with the case-insensitive equality in ==.
                hashCode = (hashCode * 397) ^ context.ToUpperInvariant().GetHashCode(); // Prime number
            }

            hashCode = (hashCode * 397) ^ name.ToUpperInvariant().GetHashCode();
            hashCode = (hashCode * 397) ^ element.GetHashCode();
            hashCode = (hashCode * 397) ^ preset.GetHashCode();

            // ReSharper restore NonReadonlyMemberInGetHashCode
            return hashCode;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static byte GetPresetFromSerializedContext(string? context)
        {
            if (context == null || !context.StartsWith(SsiMemoryPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return NoPreset;
            }

            // Reads the digits after the prefix as an sbyte. For "NvmMemory3" this gives 3. Values
            // above 127 or non-numeric text give no preset.
            var success = sbyte.TryParse(
                context.Substring(SsiMemoryPrefix.Length),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out var presetNumberOneIndexed);

            // Convert.ToByte throws OverflowException on a negative number such as "NvmMemory-1".
            return success ? Convert.ToByte(presetNumberOneIndexed) : NoPreset;
        }

        // The tone and noise generator parameters the volume-control tone demo indicator (022) names; each stands
        // under its own name.
        public static readonly ParameterIdentifier SineGenerator_01_Enable = new ParameterIdentifier("SineGenerator_01_Enable");
        public static readonly ParameterIdentifier SineGenerator_01_Frequency = new ParameterIdentifier("SineGenerator_01_Frequency");
        public static readonly ParameterIdentifier NoiseGenerator_01_User_Preset = new ParameterIdentifier("NoiseGenerator_01_User_Preset");
    }

    /// <summary>
    /// This struct is only internal to be serialized into protobuf but not exposed.
    /// It is marked as internal to work around a bug in protobuf-net, that causes a problem when this
    /// class is nested in the LPI Domain instance point class because the outer class is implicitly internal.
    /// </summary>
    [ProtoContract]
    internal readonly struct ParameterIdentifierGpbTransferOnly
    {
        internal ParameterIdentifierGpbTransferOnly(string? name, int? element, string? contextForSerialization)
        {
            Name = name;
            Element = element;
            ContextForSerialization = contextForSerialization;
        }

        // fields
        [ProtoMember(1)]
        public string? Name { get; }

        /// <summary>
        /// The ProtoMember numbers must match those on ParameterIdentifier so that both encodings
        /// line up.
        /// </summary>
        [ProtoMember(3)]
        public int? Element { get; }

        [ProtoMember(2)]
        public string? ContextForSerialization { get; }

        public static implicit operator ParameterIdentifierGpbTransferOnly(ParameterIdentifier parameterIdentifier) =>
            new ParameterIdentifierGpbTransferOnly(parameterIdentifier.Name, parameterIdentifier.Element, parameterIdentifier.Context);

        /// <summary>
        /// Goes through the internal constructor so that the preset is rebuilt from the context.
        /// </summary>
        public static implicit operator ParameterIdentifier(ParameterIdentifierGpbTransferOnly gpbTransferOnly) =>
            new ParameterIdentifier(gpbTransferOnly.Name!, gpbTransferOnly.ContextForSerialization, gpbTransferOnly.Element);
    }

    internal sealed class ParameterIdentifierYaxCustomSerializer : ICustomSerializer<ParameterIdentifier>
    {
        public ParameterIdentifier DeserializeFromAttribute(XAttribute attrib, ISerializationContext serializationContext)
        {
            return ParameterIdentifier.Parse(attrib.Value);
        }

        public ParameterIdentifier DeserializeFromElement(XElement element, ISerializationContext serializationContext)
        {
            var name = element.Attribute("Name")?.Value;
            var context = element.Element("Context")?.Value;
            // The "Element" XML child holds the element index.
            var elementText = element.Element("Element")?.Value;
            var p = (int?)null;

            // This uses current-culture parsing, while SerializeToElement writes invariant text.
            // Text that does not parse is treated as no element.
            if (int.TryParse(elementText, out var elementIndex))
            {
                p = elementIndex;
            }

            // Preset is rebuilt from the context inside the constructor. A missing Name attribute
            // yields a default-like id only when context and element are also absent.
            return new ParameterIdentifier(name!, context, p);
        }

        public ParameterIdentifier DeserializeFromValue(string value, ISerializationContext serializationContext)
        {
            return ParameterIdentifier.Parse(value);
        }

        public void SerializeToAttribute(ParameterIdentifier objectToSerialize, XAttribute attrToFill, ISerializationContext serializationContext)
        {
            attrToFill.Value = objectToSerialize.ToString();
        }
        public void SerializeToElement(ParameterIdentifier objectToSerialize, XElement elemToFill, ISerializationContext serializationContext)
        {
            if (objectToSerialize.Name != null) // Always write Name first, if applicable because we don't want to write out the legacy "AGC" as an empty <Name /> element followed by the actual name.
            {
                elemToFill.SetAttributeValue("Name", objectToSerialize.Name);
            }

            if (objectToSerialize.Element != null)
            {
                elemToFill.Add(new XElement("Element", objectToSerialize.Element.Value.ToString(CultureInfo.InvariantCulture)));
            }

            if (objectToSerialize.Context != null)
            {
                elemToFill.Add(new XElement("Context", objectToSerialize.Context));
            }
        }

        public string SerializeToValue(ParameterIdentifier objectToSerialize, ISerializationContext serializationContext)
        {
            return objectToSerialize.ToString();
        }
    }
}
