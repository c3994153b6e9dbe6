using System.IO;

namespace ProFit.Resources.GlobalResources
{
    /// <summary>
    /// The global resources' texts that code reads by name, each an embedded file of this folder.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The country calling codes (PhoneCodes.xml): root/country elements with name, region, code,
        /// isoCode, flagResourceName, default, phoneNumberFormat and maxPhoneNumberLength.
        /// </summary>
        internal static string PhoneCodes => Read("PhoneCodes.xml");

        private static string Read(string fileName)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("ProFit.Resources.GlobalResources." + fileName))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
