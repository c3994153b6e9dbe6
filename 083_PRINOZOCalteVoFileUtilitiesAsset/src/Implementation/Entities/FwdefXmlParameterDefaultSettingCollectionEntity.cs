/*
 * Holds a parameter's default values as an array of differently typed entries that may appear in
 * any order.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class FwdefXmlParameterDefaultSettingCollectionEntity
    {
        /// <summary>
        /// The element name picks the concrete type: Double, Integer, Boolean or UnsignedInteger
        /// each map to their own subclass of FwdefXmlParameterDefaultSettingEntity. Repeated
        /// elements build up the array, so several defaults of mixed types can be listed side by
        /// side.
        /// </summary>
        [XmlElement("Double", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterDoubleSettingCollectionDoubleEntity))]
        [XmlElement("Integer", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterInt32SettingCollectionIntegerEntity))]
        [XmlElement("Boolean", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterBooleanSettingCollectionBooleanEntity))]
        [XmlElement("UnsignedInteger", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterUInt32SettingCollectionUnsignedIntegerEntity))]
        public FwdefXmlParameterDefaultSettingEntity[] Items { get; set; }
    }
}
