/*
 * Groups a parameter's defaults and its indexed settings. Which subclass is created for each part
 * depends on the element name used in the XML.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class FwdefXmlParameterSettingCollectionEntity
    {
        /// <summary>
        /// Default_Int32, Default_Double, Default_Boolean and Default_UInt32 all fill this one
        /// property, each creating its own subclass of
        /// FwdefXmlParameterDefaultSettingCollectionEntity. Because the property is not an array,
        /// it holds a single collection; the values within it sit in that collection's Items.
        /// </summary>
        [XmlElement("Default_Int32", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterInt32SettingCollectionEntity))]
        [XmlElement("Default_Double", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterDoubleSettingCollectionEntity))]
        [XmlElement("Default_Boolean", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterBooleanSettingCollectionEntity))]
        [XmlElement("Default_UInt32", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterUInt32SettingCollectionEntity))]
        public FwdefXmlParameterDefaultSettingCollectionEntity DefaultSettings { get; set; }

        /// <summary>
        /// Setting_Int32, Setting_UInt32, Setting_Double and Setting_Boolean elements each add one
        /// entry of the matching subclass. Any number may appear, in any order, with no wrapper
        /// element around them.
        /// </summary>
        [XmlElement("Setting_Int32", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterInt32SettingCollectionSettingInt32Entity))]
        [XmlElement("Setting_UInt32", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterUInt32SettingCollectionSettingUInt32Entity))]
        [XmlElement("Setting_Double", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterDoubleSettingCollectionSettingDoubleEntity))]
        [XmlElement("Setting_Boolean", typeof(FwdefXmlFirmwareConfigurationParameterSetParameterCollectionParameterBooleanSettingCollectionSettingBooleanEntity))]
        public FwdefXmlParameterSettingEntity[] Settings { get; set; }
    }
}
