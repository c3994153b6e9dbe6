/*
 * Describes one parameter's location, limits and defaults as read from XML. Block address, offset,
 * bit mask, shift count, limits, scale factor and default stay format/value strings for later
 * conversion.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyFirmwareDefinitionParameterSetsParameterCollectionParamDefinitionEntity
    {
        public LegacyFirmwareDefinitionNameValuePairEntity ParameterIdentifier { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Read from a Channel child element. The lower-case channel attribute below is stored
        /// separately in ChannelAttribute, and the two are never reconciled here.
        /// </summary>
        public ushort Channel { get; set; }

        public LegacyFirmwareDefinitionNameValuePairEntity TranslatorIdentifier { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity BlockAddress { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity BlockOffset { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity BitMask { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity LeftBitShiftCount { get; set; }

        /// <summary>
        /// Filled from the ReadOnly element, so the property name differs from the XML name.
        /// </summary>
        [XmlElement("ReadOnly")]
        public bool IsReadOnly { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity MaxValue { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity MinValue { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity ScaleFactor { get; set; }

        /// <summary>
        /// A child element in xs:boolean form that stays false when absent.
        /// </summary>
        public bool SignedValue { get; set; }

        public LegacyFirmwareDefinitionParameterSetsParameterCollectionParamDefinitionDependentsEntity Dependents { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity Default { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Taken from the lower-case channel attribute as an unsigned 16-bit value.
        /// </summary>
        [XmlAttribute("channel")]
        public ushort ChannelAttribute { get; set; }

        [XmlAttribute("Class")]
        public string ClassAttribute { get; set; }
    }
}
