/*
 * Writes the chosen install location and an options XML document into one text file, with the
 * location on the first line and the XML after it, inside a fixed folder under
 * CommonApplicationData. Now writes SilentInstall.ini and then shows the user a message naming the
 * saved path; InstallOnDemand writes ProFitInstall.xml with the current directory as the location
 * and shows nothing, and in modify mode it writes nothing at all.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using log4net;
using ProFit.Setup.InstallProcess;
using ProFit.Setup.Translation;
using ProFitStringEnums;

namespace ProFit.Setup.ViewModel
{
    /// <summary>
    /// Saves the install location and XML options under CommonApplicationData, in the
    /// Zenrovio\ProFit folder. The names there are not translated, so the path is the same in every
    /// language.
    /// </summary>
    public static class SilentRecord
    {
        private const String UNTRANSLATED_COMPANY_NAME = "Zenrovio";
        private const String UNTRANSLATED_PRODUCT_NAME_NO_SPACE = "ProFit";

        internal static void Now(String installLocation, XDocument xml)
        {
            TellUser(Save("SilentInstall.ini", installLocation, xml));
        }

        internal static void InstallOnDemand(XDocument xml)
        {
            if (!ProgramArgumentMode.Instance.UserIsModifyingTheInstall())
            {
                var directory = Environment.CurrentDirectory;
                Save("ProFitInstall.xml", directory, xml);
            }
        }

        /// <summary>
        /// Both file kinds go through here: the content is built, the file is written into the
        /// common folder, and the full path is returned for the message.
        /// </summary>
        private static String Save(String file, String location, XDocument xml)
        {
            var filepath = Path.Combine(CommonApplicationDataDirectory, file);
            var content = CreateStringFromXml(location, xml);
            Save(filepath, content);

            return filepath;
        }

        /// <summary>
        /// The folder is created on any read where it is missing, so callers can write into it
        /// directly.
        /// </summary>
        private static String CommonApplicationDataDirectory
        {
            get
            {
                var siteDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    UNTRANSLATED_COMPANY_NAME, UNTRANSLATED_PRODUCT_NAME_NO_SPACE);

                if (!Directory.Exists(siteDataPath))
                {
                    Directory.CreateDirectory(siteDataPath);
                }
                return siteDataPath;
            }
        }

        /// <summary>
        /// AppendLine ends each part with Environment.NewLine, so the location can be split from
        /// the XML at the first line break.
        /// </summary>
        private static String CreateStringFromXml(String location, XDocument xml)
        {
            StringBuilder xmlContent = new StringBuilder();
            xmlContent.AppendLine(location);
            xmlContent.AppendLine(xml.ToString());

            return xmlContent.ToString();
        }

        /// <summary>
        /// A StreamWriter opened with only a path overwrites an existing file and writes UTF-8; the
        /// using block closes it even if Write throws.
        /// </summary>
        public static void Save(String filePath, String contents)
        {
            using (TextWriter writer = new StreamWriter(filePath))
            {
                writer.Write(contents);
            }
        }

        /// <summary>
        /// The argument is the full path of the saved file, which fills the translated message's
        /// format placeholder.
        /// </summary>
        private static void TellUser(String userAppDataDirectory)
        {
            String message = InstallerTranslator.GetString(ProFitInstallerStringKeys.SilentFileInstructions);
            MessageBox.Show(String.Format(System.Globalization.CultureInfo.InvariantCulture, message, userAppDataDirectory));
        }
    }
}
