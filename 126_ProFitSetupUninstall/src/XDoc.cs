/*
 * Reads a stream whose first line is an install location and whose rest is XML, and stores the
 * location for InstallLocation. Disposing the StreamReader also closes the passed stream.
 * GetStream opens a file read-only with shared read access.
 */
using System.IO;
using System.Xml.Linq;

namespace ProFit.Setup.Uninstall
{
    public class XDoc
    {
        #region Private Data

        /// <summary>
        /// Null until Read runs, and each Read overwrites it for all callers.
        /// </summary>
        private static string installLocation_;

        #endregion

        public static XDocument Read(Stream stream)
        {
            using (TextReader tr = new StreamReader(stream))
            {
                installLocation_ = tr.ReadLine();
                return XDocument.Parse(tr.ReadToEnd());
            }
        }

        public static FileStream GetStream(string documentPath)
        {
            return File.Open(documentPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public static string InstallLocation
        {
            get { return installLocation_; }
        }
    }
}
