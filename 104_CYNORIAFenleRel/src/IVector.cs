using System;
using System.Collections.Generic;

namespace CYNORIA.FenleRel
{
    /// <summary>
    ///     <para>IVector provides methods for vector manipulation</para>
    /// </summary>
    public interface IVector<TValue> : IEnumerable<TValue>, ICloneable where TValue : new()
    {
        #region Properties

        /// <summary>
        /// <para>Gets the array contained in the vector</para>
        /// </summary>
        TValue[] Value { get; }

        /// <summary>
        /// <para>Gets the number of elements in the vector</para>
        /// </summary>
        int Length { get; }

        /// <summary>
        /// <para>Gets or sets the elements in the vector</para>
        /// </summary>
        TValue this[int index] { get; set; }

        /// <summary>
        /// <para>Gets the elements in the vector into a comma delimited string</para>
        /// </summary>
        string Text { get; }

        #endregion

        #region Methods

        /// <summary>
        /// <para>Sets the value in Vector</para>
        /// </summary>
        void Set(TValue value);

        /// <summary>
        /// <para>Circular shifts the vector by a given integer</para>
        /// </summary>
        void CircularShift(int shift);

        #endregion
    }
}
