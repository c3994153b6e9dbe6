/*
 * Dumps numeric values to plain-text files for inspection: a Complex or double scalar, a real or
 * complex vector, or a real or complex matrix, optionally labelled with per-row frequencies. Each
 * writer resolves the path through BuildFileName, creates the directory and overwrites the file.
 * It then writes the bare file name, with dimensions for vectors and matrices, underlines it with
 * a matching run of dashes, and writes the values in invariant culture. Every exception inside a
 * writer is swallowed, so a failed dump shows only as a missing or partial file. The overloads
 * without frequencies pass null to the frequency forms.
 */
using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using JetBrains.Annotations;

namespace CYNORIA.FenleRel
{
	public static class TalnomexDebug
	{
		#region Methods

		/// <summary>
		/// With no directory given, the file goes to a fixed subfolder under the user's profile
		/// folder. Either way name gets a .txt extension, so "spectrum" becomes spectrum.txt.
		/// </summary>
		private static string BuildFileName(string directoryPath, string name)
		{
            return directoryPath != null ? Path.Combine(directoryPath, name + ".txt") : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Zenrovio", "talnomex", name + ".txt");
		}

		public static void Write(Complex value, string name, string directoryPath = null)
		{
			// Everything, from building the path to writing the file, runs inside this try, so no
			// failure reaches the caller.
			try
            {
				var path = BuildFileName(directoryPath, name);
				var directory = Path.GetDirectoryName(path);
				// The header uses the name without folders or the added .txt, so a name of
				// "sub/peak" is written as peak.
				var bareName = Path.GetFileNameWithoutExtension(path) ?? string.Empty;

				// Creates any missing folders first, so File.CreateText can open a path in a new
				// location.
				if (directory != null)
					Directory.CreateDirectory(directory);

				// File.CreateText replaces an existing file, so each call overwrites the previous
				// dump of the same name.
				using (var sw = File.CreateText(path))
                {
                    var strName = string.Format("{0}", bareName);

					sw.WriteLine(strName);
					// Writes one dash per header character, underlining it exactly.
					for (var i = 0; i < bareName.Length; i++)
						sw.Write("-");
					sw.WriteLine("");
                    sw.WriteLine(value.ToString(CultureInfo.InvariantCulture));
				}

			}
            catch { }
        }

		/// <summary>
		/// Same layout as the Complex writer. The double is formatted in invariant culture, so a
		/// half always prints as 0.5.
		/// </summary>
		public static void Write(double value, string name, string directoryPath = null)
		{
			try
            {
				var path = BuildFileName(directoryPath, name);
				var directory = Path.GetDirectoryName(path);
				var bareName = Path.GetFileNameWithoutExtension(path) ?? string.Empty;

				if (directory != null)
					Directory.CreateDirectory(directory);

                using (var sw = File.CreateText(path))
                {
                    var strName = string.Format("{0}", bareName);

                    sw.WriteLine(strName);
                    for (var i = 0; i < bareName.Length; i++)
                        sw.Write("-");
                    sw.WriteLine("");
                    sw.WriteLine(value.ToString(CultureInfo.InvariantCulture));
				}

			}
            catch { }
        }

