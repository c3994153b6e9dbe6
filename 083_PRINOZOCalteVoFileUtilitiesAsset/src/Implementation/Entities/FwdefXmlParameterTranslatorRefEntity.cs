/*
 * Names a translator through an Id child element and supplies its inputs as TranslatorInput
 * elements repeated directly beneath it, with no wrapper.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    [XmlType(AnonymousType = true, Namespace = @"Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlParameterTranslatorRefEntity
    {
        public string Id { get; set; }

        [XmlElement("TranslatorInput")]
        public FwdefXmlParameterTranslatorRefInputEntity[] TranslatorInput { get; set; }
    }
}
