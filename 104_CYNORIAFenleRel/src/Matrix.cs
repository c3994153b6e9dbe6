using System;

namespace CYNORIA.FenleRel
{
    /// <summary>
    /// Base of the typed matrices: a jagged array of rows, all of the same width.
    /// </summary>
    public abstract class Matrix<TValue> : IMatrix<TValue> where TValue : new()
    {
        protected Matrix(TValue[][] matrix)
        {
            // Stores the caller's rows themselves; no copy is made.
            Value = matrix ?? throw new ArgumentNullException(nameof(matrix));
        }

        public TValue[][] Value { get; }

        public int RowCount => Value.Length;

        public int ColumnCount => Value.Length == 0 ? 0 : Value[0].Length;

        public TValue this[int i, int j]
        {
            get => Value[i][j];
            set => Value[i][j] = value;
        }

        public void Set(TValue value)
        {
            foreach (var row in Value)
            {
                for (var j = 0; j < row.Length; j++) row[j] = value;
            }
        }

        public abstract Matrix<TValue> Clone();

        object ICloneable.Clone() => Clone();

        /// <summary>
        /// Rows of default values, height rows of width columns.
        /// </summary>
        protected static TValue[][] Allocate(int height, int width)
        {
            var rows = new TValue[height][];
            for (var i = 0; i < height; i++) rows[i] = new TValue[width];
            return rows;
        }
    }
}
