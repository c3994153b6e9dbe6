using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// The base class for all firmware element definitions.
    /// </summary>
    public abstract class ElementDefinition : IElementDefinition
    {
        /// <inheritdoc />
        public abstract ElementKey DefinitionKey { get; }

        /// <inheritdoc />
        public abstract int BitCount { get; }

        /// <inheritdoc />
        public abstract object RawMinValue { get; }

        /// <inheritdoc />
        public abstract object RawMaxValue { get; }

        /// <summary>
        /// Primary constructor for an ElementDefinition.
        /// </summary>
        protected ElementDefinition()
            : this(false)
        { }

        /// <summary>
        /// Provides a common constructor for an ElementDefinition.
        /// </summary>
        /// <param name="isReadOnly">A value indicating whether or not the parameter is read-only.</param>
        protected ElementDefinition(bool isReadOnly)
        {
            // The generic base constructor forwards here, so every definition's read-only flag is
            // set once, at construction.
            IsReadOnly = isReadOnly;
        }

        /// <inheritdoc />
        public virtual bool IsReadOnly { get; }

        /// <inheritdoc />
        public int SizeInBytes => AddressRange.GetByteCount(BitCount);

        /// <summary>
        /// Intended to be fed as the outOfRange parameter of a DecodeValue call to
        /// an IElementDefinition <b>explicitly</b> in the rare case that the definition
        /// should not throw an exception or anything else when it runs into a 
        /// value that doesn't respect the definition's min and max values.
        /// </summary>
        /// <remarks>
        /// This may be argued as an insecure practice in that it effectively silences
        /// when the firmware is misbehaving by deliberately/inadvertently returning
        /// strange/unmodified data.
        /// 
        /// It may also be argued that it is a trigger for catastropic miscalculations
        /// downstream in the industry process in that the user and application layer
        /// may not be aware of unexpected values.
        /// </remarks>
        public static void DiscardOutOfRangeEvent(
            IElementDefinition sender,
            OutOfRangeOperation operation,
            object value,
            object minValue,
            object maxValue)
        {
            // We don't do anything in this handler.
        }

        /// <inheritdoc />
        public abstract object DecodeValueAsObject(byte[] buffer, OutOfRangeCallback outOfRange);

        /// <inheritdoc />
        public abstract byte[] EncodeValue(object value, OutOfRangeCallback outOfRange);

        /// <inheritdoc />
        public abstract object CastAsObject(object obj);
    }

    /// <summary>
    /// A generic implementation of ElementDefinition.
    /// </summary>
    /// <typeparam name="T">The .NET data type of the element.</typeparam>
    public abstract class ElementDefinition<T> : ElementDefinition
    {
        /// <summary>
        /// Primary constructor for an ElementDefinition.
        /// </summary>
        protected ElementDefinition()
            : this(false)
        { /* This class's constructors exist only to prevent the compiler from creating a default one. */ }

        /// <summary>
        /// Provides a common constructor for an ElementDefinition.
        /// </summary>
        /// <param name="isReadOnly">A value indicating whether or not the parameter is read-only.</param>
        protected ElementDefinition(bool isReadOnly)
            : base(isReadOnly)
        {
            // Do nothing special here.
        }

        /// <summary>
        /// Gets the minimum value the firmware is *expected* to use
        /// with this element definition. The actual min value is not known
        /// until the firmware is decoded. ?Parameter MUST clip decoded values that
        /// exceed the boundaries.
        /// </summary>
        public abstract T MinValue { get; }

        /// <summary>
        /// Gets the maximum value the firmware can *expect* to use
        /// with this element definition. The actual max value of a firmware
        /// parameter is not known until the firmware is decoded. ?Parameter
        /// MUST clip decoded values that exceed the boundaries.
        /// </summary>
        public abstract T MaxValue { get; }

        /// <inheritdoc />
        public override object RawMinValue => MinValue;

        /// <inheritdoc />
        public override object RawMaxValue => MaxValue;
        
        /// <inheritdoc />
        public abstract T DecodeValue(byte[] buffer, OutOfRangeCallback outOfRange);

        /// <inheritdoc />
        public override object DecodeValueAsObject(byte[] buffer, OutOfRangeCallback outOfRange)
        {
            // The null check sits here so every typed DecodeValue can assume a non-null buffer
            // when reached through this path.
            if (buffer == null)
            {
                throw new System.ArgumentNullException(nameof(buffer));
            }

            return DecodeValue(buffer, outOfRange);
        }

        /// <inheritdoc />
        public abstract byte[] EncodeValue(T value, OutOfRangeCallback outOfRange);

        /// <inheritdoc />
        public override byte[] EncodeValue(object value, OutOfRangeCallback outOfRange)
        {
            // The value is checked for null before Cast, so Cast overrides never receive null from
            // this path.
            value.ThrowIfNull(nameof(value));

            return EncodeValue(Cast(value), outOfRange);
        }

        /// <inheritdoc />
        public abstract T Cast(object obj);

        /// <summary>
        /// Checks whether or not two element keys belong to the same firmware parameter.
        /// </summary>
        /// <param name="first">The first element key to check.</param>
        /// <param name="second">The second element key to check.</param>
        /// <returns>True if both keys belong to the same firmware parameter, otherwise false.</returns>
        protected static bool AreInSameParameter(ElementKey first, ElementKey second)
        {
            // The element index is ignored, so keys for different elements of one parameter
            // compare as the same parameter.
            return first.ContextIndex == second.ContextIndex
                && first.GroupIndex == second.GroupIndex
                && first.ParameterIndex == second.ParameterIndex;
        }
    }
}
