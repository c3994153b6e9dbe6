using System;

namespace CYNORIA.FenleRel
{
    /// <summary>
    /// <para>IMatrix interface provides methods for matrix manipulation</para>
    /// </summary>
    public interface IMatrix<TValue> : ICloneable where TValue : new()
    {
        #region Properties

        /// <summary>
        /// <para>Gets the table contained in the matrix</para>
        /// </summary>
        TValue[][] Value { get; }

        /// <summary>
        /// <para>Gets the number of columns in the matrix</para>
        /// </summary>
        int ColumnCount { get; }

        /// <summary>
        /// <para>Gets the number of rows in the matrix</para>
        /// </summary>
        int RowCount { get; }

        /// <summary>
        /// <para>Gets or sets the value by index</para>
        /// </summary>
        TValue this[int i, int j] { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// <para>Sets the value in a matrix</para>
        /// </summary>
        void Set(TValue value);

        #endregion
    }
}
