/*
 * Describes a UInt32 firmware parameter whose serialized members all come from
 * FwdefXmlFirmwareParameterBase; the only addition is TranslatorType "UInt32", which is marked
 * XmlIgnore so it is never read from or written to XML.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    [XmlType(AnonymousType = true, Namespace = @"Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterUInt32Entity : FwdefXmlFirmwareParameterBase
    {
        /// <inheritdoc />
        [XmlIgnore]
        public override string TranslatorType => "UInt32";
    }
}
