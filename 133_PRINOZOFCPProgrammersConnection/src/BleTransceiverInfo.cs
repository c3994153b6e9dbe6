/*
 * Holds what is known about one BLE transceiver (port, name, serial number, type and validity
 * flags) and marks which of these YAXLib writes to XML. Serialization is limited to attributed
 * fields, and only SerialNumber, Port and Name carry YAXSerializableField. Type, validity and the
 * open-port flags are therefore left out of the XML. The constructors chain upward from the
 * port-only one, each adding one or more values.
 */
using PRINOZO.FCP.Programmers.BLE;
using System;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.Programmers.Connection
{
    [YAXSerializableType(
        FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly
    )]
    [YAXSerializeAs(XmlTag)]
    public class BleTransceiverInfo
    {
        /// <summary>
        /// XmlTag names the root element through YAXSerializeAs; the other two constants name the
        /// port and serial number elements.
        /// </summary>
        public const string XmlTag = "TransceiverInfo";
        public const string PortXmlTag = "Port";
        public const string SerialNumberXmlTag = "SerialNumber";

        public BleTransceiverInfo(
            string port,
            string name,
            string serialNumber,
            BleTransceiverType transceiverType = BleTransceiverType.Unknown) : this(port, name)
        {
            SerialNumber = serialNumber;
            BLETransceiverType = transceiverType;
        }

        /// <summary>
        /// Takes the transceiver type as text and converts it before chaining to the typed
        /// constructor.
        /// </summary>
        public BleTransceiverInfo(
            string port,
            string name,
            string serialNumber,
            string bleTransceiverType) : this(port, name, serialNumber, GetTranscieverTypeFromString(bleTransceiverType)) { }

        public BleTransceiverInfo(string port, string name) : this(port)
        {
            Name = name;
        }

        /// <summary>
        /// Defaults to true whichever constructor is used, because the initializer runs before each
        /// constructor body.
        /// </summary>
        public bool UsesComPort { get; set; } = true;

        public BleTransceiverInfo(string port)
        {
            Port = port;
        }

        public BleTransceiverInfo()
        {
        }


        [YAXSerializableField]
        [YAXSerializeAs(SerialNumberXmlTag)]
        public string SerialNumber { get; private set; }

        [YAXSerializableField]
        [YAXSerializeAs(PortXmlTag)]
        public string Port { get; private set; }

        [YAXSerializableField]
        [YAXSerializeAs("Name")]
        public string Name { get; private set; }

        public bool Valid { get; set; }

        public BleTransceiverType BLETransceiverType { get; set; }

        public string ReasonForNotValidStringKey
        {
            get
            {
                // Returns an empty string while Valid is true and a fixed string key otherwise.
                // Valid defaults to false, so a newly built instance reports the key.
                var reason = string.Empty;

                if (!Valid)
                {
                    reason = "Programmer_Error_Firmware_Not_Valid";
                }

                return reason;
            }
        }
        
        public bool LeaveTransceiverOpenWhileHostApplicationIsOpen { get; set; }

        public override string ToString()
        {
            // Port is null when the parameterless constructor was used, and then this returns
            // null.
            return this.Port;
        }

        private static BleTransceiverType GetTranscieverTypeFromString(string bleTransceiverType)
        {
            BleTransceiverType bleTransceiver = BleTransceiverType.Unknown;

            // Enum.Parse throws for null or for a name that does not parse. A numeric string
            // parses even when no member has that value, and the IsDefined check turns that case
            // into Unknown; for example, "999" yields Unknown when no member is valued 999.
            object isSuccessful = Enum.Parse(typeof(BleTransceiverType), bleTransceiverType);
            if (Enum.IsDefined(typeof(BleTransceiverType), isSuccessful))
            {
                bleTransceiver = (BleTransceiverType)isSuccessful;
            }

            return bleTransceiver;
        }
    }
}
