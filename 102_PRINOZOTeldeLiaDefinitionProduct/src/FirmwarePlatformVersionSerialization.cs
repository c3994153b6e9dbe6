/*
 * Writes a FirmwareConfigurationVersion as a small XML string: a FirmwareConfiguration root with
 * one child element per value, written in a fixed order as invariant-culture text. The
 * one-argument overload includes the XML declaration. Passing false omits it, so the output is a
 * bare element that can be embedded in a larger document.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public static class FirmwarePlatformVersionSerialization
    {
        private const string FIRMWARE_CONFIGURATION = "FirmwareConfiguration";
        private const string FIRMWARE_ID = "FirmwareID";
        private const string FITTING_BREAKING_VERSION = "FittingBreakingVersion";
        private const string FITTING_COMPATIBLE_VERSION = "FittingCompatibleVersion";
        private const string PLATFORM_ID = "PlatformID";
        private const string PLATFORM_VERSION = "PlatformVersion";
        private const string FIRMWARE_DATABASE_ID = "FirmwareDatabaseID";

        public static string Serialize(this FirmwareConfigurationVersion version)
        {
            return Serialize(version, true);
        }

        public static string Serialize(this FirmwareConfigurationVersion version, bool includeStartAndEndDocument)
        {
            StringBuilder serializedString = new StringBuilder();
            StringWriter firmwareVersionWriter = null;

            try
            {
                // Invariant culture keeps the writer's formatting independent of the current
                // thread culture.
                firmwareVersionWriter = new StringWriter(serializedString, CultureInfo.InvariantCulture);

                using (XmlTextWriter xmlWriter = new XmlTextWriter(firmwareVersionWriter))
                {
                    // From here the XmlTextWriter owns the StringWriter and closes it when the
                    // using block disposes it. Clearing the local keeps the finally block from
                    // disposing it a second time, so that block only acts if the XmlTextWriter
                    // constructor threw.
                    firmwareVersionWriter = null;
                    if (includeStartAndEndDocument)
                    {
                        xmlWriter.WriteStartDocument();
                    }

                    // Children are written in the order FirmwareID, FittingBreakingVersion,
                    // FittingCompatibleVersion, PlatformID, PlatformVersion, then
                    // FirmwareDatabaseID.
                    xmlWriter.WriteStartElement(FIRMWARE_CONFIGURATION);

                    xmlWriter.WriteStartElement(FIRMWARE_ID);
                    xmlWriter.WriteString(version.FirmwareID.ToString(CultureInfo.InvariantCulture));
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement(FITTING_BREAKING_VERSION);
                    xmlWriter.WriteString(version.FittingBreakingVersion.ToString(CultureInfo.InvariantCulture));
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement(FITTING_COMPATIBLE_VERSION);
                    xmlWriter.WriteString(version.FittingCompatibleVersion.ToString(CultureInfo.InvariantCulture));
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement(PLATFORM_ID);
                    xmlWriter.WriteString(version.PlatformID.ToString(CultureInfo.InvariantCulture));
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement(PLATFORM_VERSION);
                    xmlWriter.WriteString(version.PlatformVersion.ToString(CultureInfo.InvariantCulture));
                    xmlWriter.WriteEndElement();

                    // De-normalized FirmwareDatabase data
                    xmlWriter.WriteStartElement(FIRMWARE_DATABASE_ID);
                    // The value written is the constant 1 for every version, not a value taken
                    // from the argument.
                    xmlWriter.WriteString(1.ToString(CultureInfo.InvariantCulture));
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                    if (includeStartAndEndDocument)
                    {
                        xmlWriter.WriteEndDocument();
                    }

                    // Pushes any buffered output into the StringBuilder before the writer is
                    // disposed and the builder is read.
                    xmlWriter.Flush();
                }
            }
            finally
            {
                firmwareVersionWriter?.Dispose();
            }

            // The StringBuilder stays readable after the writer over it has been disposed.
            return serializedString.ToString();
        }
    }
}
