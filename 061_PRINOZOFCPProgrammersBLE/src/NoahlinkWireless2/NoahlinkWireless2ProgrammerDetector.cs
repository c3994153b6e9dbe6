using System.Xml;
using PRINOZO.FCP.Programmers.Connection;
using YAXLib;
using YAXLib.Exceptions;

// ReSharper disable once CheckNamespace


namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    /// <seealso cref="PRINOZO.FCP.Programmers.BLE.BleProgrammerDetector{PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2.NoahlinkWireless2Programmer, PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2.NoahlinkWireless2ProgrammerConnection, PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2.NoahlinkWireless2TransceiverFactory}" />
    public class NoahlinkWireless2ProgrammerDetector : BleProgrammerDetector<NoahlinkWireless2Programmer, NoahlinkWireless2ProgrammerConnection, NoahlinkWireless2TransceiverFactory>
    {
        /// <summary>
        /// Gets the name of the programmer type.
        /// </summary>
        /// <value>The name of the programmer type.</value>
        protected override ProgrammerType ProgrammerTypeName => ProgrammerType.NoahlinkWireless2;

        /// <summary>
        /// Creates the programmer.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <returns>NoahlinkWireless2Programmer.</returns>
        protected override NoahlinkWireless2Programmer CreateProgrammer(BleTransceiverInfo info)
        {
            return new NoahlinkWireless2Programmer(info);
        }

        /// <summary>
        /// Deserializes the programmer.
        /// </summary>
        /// <param name="serialized">The serialized.</param>
        /// <returns>IProgrammer.</returns>
        public override IProgrammer DeserializeProgrammer(string serialized)
        {
            var document = new XmlDocument();
            // With no resolver, external entities and DTDs referenced in the saved XML are not
            // fetched while loading.
            document.XmlResolver = null;
            document.LoadXml(serialized);

            var serializer = new YAXSerializer(typeof(BleTransceiverInfo));
            // The // path matches a TransceiverInfo element at any depth, and only the first match
            // is used.
            var node = document.SelectSingleNode(@"//TransceiverInfo");
            // A missing element throws the YAXLib missing-element exception instead of returning a
            // programmer with empty info.
            if (node == null) throw new YAXElementMissingException("TransceiverInfo");

            // Only the transceiver info is restored, and the programmer is built from it the same
            // way as in CreateProgrammer.
            return new NoahlinkWireless2Programmer((BleTransceiverInfo)serializer.Deserialize(node.OuterXml));
        }
    }
}
