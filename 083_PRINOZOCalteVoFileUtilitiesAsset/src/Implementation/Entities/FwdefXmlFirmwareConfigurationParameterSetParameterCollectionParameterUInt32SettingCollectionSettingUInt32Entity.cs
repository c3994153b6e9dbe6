/*
 * Serializer type for a Setting_UInt32 element, reusing the Index attribute and the name-selected
 * value Items of FwdefXmlParameterSettingEntity without adding any members.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    [XmlType(AnonymousType = true, Namespace = @"Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterUInt32SettingCollectionSettingUInt32Entity : FwdefXmlParameterSettingEntity
    {
    }
}
