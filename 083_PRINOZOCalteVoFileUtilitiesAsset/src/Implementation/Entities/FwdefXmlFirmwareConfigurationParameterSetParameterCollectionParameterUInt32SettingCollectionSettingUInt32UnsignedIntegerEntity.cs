/*
 * Concrete type created for an UnsignedInteger child inside a Setting element; it inherits the Id
 * attribute and the element text as Value, kept as an unparsed string.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    [XmlType(AnonymousType = true, Namespace = @"Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterUInt32SettingCollectionSettingUInt32UnsignedIntegerEntity : FwdefXmlParameterDefaultSettingEntity
    {
    }
}
