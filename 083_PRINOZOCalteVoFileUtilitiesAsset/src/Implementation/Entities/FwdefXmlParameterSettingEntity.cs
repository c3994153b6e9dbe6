/*
 * Describes one indexed setting: a qualified Index attribute plus an array of typed values.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class FwdefXmlParameterSettingEntity
    {
        /// <summary>
        /// Uses the same element names as the default collection, Integer, Double, Boolean and
        /// UnsignedInteger, but maps them to different concrete classes. The same name therefore
        /// produces a different type depending on whether it sits inside a Setting element or a
        /// default collection.
        /// </summary>
        [XmlElement("Integer", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterInt32SettingCollectionSettingInt32IntegerEntity))]
        [XmlElement("Double", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterDoubleSettingCollectionSettingDoubleDoubleEntity))]
        [XmlElement("Boolean", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterBooleanSettingCollectionSettingBooleanBooleanEntity))]
        [XmlElement("UnsignedInteger", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterUInt32SettingCollectionSettingUInt32UnsignedIntegerEntity))]
        public FwdefXmlParameterDefaultSettingEntity[] Items { get; set; }

        /// <summary>
        /// Read as an unsigned 16-bit attribute, so indexes are limited to 0 through 65535.
        /// </summary>
        [XmlAttribute(Form = XmlSchemaForm.Qualified)]
        public ushort Index { get; set; }
    }
}
