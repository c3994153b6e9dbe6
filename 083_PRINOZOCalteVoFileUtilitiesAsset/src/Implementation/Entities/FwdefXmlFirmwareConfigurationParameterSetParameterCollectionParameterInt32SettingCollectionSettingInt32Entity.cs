/*
 * Gives the Setting_Int32 element of a parameter's setting collection its own serializer type,
 * inheriting the Index attribute and typed value Items from FwdefXmlParameterSettingEntity
 * unchanged.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    [XmlType(AnonymousType = true, Namespace = @"Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterInt32SettingCollectionSettingInt32Entity : FwdefXmlParameterSettingEntity
    {
    }
}