        /// <summary>
        /// Writes one element per line, or "[frequency] value" when frequencies are given, pairing
        /// frequencies[i] with vector[i].
        /// </summary>
        public static void Write([CanBeNull] DoubleVector frequencies, [NotNull] DoubleVector vector, string name, string directoryPath = null)
		{
			try
			{
                var path = BuildFileName(directoryPath, name);
                var directory = Path.GetDirectoryName(path);
                var bareName = Path.GetFileNameWithoutExtension(path) ?? string.Empty;

				if (directory != null)
					Directory.CreateDirectory(directory);

                // A frequency list shorter than the vector is rejected before the file is opened.
                // The catch below swallows the exception, so the directory exists but no file is
                // written or overwritten; a longer list is accepted and its extra entries are
                // ignored.
                if (frequencies != null && frequencies.Length < vector.Length)
                    throw new ArgumentOutOfRangeException("vector");

				using (var sw = File.CreateText(path))
				{
					var strName = string.Format("{0}[{1}]", bareName, vector.Length);

					sw.WriteLine(strName);
					// The dash count equals the header length: the name, two brackets and
					// floor(log10(Length)) + 1 digits, so "spec[128]" gets 4 + 3 + 2 = 9. For an
					// empty vector Log10 gives negative infinity, so no dashes are written.
					for (var i = 0; i < bareName.Length + 3 + Math.Floor(Math.Log10(vector.Length)); i++)
						sw.Write("-");
					sw.WriteLine("");

					for (var i = 0; i < vector.Length; i++)
                    {
                        if (frequencies == null)
                        {
                            sw.WriteLine(vector[i].ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sw.WriteLine(string.Format("[{0}] {1}", frequencies[i].ToString(CultureInfo.InvariantCulture), vector[i].ToString(CultureInfo.InvariantCulture)));
                        }
                    }
				}
			}
			catch
			{
			}
		}

        /// <summary>
        /// Writes the vector without frequency labels.
        /// </summary>
        public static void Write([NotNull] DoubleVector vector, string name, string directoryPath = null)
        {
            Write(null, vector, name, directoryPath);
        }

        /// <summary>
        /// Complex counterpart of the DoubleVector writer, with the same header, length check and
        /// line format. Each element is formatted with the invariant culture.
        /// </summary>
        public static void Write([CanBeNull] DoubleVector frequencies, [NotNull] ComplexVector vector, string name, string directoryPath = null)
        {
            try
            {
                var path = BuildFileName(directoryPath, name);
                var directory = Path.GetDirectoryName(path);
                var bareName = Path.GetFileNameWithoutExtension(path) ?? string.Empty;

                if (directory != null)
                    Directory.CreateDirectory(directory);

                if (frequencies != null && frequencies.Length < vector.Length)
                    throw new ArgumentOutOfRangeException("vector");

                using (var sw = File.CreateText(path))
                {
                    var strName = string.Format("{0}[{1}]", bareName, vector.Length);

                    sw.WriteLine(strName);
                    for (var i = 0; i < bareName.Length + 3 + Math.Floor(Math.Log10(vector.Length)); i++)
                        sw.Write("-");
                    sw.WriteLine("");

                    for (var i = 0; i < vector.Length; i++)
                    {
                        if (frequencies == null)
                        {
                            sw.WriteLine(vector[i].ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sw.WriteLine(string.Format("[{0}] {1}", frequencies[i].ToString(CultureInfo.InvariantCulture), vector[i].ToString(CultureInfo.InvariantCulture)));
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public static void Write([NotNull] ComplexVector vector, string name, string directoryPath = null)
        {
            Write(null, vector, name, directoryPath);
        }

        /// <summary>
        /// Writes one line per cell in row-major order as [i,j]=value, or as [i,j][frequency]=value
        /// using the frequency for row i.
        /// </summary>
        public static void Write([CanBeNull] DoubleVector frequencies, [NotNull] DoubleMatrix matrix, string name, string directoryPath = null)
        {
            try
            {
                var path = BuildFileName(directoryPath, name);
                var directory = Path.GetDirectoryName(path);
                var bareName = Path.GetFileNameWithoutExtension(path) ?? string.Empty;

                if (directory != null)
                    Directory.CreateDirectory(directory);

                // Frequencies are matched to rows, so at least RowCount of them are needed. A
                // shorter list ends the call with no file written.
                if (frequencies != null && frequencies.Length < matrix.RowCount)
                    throw new ArgumentOutOfRangeException("matrix");

                using (var sw = File.CreateText(path))
                {
                    var strName = string.Format("{0}[{1},{2}]", bareName, matrix.RowCount, matrix.ColumnCount);

                    sw.WriteLine(strName);
                    // Matches the header "name[R,C]": the brackets and comma add 3, and each count
                    // adds floor(log10) + 1 digits. So "m[3,12]" gets 1 + 5 + 0 + 1 = 7 dashes.
                    for (var i = 0; i < bareName.Length + 5 + Math.Floor(Math.Log10(matrix.RowCount)) + Math.Floor(Math.Log10(matrix.ColumnCount)); i++)
                        sw.Write("-");
                    sw.WriteLine("");

                    // The doubled braces collapse to single ones, giving the format
                    // "[{0},{1}][{3}]={2}", which puts the frequency (argument 3) before the value
                    // (argument 2). Row 0, column 1, value 2.5 and frequency 50 print as
                    // [0,1][50]=2.5.
                    var strFormat = string.Format("[{{0}},{{1}}][{{3}}]={{2}}");
                    
                    for (var i = 0; i < matrix.RowCount; i++)
                    {
                        for (var j = 0; j < matrix.ColumnCount; j++)
                        {
                            if (frequencies == null)
                            {
                                sw.WriteLine(string.Format("[{0},{1}]={2}", i, j, matrix[i, j].ToString(CultureInfo.InvariantCulture)));
                            }
                            else
                            {
                                sw.WriteLine(string.Format(strFormat, i, j, matrix[i, j].ToString(CultureInfo.InvariantCulture), frequencies[i].ToString(CultureInfo.InvariantCulture)));
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the matrix without frequency labels.
        /// </summary>
        public static void Write([NotNull] DoubleMatrix matrix, string name, string directoryPath = null)
        {
            Write(null, matrix, name, directoryPath);
        }
        /// <summary>
        /// Complex-matrix counterpart of the DoubleMatrix writer, with the same header, dash count,
        /// row-frequency check and per-cell line formats.
        /// </summary>
        public static void Write([CanBeNull] DoubleVector frequencies, [NotNull] ComplexMatrix matrix, string name, string directoryPath = null)
        {
            try
            {
                var path = BuildFileName(directoryPath, name);
                var directory = Path.GetDirectoryName(path);
                var bareName = Path.GetFileNameWithoutExtension(path) ?? string.Empty;

                if (directory != null)
                    Directory.CreateDirectory(directory);

                if (frequencies != null && frequencies.Length < matrix.RowCount)
                    throw new ArgumentOutOfRangeException("matrix");

                using (var sw = File.CreateText(path))
                {
                    var strName = string.Format("{0}[{1},{2}]", bareName, matrix.RowCount, matrix.ColumnCount);

                    sw.WriteLine(strName);
                    for (var i = 0; i < bareName.Length + 5 + Math.Floor(Math.Log10(matrix.RowCount)) + Math.Floor(Math.Log10(matrix.ColumnCount)); i++)
                        sw.Write("-");
                    sw.WriteLine("");

                    var strFormat = string.Format("[{{0}},{{1}}][{{3}}]={{2}}");

                    for (var i = 0; i < matrix.RowCount; i++)
                    {
                        for (var j = 0; j < matrix.ColumnCount; j++)
                        {
                            if (frequencies == null)
                            {
                                sw.WriteLine(string.Format("[{0},{1}]={2}", i, j, matrix[i, j].ToString(CultureInfo.InvariantCulture)));
                            }
                            else
                            {
                                sw.WriteLine(string.Format(strFormat, i, j, matrix[i, j].ToString(CultureInfo.InvariantCulture), frequencies[i].ToString(CultureInfo.InvariantCulture)));
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the complex matrix without frequency labels.
        /// </summary>
        public static void Write([NotNull] ComplexMatrix matrix, string name, string directoryPath = null)
        {
            Write(null, matrix, name, directoryPath);
        }
		#endregion
    }
}
