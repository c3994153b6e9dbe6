/*
 * Concrete type created for an UnsignedInteger child inside a default setting collection, carrying
 * only the inherited Id attribute and raw text Value.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    [XmlType(AnonymousType = true, Namespace = @"Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterUInt32SettingCollectionUnsignedIntegerEntity : FwdefXmlParameterDefaultSettingEntity
    {
    }
}
