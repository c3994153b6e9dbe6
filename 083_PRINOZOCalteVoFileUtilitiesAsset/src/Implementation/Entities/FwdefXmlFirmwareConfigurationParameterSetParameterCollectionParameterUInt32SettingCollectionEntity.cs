/*
 * Serializer type for a Default_UInt32 element; it inherits the Items array, whose children become
 * Double, Integer, Boolean or UnsignedInteger entities according to their element names.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    [XmlType(AnonymousType = true, Namespace = @"Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterUInt32SettingCollectionEntity : FwdefXmlParameterDefaultSettingCollectionEntity
    {
    }
}
