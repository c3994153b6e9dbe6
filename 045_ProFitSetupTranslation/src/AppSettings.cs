/*
 * Builds the machine-wide data, log and default install paths from fixed company and product
 * folder names. Reading CommonApplicationDataDirectory creates that folder when it is missing, so
 * each read of LogFilesDirectory also ensures its parent exists.
 */
using System;
using System.IO;

namespace ProFit.Setup.Translation;
public class AppSettings
{
    public const string UNTRANSLATED_COMPANY_NAME = "Zenrovio";
    public const string UNTRANSLATED_PRODUCT_NAME = "Pro Fit";
    public const string UNTRANSLATED_PRODUCT_NAME_NO_SPACE = "ProFit";

    public static string CommonApplicationDataDirectory
    {
        get
        {
            // Joins the shared application-data root with the company folder and then the product
            // name without spaces.
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                UNTRANSLATED_COMPANY_NAME, UNTRANSLATED_PRODUCT_NAME_NO_SPACE);

            if (!Directory.Exists(directory))
            { Directory.CreateDirectory(directory); }

            return directory;
        }
    }

    public static string GetDefaultInstallationDirectory()
    {
        return Path.Combine(GetProgramFilesDirectory(), UNTRANSLATED_COMPANY_NAME, UNTRANSLATED_PRODUCT_NAME_NO_SPACE);
    }

    public static string GetProgramFilesDirectory()
    {
        // x64 systems will return c:\Program Files (x86) for this for 32-bit applications as well
        return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
    }

    /// <summary>
    /// Only the parent data directory is created here; the Logs subfolder itself is not.
    /// </summary>
    public static string LogFilesDirectory =>
        Path.Combine(CommonApplicationDataDirectory, "Logs");
}
