/*
 * Detects Noahlink Wireless programmers by plugging the Noahlink Wireless programmer, connection
 * and transceiver factory types into the generic BLE detector. It also rebuilds a programmer from
 * its saved XML text. CreateProgrammer and DeserializeProgrammer end in the same constructor: one
 * uses a BleTransceiverInfo it is given, the other one read back from XML.
 */
namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless
{
    using System.Xml;

    using PRINOZO.FCP.Programmers.Connection;

    using YAXLib;
    using YAXLib.Exceptions;

    /// <summary>Noahlink Wireless implementation of a <see cref="BleProgrammerDetector{TProgrammer,TProgrammerConnection,TTransceiverFactory}"/>.</summary>
    public class NoahlinkWirelessProgrammerDetector :
        BleProgrammerDetector<
            NoahlinkWirelessProgrammer,
            NoahlinkWirelessProgrammerConnection,
            NoahlinkWirelessTransceiverFactory>
    {
        #region Protected Properties

        /// <inheritdoc />
        protected override ProgrammerType ProgrammerTypeName =>
            NoahlinkWirelessProgrammer.ProgrammerTypeName;

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public override IProgrammer DeserializeProgrammer(string serialized)
        {
            // With XmlResolver set to null, the loader does not fetch external DTDs or entities
            // that the input refers to.
            var xmlDoc = new XmlDocument { XmlResolver = null };
            xmlDoc.LoadXml(serialized);
            var ser = new YAXSerializer(typeof(BleTransceiverInfo));
            // The XPath '//' finds the first TransceiverInfo element at any depth, so the
            // surrounding elements may vary; only that element's OuterXml goes to YAXLib.
            var xmlTransceiverInfoNode = xmlDoc.SelectSingleNode("//TransceiverInfo");
            if (xmlTransceiverInfoNode == null)
            {
                // A missing element throws rather than yielding a programmer with no transceiver
                // info.
                throw new YAXElementMissingException("TransceiverInfo");
            }

            return new NoahlinkWirelessProgrammer(
                (BleTransceiverInfo) ser.Deserialize(xmlTransceiverInfoNode.OuterXml));
        }

        #endregion

        #region Protected Methods

        /// <inheritdoc />
        protected override NoahlinkWirelessProgrammer CreateProgrammer(BleTransceiverInfo info)
            => new NoahlinkWirelessProgrammer(info);

        #endregion
    }
}
