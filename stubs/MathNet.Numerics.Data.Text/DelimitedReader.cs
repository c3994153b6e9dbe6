// Stand-in for the outside MathNet.Numerics.Data.Text library (not served as a package here): reads a
// delimited text file into a MathNet.Numerics matrix, written from its caller in 004 (the Talnomex
// modeling data provider: comma separated, no header, invariant culture).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace MathNet.Numerics.Data.Text
{
    public static class DelimitedReader
    {
        /// <summary>
        /// One matrix row a non-empty line; a header line is skipped when <paramref name="hasHeaders"/>
        /// is set. Rows shorter than the longest one are filled with zeros.
        /// </summary>
        public static Matrix<T> Read<T>(string filePath, bool sparse, string delimiter, bool hasHeaders, IFormatProvider formatProvider)
            where T : struct, IEquatable<T>, IFormattable
        {
            var provider = formatProvider ?? CultureInfo.CurrentCulture;
            var lines = File.ReadLines(filePath).Where(l => l.Trim().Length > 0).Skip(hasHeaders ? 1 : 0);
            var rows = new List<T[]>();
            foreach (var line in lines)
            {
                rows.Add(line.Split(new[] { delimiter }, StringSplitOptions.None)
                    .Select(field => (T)Convert.ChangeType(field.Trim(), typeof(T), provider))
                    .ToArray());
            }

            int columnCount = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
            var values = new T[rows.Count, columnCount];
            for (int i = 0; i < rows.Count; i++)
            {
                for (int j = 0; j < rows[i].Length; j++)
                {
                    values[i, j] = rows[i][j];
                }
            }

            return sparse ? Matrix<T>.Build.SparseOfArray(values) : Matrix<T>.Build.DenseOfArray(values);
        }
    }
}
