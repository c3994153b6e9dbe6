namespace PRINOZO.Common.Parameters.MemoryModel.Entity
{
    /// <summary>
    /// The general type of a <see cref="Parameter"/>.  Defines general handling of the parameter values.
    /// </summary>
    public enum ParameterType
    {
        /// <summary>
        /// A boolean data type.
        /// </summary>
        Bool = 0,

        /// <summary>
        /// An integer data type.
        /// </summary>
        Integer = 1,

        /// <summary>
        /// A fixed point data type.
        /// </summary>
        FixedPoint = 2,

        /// <summary>
        /// A byte data type.
        /// </summary>
        Byte = 3,

        /// <summary>
        /// An unsigned integer data type.
        /// </summary>
        UnsignedInt = 4,

        /// <summary>
        /// An unsigned long data type.
        /// </summary>
        UnsignedLong = 5,

        /// <summary>
        /// A type that allows values to be selected from a list of possible items.
        /// </summary>
        /// <remarks>
        /// <para>Treated as integer values operationally, in regards to science.</para>
        /// </remarks>
        Enumeration = 6,

        /// <summary>
        /// A floating point data type.
        /// </summary>
        FloatingPoint = 7,

        /// <summary>
        /// A potentially multi-byte, string data type.
        /// </summary>
        /// <remarks>
        /// <para>Treated like <see cref="Enumeration"/> type, but high limits.  Unclear if firmware handles unique processing for this type vs. <see cref="Enumeration"/>.</para>
        /// <para>If no different processing, we will probably just need to make a new entry here that is ASCII.</para>
        /// <para>Related to firmware pgmSzAsciiStorage memory bank storage.</para>
        /// </remarks>
        Utf8 = 8,

        /// <summary>
        /// A D/AY/MO/YR.
        /// </summary>
        DateTime = 9,

        // The type the Tesla feedback canceller's firmware provider (022) gives the stimulus parameter it adds: a
        // fixed-point word with integer and sign bits and a linear translator, read back as doubles, the state the
        // parameter definition factory (107) builds with the element's scale factor.
        Personalized = FixedPoint,
    }
}
