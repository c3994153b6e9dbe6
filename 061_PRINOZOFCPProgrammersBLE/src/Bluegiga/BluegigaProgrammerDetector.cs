/*
 * Rebuilds a Bluegiga programmer from an XML string that names its serial port, and supplies the
 * Bluegiga-specific programmer type and programmer construction that the generic BLE detector base
 * class needs.
 */
using System;
using System.Xml;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.ComPort;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga
{
    public class BluegigaProgrammerDetector :
        BleProgrammerDetector<BluegigaProgrammer, BluegigaProgrammerConnection,
            BluegigaTransceiverFactory>
    {
        public BluegigaProgrammerDetector() { }

        public override IProgrammer DeserializeProgrammer(string serialized)
        {
            var xml = new XmlDocument();
            // LoadXml throws XmlException on malformed text, so only well-formed XML reaches the
            // port search.
            xml.LoadXml(serialized);
            // The first Port element with non-empty text decides the result; for example, with an
            // empty Port followed by one holding "COM5", the programmer is built for COM5.
            foreach (XmlNode portNode in xml.SelectNodes("//Port"))
            {
                _ = new WindowsBluegigaVirtualComPortFactory(
                    Logger.Common().BindCategory(nameof(BluegigaProgrammerConnection)));
                var portName = portNode.InnerText;
                if (!string.IsNullOrEmpty(portName))
                {
                    return new BluegigaProgrammer(
                        BluegigaProgrammerConnection.CreateInfoFromPortName(portName));
                }
            }

            // Reached when the XML has no Port element or every one is empty.
            throw new ArgumentException("Could not deserialize input string.", nameof(serialized));
        }

        protected override BluegigaProgrammer CreateProgrammer(BleTransceiverInfo info)
        {
            return new BluegigaProgrammer(info);
        }

        protected override ProgrammerType ProgrammerTypeName => ProgrammerType.Bluegiga;
    }
}
