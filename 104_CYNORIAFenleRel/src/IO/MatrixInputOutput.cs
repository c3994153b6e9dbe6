/*
 * Writes complex and double matrices to text files and reads a double matrix back from an embedded
 * resource. Both writers emit a "ROWS=r COLUMNS=c" header, then one line per element in row-major
 * order. The loader parses that header to size the matrix, then fills one element from each
 * "DOUBLE[r,c]=value" line that follows.
 */
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace CYNORIA.FenleRel.IO
{
    public static class MatrixInputOutput
    {
        /// <summary>
        /// Every write goes to the user profile under a "Zenrovio" folder, with ".txt" added to the
        /// name. The folder must already exist, because CreateText does not create directories.
        /// </summary>
        static string BuildFileName(string name)
        {
            string[] path = { System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Zenrovio", name + ".txt" };
            return Path.Combine(path);
        }

        public static void WriteComplexMatrixToFile(ComplexMatrix cm, string name)
        {
            using var sw = File.CreateText(BuildFileName(name));
            sw.WriteLine($"ROWS={cm.RowCount} COLUMNS={cm.ColumnCount}");
            for (int row = 0; row < cm.RowCount; row++)
            {
                for (int col = 0; col < cm.ColumnCount; col++)
                {
                    // Element [0,1] holding 1-2i is written as "COMPLEX[0,1]=(1)+(-2)j".
                    sw.WriteLine("COMPLEX[{0},{1}]=({2})+({3})j", row, col, cm[row, col].Real, cm[row, col].Imaginary);
                }
            }
        }

        public static void WriteDoubleMatrixToFile(DoubleMatrix dm, string name)
        {
            using var sw = File.CreateText(BuildFileName(name));
            sw.WriteLine($"ROWS={dm.RowCount} COLUMNS={dm.ColumnCount}");
            for (int row = 0; row < dm.RowCount; row++)
            {
                for (int col = 0; col < dm.ColumnCount; col++)
                {
                    // Invariant culture keeps the decimal point a period in every locale, which
                    // matches the InvariantCulture parsing in LoadDoubleMatrixFromResource.
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "DOUBLE[{0},{1}]={2}", row, col, dm[row, col]));
                }
            }
        }

        public static DoubleMatrix LoadDoubleMatrixFromResource(string resource)
        {
            // GetCallingAssembly looks in the assembly of the code that called this method, so the
            // name must be one of that assembly's manifest resources.
            using var stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resource);
            if (stream == null)
                throw new MissingManifestResourceException($"{resource} was not found.");

            using var sr = new StreamReader(stream);
            var line = sr.ReadLine();
            if (line != null)
            {
                // The header "ROWS=3 COLUMNS=4" splits on the space into "ROWS=3" and "COLUMNS=4".
                // Each part is then split on '=', and the text after it is parsed.
                var words = line.Split(new[] { ' ' });
                var rows = words[0].Split(new[] { '=' });
                var columns = words[1].Split(new[] { '=' });
                var dm = new DoubleMatrix(int.Parse(rows[1], CultureInfo.InvariantCulture), int.Parse(columns[1], CultureInfo.InvariantCulture));
                while (!sr.EndOfStream)
                {
                    line = sr.ReadLine();
                    words = line.Split(new[] { '=' });
                    // For "DOUBLE[2,5]=0.25", words[0] is "DOUBLE[2,5]" (length 11). Substring(7,
                    // 3) drops the 7-character "DOUBLE[" prefix and the closing bracket, leaving
                    // "2,5".
                    var index = words[0].Substring(7, words[0].Length - 8).Split(new[] { ',' });
                    dm[int.Parse(index[0], CultureInfo.InvariantCulture), int.Parse(index[1], CultureInfo.InvariantCulture)] = double.Parse(words[1], CultureInfo.InvariantCulture);
                }
                return dm;
            }
            // A resource with no first line gives null, not an empty matrix.
            return null;
        }
    }
}
