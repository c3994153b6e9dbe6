using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.Utilities;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Provides an interface for encoding/decoding a multi-element, non-structured (somehow structured like IPv4) parameter.
    /// </summary>
    public class CollectionElementDefinition<T> : ElementDefinition<List<T>>, IMultiElementDefinition
    {
        /// <summary>
        /// Falls back to ListConverter.Common when no converter is injected.
        /// </summary>
        private readonly IListConverter _listConverter;
        private readonly IReadOnlyList<ElementDefinition<T>> _elementDefinitions;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionElementDefinition{T}"/> class.
        /// </summary>
        /// <param name="elementDefinitions">Element definitions.</param>
        /// <param name="listConverter">A dependency injection for parameter conversion utility.</param>
        /// <exception cref="System.InvalidOperationException">
        /// Cannot create a collection element definition with no elements in it.
        /// <para>- or -</para>
        /// Only definitions of elements in the same parameter can be put in the same collection.
        /// </exception>
        public CollectionElementDefinition(IEnumerable<ElementDefinition<T>> elementDefinitions, IListConverter listConverter = null)
            : base(elementDefinitions.Any(def => def.IsReadOnly))
        {
            // A null elementDefinitions argument already fails in the base call, in Any, before
            // this line runs.
            this._listConverter = listConverter ?? ListConverter.Common;
            // The definitions are copied, so later changes to the caller's sequence do not change
            // this collection.
            this._elementDefinitions = new List<ElementDefinition<T>>(elementDefinitions);

            if (!this._elementDefinitions.Any())
            {
                throw new InvalidOperationException("Cannot create a collection element definition with no elements in it.");
            }

            // Ensure all the elements specified are in the same parameter
            if (this._elementDefinitions.Any(ed => !AreInSameParameter(this._elementDefinitions[0].DefinitionKey, ed.DefinitionKey)))
            {
                throw new InvalidOperationException("Only definitions of elements in the same parameter can be put in the same collection.");
            }

            // The collection's key takes context, group and parameter from the first element, with
            // element index -1 standing for the whole parameter.
            var copySource = this._elementDefinitions[0].DefinitionKey;
            this.DefinitionKey = new ElementKey(copySource.ContextIndex, copySource.GroupIndex, copySource.ParameterIndex, -1);
        }

        /// <inheritdoc cref="IElementDefinition" />
        public override ElementKey DefinitionKey { get; }

        /// <inheritdoc cref="IMultiElementDefinition" />
        public IReadOnlyList<IElementDefinition> Definitions => this._elementDefinitions;

        /// <inheritdoc cref="IMultiElementDefinition" />
        public object DecodeElementValues(IEnumerable elementValues)
        {
            // Elements must already be of type T; Cast performs no conversion, so a mismatch
            // throws InvalidCastException while the list is built.
            return new List<T>(elementValues.Cast<T>());
        }

        /// <inheritdoc cref="IMultiElementDefinition" />
        public IEnumerable EncodeMultiElementParameterValue(object parameterValue)
        {
            // The value is converted to a list before the count check, so input of any shape that
            // the converter accepts is checked by its element count.
            var castParameterValue = Cast(parameterValue);
            ValidateNumberOfElements(castParameterValue);
            return castParameterValue;
        }

        /// <inheritdoc cref="IElementDefinition" />
        public override int BitCount => this._elementDefinitions.Sum(def => def.BitCount);

        /// <inheritdoc cref="ElementDefinition{T}" />
        public override List<T> MinValue => this._elementDefinitions.Select(def => def.MinValue).ToList();

        /// <inheritdoc cref="ElementDefinition{T}" />
        public override List<T> MaxValue => this._elementDefinitions.Select(def => def.MaxValue).ToList();

        /// <inheritdoc cref="ElementDefinition{T}" />
        public override List<T> DecodeValue(byte[] buffer, OutOfRangeCallback outOfRange)
        {
            throw new InvalidOperationException("This function is not ready to be used until task 251975 is closed.");
        }

        /// <inheritdoc cref="ElementDefinition{T}" />
        public override byte[] EncodeValue(List<T> value, OutOfRangeCallback outOfRange)
        {
            throw new InvalidOperationException("This function is not ready to be used until task 251975 is closed.");
        }

        /// <inheritdoc cref="IElementDefinition" />
        public override List<T> Cast(object obj) => this._listConverter.AsList<T>(obj);

        public override object CastAsObject(object obj) => Cast(obj);

        private void ValidateNumberOfElements(ICollection parameterElementValues)
        {
            // The number of values must equal the number of element definitions exactly, with no
            // padding or truncation; for example, 3 values against 4 definitions throws.
            if (parameterElementValues.Count != this.Definitions.Count)
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"Error encoding multi-element parameter value. Expected {this.Definitions.Count} elements, but {parameterElementValues.Count} were specified."));
        }
    }
}
