/*
 * Wraps a single Id child element naming the referenced object; it serves as a parameter's
 * TemplateRef.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class FwdefXmlObjectPropertyReferenceEntity
    {
        public string Id { get; set; }
    }
}
