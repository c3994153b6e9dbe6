/*
 * Byte order enum for XML serialization that maps BigEndian and LittleEndian to the XML values
 * big-endian and little-endian.
 */
using System;
#pragma warning disable 1591

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    [Serializable]
    [System.Xml.Serialization.XmlRoot(Namespace = "Zenrovio.DALNOREN.Roka", IsNullable = false)]
    public enum FwdefXmlByteOrder
    {
        [System.Xml.Serialization.XmlEnum("big-endian")] BigEndian,
        [System.Xml.Serialization.XmlEnum("little-endian")] LittleEndian
    }
}
