/*
 * One key pointer element. Its Index attribute selects the slot, and its text holds the value that
 * is later parsed as hex.
 */
using System.Xml.Serialization;
using JetBrains.Annotations;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData
{
    [PublicAPI]
    [XmlType("Pointer")]
    public class KeyPointer
    {
        [XmlAttribute]
        public int Index;

        [XmlText]
        public string Value;
    }
}
