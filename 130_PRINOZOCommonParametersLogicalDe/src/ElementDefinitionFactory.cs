/*
 * Builds the element definition for one logical parameter and picks the concrete definition type
 * from its DecodedType. Create handles the element count: a single element yields the per-element
 * definition directly, while several elements are each built by CreateDefinition and then wrapped
 * in one collection definition that uses the factory's list converter. Both switches must list the
 * same types, because CreateDefinition decides the element type that Create later casts to.
 */
using System;
using System.Linq;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.Utilities;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <inheritdoc />
    public class ElementDefinitionFactory : IElementDefinitionFactory
    {
        private readonly IListConverter _listConverter;

        /// <summary>
        /// When no converter is passed, ListConverter.Common is used, so every collection this
        /// factory builds has a converter.
        /// </summary>
        public ElementDefinitionFactory(IListConverter listConverter = null)
        {
            _listConverter = listConverter ?? ListConverter.Common;
        }

        /// <inheritdoc />
        public IElementDefinition Create(
            ushort contextIndex,
            ushort groupIndex,
            ILogicalParameter parameter)
        {
            // A count of zero is rejected before any definition is built.
            if (parameter.ElementCount == 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(parameter),
                    "Parameter element count should be greater than 0.");
            }

            // One element is returned unwrapped with element index 0, so callers get, for example,
            // a DoubleElementDefinition rather than a one-item collection.
            if (parameter.ElementCount == 1)
            {
                return CreateDefinition(contextIndex, groupIndex, parameter, 0);
            }

            // Example: ElementCount 3 builds definitions for element indices 0, 1 and 2, in that
            // order, all with the same context, group and parameter index.
            var elementDefinitions = new IElementDefinition[parameter.ElementCount];
            for (var i = 0; i < parameter.ElementCount; i++)
            {
                elementDefinitions[i] = CreateDefinition(contextIndex, groupIndex, parameter, i);
            }

            // The array is typed as IElementDefinition, so each case casts the items to the typed
            // base that CreateDefinition built for that DecodedType; LINQ Cast is deferred, so a
            // type mismatch only surfaces when the sequence is enumerated.
            switch (parameter.DecodedType)
            {
                case ParameterType.Bool:
                    return new CollectionElementDefinition<bool>(
                        elementDefinitions.Cast<ElementDefinition<bool>>(), _listConverter);
                case ParameterType.Integer:
                    return new CollectionElementDefinition<int>(
                        elementDefinitions.Cast<ElementDefinition<int>>(), _listConverter);
                case ParameterType.FloatingPoint:
                // FixedPoint shares the double path with FloatingPoint, matching CreateDefinition.
                case ParameterType.FixedPoint:
                    return new CollectionElementDefinition<double>(
                        elementDefinitions.Cast<ElementDefinition<double>>(), _listConverter);
                case ParameterType.Enumeration:
                    return new CollectionElementDefinition<string>(
                        elementDefinitions.Cast<ElementDefinition<string>>(), _listConverter);
                case ParameterType.Utf8:
                    // Utf8 elements come from ByteElementDefinition.Create, so they are cast to
                    // ElementDefinition<byte> and gathered into Utf8MultiElementDefinition instead
                    // of a generic collection.
                    return new Utf8MultiElementDefinition(elementDefinitions.Cast<ElementDefinition<byte>>());
                case ParameterType.Byte:
                    return new CollectionElementDefinition<byte>(
                        elementDefinitions.Cast<ElementDefinition<byte>>(), _listConverter);
                case ParameterType.UnsignedInt:
                    return new CollectionElementDefinition<uint>(
                        elementDefinitions.Cast<ElementDefinition<uint>>(), _listConverter);
                case ParameterType.DateTime:
                    return new CollectionElementDefinition<DateTimeOffset>(
                        elementDefinitions.Cast<ElementDefinition<DateTimeOffset>>(), _listConverter);
                default:
                    throw new NotSupportedException(
                        FormattableString.Invariant($"Unsupported parameter type: {parameter.DecodedType}."));
            }
        }

        /// <summary>
        /// Maps DecodedType to the matching static Create; each of those checks the parameter's
        /// properties itself and may throw.
        /// </summary>
        private static IElementDefinition CreateDefinition(
            ushort contextIndex,
            ushort groupIndex,
            ILogicalParameter parameter,
            int elementIndex)
        {
            switch (parameter.DecodedType)
            {
                case ParameterType.Bool:
                    return BooleanElementDefinition.Create(contextIndex, groupIndex, parameter, elementIndex);
                case ParameterType.Integer:
                    return IntegerElementDefinition.Create(contextIndex, groupIndex, parameter, elementIndex);
                case ParameterType.FloatingPoint:
                case ParameterType.FixedPoint:
                    return DoubleElementDefinition.Create(contextIndex, groupIndex, parameter, elementIndex);
                case ParameterType.Byte:
                // Byte and Utf8 use the same per-element definition; the two differ only in how
                // Create wraps them.
                case ParameterType.Utf8:
                    return ByteElementDefinition.Create(contextIndex, groupIndex, parameter, elementIndex);
                case ParameterType.UnsignedInt:
                    return UnsignedIntegerElementDefinition.Create(contextIndex, groupIndex, parameter, elementIndex);
                case ParameterType.Enumeration:
                    return EnumElementDefinition.Create(contextIndex, groupIndex, parameter, elementIndex);
                case ParameterType.DateTime:
                    return DateTimeElementDefinition.Create(contextIndex, groupIndex, parameter, elementIndex);
                default:
                    throw new NotSupportedException(
                        FormattableString.Invariant($"Unsupported parameter type: {parameter.DecodedType}."));
            }
        }
    }
}
