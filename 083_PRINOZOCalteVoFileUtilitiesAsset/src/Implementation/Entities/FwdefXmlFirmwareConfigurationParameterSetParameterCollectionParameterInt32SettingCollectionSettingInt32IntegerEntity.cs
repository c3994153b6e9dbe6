/*
 * Concrete type the serializer creates for an Integer child inside a Setting element; it adds
 * nothing, so the Id attribute and raw text Value come from FwdefXmlParameterDefaultSettingEntity.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    [XmlType(AnonymousType = true, Namespace = @"Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterInt32SettingCollectionSettingInt32IntegerEntity : FwdefXmlParameterDefaultSettingEntity
    {
    }
}
